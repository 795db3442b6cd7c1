/*
 * Reports the camera-model file extension configured in the app's file paths; nothing in the
 * request affects the answer, and the value is returned as a completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Cameras;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    public class GetSupportedCameraModelFileExtensionHandler : IQueueableRequestHandler<GetSupportedCameraModelFileExtension, string>
    {
        private readonly IAppFilePaths _appFilePaths;

        public GetSupportedCameraModelFileExtensionHandler(IAppFilePaths appFilePaths)
        {
            _appFilePaths = appFilePaths;
        }

        public Task<string> Handle(GetSupportedCameraModelFileExtension request, CancellationToken cancellationToken)
        {
            return Task.FromResult(_appFilePaths.CameraModelFileExtension);
        }
    }
}
