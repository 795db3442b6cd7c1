/*
 * Reports measured frame rate information, taken from whichever source is active: a real-time
 * method computer, an offline method computer, or the camera manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Domain.Common;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Computation;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class GetMeasuredFpsHandler : IQueueableRequestHandler<GetMeasuredFps, ComputationPerformanceInfoDto>
    {
        private readonly IDomainApp _app;

        public GetMeasuredFpsHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<ComputationPerformanceInfoDto> Handle(GetMeasuredFps request, CancellationToken cancellationToken)
        {
            ComputationPerformanceInfoDto retObj = new ComputationPerformanceInfoDto();

            IMethodComputer methodComputer = _app.MethodComputer;
            // The real-time case is tested first, so a computer that implements both interfaces
            // takes this branch.
            if (methodComputer is IRealtimeMethodComputer realtimeMethodComputer)
            {
                retObj.Fps = realtimeMethodComputer.GetFps();
                // Only the real-time branch fills in the computation time. The other branches
                // leave RecentComputationTimeMs at its default.
                retObj.RecentComputationTimeMs = realtimeMethodComputer.GetRecentComputationTimeMs();
            }
            else if (methodComputer is IOfflineMethodComputer offlineMethodComputer)
            {
                retObj.Fps = offlineMethodComputer.GetFps();
            }
            else
            {
                // This is the fallback when no method computer is running. The null-conditional
                // leaves Fps null when no cameras are open, instead of throwing.
                retObj.Fps = _app.CameraManager?.GetMeasuredFps();
            }

            return Task.FromResult(retObj);
        }
    }
}
