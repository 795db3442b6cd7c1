/*
 * Changes the open realtime method's distance to the measuring plane on request from the API. The
 * handler repackages the requested value as a ChangeDistanceToMeasuringPlane command and runs it
 * through the Handle method inherited from its base class. A false result from that call becomes
 * an exception, so the API call completes only when the change is accepted.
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
using Privenex.Domain.Methods;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexChangeDistanceToMeasuringPlaneHandler
        : ChangeDistanceToMeasuringPlaneHandlerBase, IApiCommandHandler<PrivenexChangeDistanceToMeasuringPlane>
    {
        private const string RecordName = nameof(PrivenexChangeDistanceToMeasuringPlaneHandler);

        public PrivenexChangeDistanceToMeasuringPlaneHandler(IDomainApp app, IRealtimeMethod2dRepository realtimeMethod2dRepository, IRealtimeMethod3dRepository realtimeMethod3dRepository, IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository, IDisplayCoordinatesMapperFactory displayCoordinatesMapperFactory) : base(app, realtimeMethod2dRepository, realtimeMethod3dRepository, offlineMethod2dRepository, offlineMethod3dRepository, displayCoordinatesMapperFactory)
        {
        }

        public Task Handle(PrivenexChangeDistanceToMeasuringPlane request, CancellationToken cancellationToken)
        {
            // Only a realtime method is accepted; an offline method, or no open method at all,
            // fails here before any command is built.
            if (App.Method is not RealtimeMethod realtimeMethod)
                throw new InvalidOperationException("Realtime method must be open.");

            // The requested distance is passed through unchanged, and the offset type marks it as
            // a plain distance to the plane rather than a specimen size.
            var converted = new ChangeDistanceToMeasuringPlane(
                realtimeMethod.Id, 
                null, 
                realtimeMethod.Is3D, 
                request.DistanceToMeasuringPlane, 
                PlaneOffsetTypeDto.DistanceToMeasuringPlane);

            var success = Handle(converted, false);
            // A false result from the base handler is reported as an argument error, because the
            // message ties it to a probe mapping outside the image.
            if (!success)
            {
                throw new ArgumentException("Requested distance results in mapping a probe out of image.");
            }

            return Task.CompletedTask;
        }
    }
}
