using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Computation;

namespace Privenex.Application.Methods.Queries
{
    /// <summary>
    /// Handler for <see cref="GetMethodVibrographyInfo"/>.
    /// </summary>
    public class GetMethodVibrographyInfoHandler : IRequestHandler<GetMethodVibrographyInfo, MethodVibrographyInfoDto>
    {
        private readonly IDomainApp _app;

        public GetMethodVibrographyInfoHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        /// <summary>
        /// Resolves the open method and returns the last frame index of the frequency history, plus
        /// the frequencies that history can resolve. Throws when no matching method is open.
        /// </summary>
        public Task<MethodVibrographyInfoDto> Handle(GetMethodVibrographyInfo request, CancellationToken cancellationToken)
        {
            // checks validity of the request specific fields/properties
            if (!request.TryGetMethodIdentity(_app, out Method method))
            {
                throw new InvalidOperationException("Method must be open");
            }

            int latestFrameIndex;
            double currentHistorySpan;
            if (method is OfflineMethod offlineMethod)
            {
                // we must have the images accessor if the method is offline
                if (offlineMethod.ImagesAccessor == null)
                {
                    throw new InvalidOperationException("Logic error - images accessor must not be null.");
                }
                // Offline records have their own timestamps, so the history length is mapped onto
                // the nearest stored frame rather than derived from a frame rate.
                latestFrameIndex = offlineMethod.ImagesAccessor.GetNearestImageIndex(request.FrequencyHistoryLengthSeconds);

                var earliestFrameInfo = offlineMethod.ImagesAccessor.GetImageInfo(0);
                var latestFrameInfo = offlineMethod.ImagesAccessor.GetImageInfo(latestFrameIndex);
                // The bump only happens if another frame exists, so the index never passes
                // FramesCount - 1. On a short record the span may stay below the requested length.
                if (latestFrameInfo.TimeStampSec - earliestFrameInfo.TimeStampSec < request.FrequencyHistoryLengthSeconds
                    && (latestFrameIndex + 1) < offlineMethod.ImagesAccessor.FramesCount)
                {
                    // if the nearest image is not far enough back in time, go with the next image
                    latestFrameIndex++;
                    latestFrameInfo = offlineMethod.ImagesAccessor.GetImageInfo(latestFrameIndex);
                }

                // Measured from frame 0, so the span is relative to the record start, not absolute
                // time.
                currentHistorySpan = latestFrameInfo.TimeStampSec - earliestFrameInfo.TimeStampSec;
            }
            else
            {
                // cameras must be initialized if the method is realtime and must exist if the method is opened
                if (_app.CameraManager == null)
                {
                    throw new InvalidOperationException("Logic error - cameras must be open.");
                }

                double fps = _app.CameraManager.GetFps();
                // Rounds up so the history covers at least the requested length. For example, 2.05
                // s at 30 fps gives ceil(61.5) = 62 frames.
                latestFrameIndex = (int)Math.Ceiling(request.FrequencyHistoryLengthSeconds * fps);
                // Uses the rounded frame count, so 62 / 30 gives about 2.067 s, slightly over the
                // request.
                currentHistorySpan = latestFrameIndex / fps;
            }

            // A requested window smaller than the history is raised to it. For example, a request
            // of 32 with a history of 62 gives 62.
            int actualWindowSize = request.WindowSizeSamples == null
                // default value (chosen methods' last image index)
                ? latestFrameIndex
                : Math.Max(request.WindowSizeSamples.Value, latestFrameIndex); // we have to work with at least the whole specified window length

            var fftInfo = new ProminentFrequencyInfo(currentHistorySpan, actualWindowSize, 0, 0.0);

            var result = new MethodVibrographyInfoDto
            (
                latestFrameIndex,
                fftInfo.DetectableFrequenciesHz
            );
            return Task.FromResult(result);
        }
    }
}
