/*
 * Tells whether the domain app has a camera manager with thermal cameras.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class IsThermalCameraOpenHandler : IQueueableRequestHandler<IsThermalCameraOpen, bool>
    {
        private readonly IDomainApp _app;

        public IsThermalCameraOpenHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<bool> Handle(IsThermalCameraOpen request, CancellationToken cancellationToken)
        {
            // Unlike the other thermal handlers, a missing camera manager gives false instead of
            // an exception.
            return Task.FromResult(_app.CameraManager is not null && _app.CameraManager.HasThermalCameras);
        }
    }
}
