using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Application.Requests.Cameras.Queries;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    /// <summary>
    /// Retrieves the most recently captured images from selected cameras.
    /// </summary>
    public class GetLastCameraImagesHandler : IQueueableRequestHandler<GetLastCameraImages, DisposableList<CameraImageB>>
    {
        private readonly IDomainApp _app;

        /// <summary>
        /// Constructs the request handler.
        /// </summary>
        /// <param name="app">The domain application.</param>
        public GetLastCameraImagesHandler(IDomainApp app)
        {
            _app = app;
        }

        /// <summary>
        /// Retrieves the latest images from the specified cameras.
        /// </summary>
        /// <param name="request">Images request, with list of camera IDs.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>List of camera images, or null if camera manager is null.</returns>
        public Task<DisposableList<CameraImageB>> Handle(GetLastCameraImages request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
            {
                return Task.FromResult(default(DisposableList<CameraImageB>));
            }

            // Try to get from last computation first
            if (_app.MethodComputer is IRealtimeMethodComputer method)
            {
                // Maps camera ids to the indexes the method computer uses, so its cached images
                // line up with the requested cameras.
                int[] cameraIndexes = _app.CameraManager.GetCameraIndexes(request.CameraIds);
                var lastImages = method.GetLastImages(cameraIndexes);
                // A null result means the computer has no frames yet, so the request falls through
                // to the cameras themselves.
                if (lastImages != null)
                {
                    return Task.FromResult(lastImages);
                }
            }

            // If last images not found, try to get fresh images from camera(s)
            return Task.FromResult(_app.CameraManager.GetLastImagesById(request.CameraIds));
        }
    }
}
