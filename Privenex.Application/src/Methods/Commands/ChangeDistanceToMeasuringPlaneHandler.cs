/*
 * Routes a queued request to change the distance to the measuring plane into the shared base-class
 * logic. That logic receives the app, the realtime and offline 2D and 3D method repositories, and
 * a display-coordinates mapper factory. Its synchronous bool result is wrapped in a completed
 * task.
 */
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    public class ChangeDistanceToMeasuringPlaneHandler : ChangeDistanceToMeasuringPlaneHandlerBase, IQueueableRequestHandler<ChangeDistanceToMeasuringPlane, bool>
    {
        public ChangeDistanceToMeasuringPlaneHandler(IDomainApp app, IRealtimeMethod2dRepository realtimeMethod2dRepository, IRealtimeMethod3dRepository realtimeMethod3dRepository, IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository, IDisplayCoordinatesMapperFactory displayCoordinatesMapperFactory) : base(app, realtimeMethod2dRepository, realtimeMethod3dRepository, offlineMethod2dRepository, offlineMethod3dRepository, displayCoordinatesMapperFactory)
        {
        }

        public Task<bool> Handle(ChangeDistanceToMeasuringPlane request, CancellationToken cancellationToken)
        {
            // Always passes canResetProbes: true to the base overload. The call runs synchronously
            // before the task is returned, and the cancellation token is not used.
            return Task.FromResult(Handle(request, canResetProbes: true));
        }
    }
}
