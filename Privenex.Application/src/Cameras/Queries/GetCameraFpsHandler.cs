/*
 * Reports the current camera frame rate together with its allowed range, read from the open camera
 * manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Domain.Common;
using Privenex.Application.Requests.Cameras.Queries;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class GetCameraFpsHandler : IQueueableRequestHandler<GetCameraFps, CameraFeatureDto>
    {
        private readonly IDomainApp _app;

        public GetCameraFpsHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<CameraFeatureDto> Handle(GetCameraFps request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
            {
                throw new NullReferenceException(nameof(_app.CameraManager));
            }

            double fps = _app.CameraManager.GetFps();
            double min = Math.Min(_app.CameraManager.GetFpsMin(), fps);  //the real operational camera fps might be slightly higher than expected (e.g. 61 instead of 60)
            // Both bounds are widened so the returned value always lies inside its own range. For
            // example, fps 61 with reported limits 1 and 60 gives min 1 and max 61.
            double max = Math.Max(_app.CameraManager.GetFpsMax(), fps);
            return Task.FromResult(new CameraFeatureDto(fps, min, max));
        }
    }
}
