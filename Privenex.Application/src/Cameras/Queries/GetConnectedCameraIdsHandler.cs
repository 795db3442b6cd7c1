/*
 * Returns the IDs of the cameras the application can see, limited to synchronizable ones when the
 * request asks for that.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Common;
using Privenex.Application.Requests.Cameras.Queries;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class GetConnectedCameraIdsHandler : IQueueableRequestHandler<GetConnectedCameraIds, string[]>
    {
        private readonly IDomainApp _app;

        public GetConnectedCameraIdsHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<string[]> Handle(GetConnectedCameraIds request, CancellationToken cancellationToken)
        {  
            // This reads AvailableCameras rather than the camera manager, so no check for open
            // cameras is made here.
            return Task.FromResult(request.OnlySynchronizableCameras ? 
                _app.AvailableCameras.Where(cam => cam.IsSynchronizable).Select(cam => cam.Id).ToArray() : 
                _app.AvailableCameras.Select(o => o.Id).ToArray());
        }
    }
}
