/*
 * Reports whether the open cameras have high-speed capability, and returns false when no camera
 * manager exists.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class HaveOpenCamerasHighSpeedCapabilityHandler : IQueueableRequestHandler<HaveOpenCamerasHighSpeedCapability, bool>
    {
        private readonly IDomainApp _app;

        public HaveOpenCamerasHighSpeedCapabilityHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<bool> Handle(HaveOpenCamerasHighSpeedCapability request, CancellationToken cancellationToken)
        {
            // A null CameraManager gives false through the ?? fallback, so this query never throws
            // for lack of cameras.
            bool available = _app.CameraManager?.HasHighSpeedCapability ?? false;
            return Task.FromResult(available);
        }
    }
}
