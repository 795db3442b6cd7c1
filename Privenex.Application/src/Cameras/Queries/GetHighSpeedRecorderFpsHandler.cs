/*
 * Reports the frame-rate limits of the high-speed recorder group as a CameraFeatureDto. The group
 * only has to exist here; it does not have to be open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class GetHighSpeedRecorderFpsHandler : IQueueableRequestHandler<GetHighSpeedRecorderFps, CameraFeatureDto>
    {
        private readonly IDomainApp _app;

        public GetHighSpeedRecorderFpsHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<CameraFeatureDto> Handle(GetHighSpeedRecorderFps request, CancellationToken cancellationToken)
        {
            // Unlike the other high-speed queries, this checks only for null and does not check
            // IsOpen.
            if (_app.HighSpeedRecorderGroup == null) throw new InvalidOperationException("High-Speed Recorder is not initialized.");
            double fpsMin = _app.HighSpeedRecorderGroup.GetFpsMin();
            double fpsMax = _app.HighSpeedRecorderGroup.GetFpsMax();
            // fpsMax is passed as both the first and the third argument, and fpsMin as the second.
            return Task.FromResult(new CameraFeatureDto(fpsMax, fpsMin, fpsMax));
        }
    }
}
