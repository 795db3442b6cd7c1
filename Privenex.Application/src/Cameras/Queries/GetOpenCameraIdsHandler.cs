/*
 * Returns the IDs of the currently open cameras, in the camera manager's order.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Common;
using Privenex.Application.Requests.Cameras.Queries;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class GetOpenCameraIdsHandler : IQueueableRequestHandler<GetOpenCameraIds, string[]>
    {
        private readonly IDomainApp _app;

        public GetOpenCameraIdsHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<string[]> Handle(GetOpenCameraIds request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
            {
                // When no cameras are open, the result is an empty array rather than an exception.
                return Task.FromResult(Array.Empty<string>());
            }

            return Task.FromResult(_app.CameraManager.Cameras.Select(c => c.Id).ToArray());
        }
    }
}
