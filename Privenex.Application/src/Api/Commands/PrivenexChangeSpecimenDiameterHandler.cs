/*
 * Turns a specimen diameter sent through the API into a measuring-plane distance for the open
 * realtime method. It then applies that distance through the same inherited base handler the plain
 * distance request uses. The request fails unless a realtime method is open and the base handler
 * accepts the new distance.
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
using Privenex.Domain.Repositories;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexChangeSpecimenDiameterHandler
        : ChangeDistanceToMeasuringPlaneHandlerBase, IApiCommandHandler<PrivenexChangeSpecimenDiameter>
    {
        private const string RecordName = nameof(PrivenexChangeSpecimenDiameterHandler);

        public PrivenexChangeSpecimenDiameterHandler(
            IDomainApp app,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IDisplayCoordinatesMapperFactory displayCoordinatesMapperFactory)
        : base(app, realtimeMethod2dRepository, realtimeMethod3dRepository, offlineMethod2dRepository, offlineMethod3dRepository, displayCoordinatesMapperFactory)
        {
        }

        public Task Handle(PrivenexChangeSpecimenDiameter request, CancellationToken cancellationToken)
        {
            // Any method that is not realtime, including no open method, is rejected before any
            // calculation.
            if (App.Method is not Domain.Methods.RealtimeMethod realtimeMethod)
                throw new InvalidOperationException("Realtime method must be open.");

            // The plane distance is half the diameter; for example, a diameter of 20 gives a plane
            // distance of 10.
            var planeDistance = request.Diameter / 2;

            // The command is tagged DistanceToMeasuringPlane even though it starts from a
            // diameter, so the base handler treats it like a plain distance request.
            var converted = new ChangeDistanceToMeasuringPlane(
                realtimeMethod.Id,
                null,
                realtimeMethod.Is3D,
                planeDistance,
                PlaneOffsetTypeDto.DistanceToMeasuringPlane);

            var success = Handle(converted, false);
            // A rejected change is raised as an exception instead of being returned to the caller.
            if (!success)
            {
                throw new ArgumentException("Requested distance results in mapping a probe out of image.");
            }

            return Task.CompletedTask;
        }
    }
}
