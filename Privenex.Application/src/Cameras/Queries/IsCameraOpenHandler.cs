/*
 * Reports whether cameras are open, meaning whether a camera manager exists. The state of
 * individual cameras is not checked.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Common;
using Privenex.Application.Requests.Cameras.Queries;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class IsCameraOpenHandler : IQueueableRequestHandler<IsCameraOpen, bool>
    {
        private readonly IDomainApp _app;

        public IsCameraOpenHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<bool> Handle(IsCameraOpen request, CancellationToken cancellationToken)
        {
            return Task.FromResult(_app.CameraManager != null);
        }
    }
}
