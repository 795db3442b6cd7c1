/*
 * Handles the MercuryRt set-thickness command by changing the distance to the measuring plane of
 * the open realtime method, using ChangeDistanceToMeasuringPlaneHandlerBase. The requested flat
 * specimen thickness is halved and tagged with the FlatSpecimenThickness offset type. The command
 * fails if no realtime method is open or if the base reports that the new distance would map a
 * probe outside the image.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Commands;
using Privenex.Application.Methods.Commands;
using Privenex.Application.Requests.Methods;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Common.Services;
using Privenex.Domain;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Utility.Messaging.Protocols.MercuryRt;

namespace Privenex.Application.Devices.Commands.MercuryRt;

public class SetThicknessHandler : ChangeDistanceToMeasuringPlaneHandlerBase,
    IApiCommandHandler<MercuryRtSetThickness>
{
    /// <summary>
    /// Always null; it is passed as the record name of every change request this handler builds.
    /// </summary>
    private const string RecordName = null;

    public Task Handle(MercuryRtSetThickness request, CancellationToken cancellationToken)
    {
        // Halved in decimal arithmetic, so a thickness of 9 gives 4.5.
        var value = (decimal)request.Value / 2;

        // An offline method or no open method is rejected; the pattern also captures the method
        // for its Id and Is3D flag.
        if (!(App.Method is RealtimeMethod realtimeMethod))
        {
            throw new InvalidOperationException("Realtime method must be open.");
        }

        var changeDistanceRequest = new ChangeDistanceToMeasuringPlane(realtimeMethod.Id, RecordName,
            realtimeMethod.Is3D, value, PlaneOffsetTypeDto.FlatSpecimenThickness);
        // The base returns false when the distance would put a probe outside the image, and that
        // result becomes an ArgumentException.
        if (!Handle(changeDistanceRequest, false))
        {
            throw new ArgumentException("Requested distance results in mapping a probe out of image.");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only forwards the repositories and the mapper factory to the base.
    /// </summary>
    public SetThicknessHandler(IDomainApp app, IRealtimeMethod2dRepository realtimeMethod2dRepository,
        IRealtimeMethod3dRepository realtimeMethod3dRepository,
        IOfflineMethod2dRepository offlineMethod2dRepository,
        IOfflineMethod3dRepository offlineMethod3dRepository,
        IDisplayCoordinatesMapperFactory displayCoordinatesMapperFactory)
        : base(app, realtimeMethod2dRepository, realtimeMethod3dRepository,
            offlineMethod2dRepository, offlineMethod3dRepository, displayCoordinatesMapperFactory)
    {
    }
}
