/*
 * Turns a flat specimen thickness sent through the API into a measuring-plane distance for the
 * open realtime method. The value is applied through the inherited base handler, tagged as a
 * flat-specimen thickness so it stays distinct from plain distance and diameter requests. The call
 * fails unless a realtime method is open and the base handler accepts the value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Services;
using Privenex.Application.Methods.Commands;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexChangeSpecimenThicknessHandler
        : ChangeDistanceToMeasuringPlaneHandlerBase, IApiCommandHandler<PrivenexChangeSpecimenThickness>
    {
        private const string RecordName = nameof(PrivenexChangeSpecimenThicknessHandler);

        public PrivenexChangeSpecimenThicknessHandler(
            IDomainApp app, 
            IRealtimeMethod2dRepository realtimeMethod2dRepository, 
            IRealtimeMethod3dRepository realtimeMethod3dRepository, 
            IOfflineMethod2dRepository offlineMethod2dRepository, 
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IDisplayCoordinatesMapperFactory displayCoordinatesMapperFactory) 
        : base(app, realtimeMethod2dRepository, realtimeMethod3dRepository, offlineMethod2dRepository, offlineMethod3dRepository, displayCoordinatesMapperFactory)
        {
        }

        public Task Handle(PrivenexChangeSpecimenThickness request, CancellationToken cancellationToken)
        {
            // The realtime check comes first, so nothing is computed when no realtime method is
            // open.
            if (App.Method is not RealtimeMethod realtimeMethod)
                throw new InvalidOperationException("Realtime method must be open.");

            // Half the thickness is used; for example, a thickness of 8 gives a plane distance of
            // 4.
            var planeDistance = request.Thickness / 2;

            // Unlike the diameter handler, this command is tagged FlatSpecimenThickness, although
            // the value passed is already halved.
            var converted = new ChangeDistanceToMeasuringPlane(
                realtimeMethod.Id,
                null,
                realtimeMethod.Is3D,
                planeDistance,
                PlaneOffsetTypeDto.FlatSpecimenThickness);

            var success = Handle(converted, false);
            // A false result from the base handler becomes an exception naming a probe that maps
            // outside the image.
            if (!success)
            {
                throw new ArgumentException("Requested distance results in mapping a probe out of image.");
            }

            return Task.CompletedTask;
        }
    }
}
