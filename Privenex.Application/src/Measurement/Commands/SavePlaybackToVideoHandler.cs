/*
 * Writes the recorded image frames from the temporary image folder into a video file, running on a
 * thread-pool task. The request supplies the target path, FourCC code, frame rate, progress
 * reporter and cancellation token. The camera count comes from the open realtime method's camera
 * setup. A running computation or the lack of an open realtime method is refused before any
 * writing starts.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Measurement.Services;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Commands
{
    public class SavePlaybackToVideoHandler : IQueueableRequestHandler<SavePlaybackToVideo>
    {
        private readonly IDomainApp _app;
        private readonly IAppFilePaths _appFilePaths;
        private readonly IRawVideoWriterService _videoWriterService;

        public SavePlaybackToVideoHandler(IDomainApp app, IAppFilePaths appFilePaths, IRawVideoWriterService videoWriterService)
        {
            _app = app;
            _appFilePaths = appFilePaths;
            _videoWriterService = videoWriterService;
        }

        public async Task Handle(SavePlaybackToVideo request, CancellationToken cancellationToken)
        {
            if (_app.MethodComputer != null) throw new InvalidOperationException("Computation is running.");

            var method = _app.Method;
            if (!(method is Domain.Methods.RealtimeMethod realtimeMethodConfig))
                throw new InvalidOperationException("Realtime method must be open.");

            // The same token goes to Task.Run, which skips the work if it is already cancelled,
            // and into the writer itself. ConfigureAwait(false) keeps the continuation off the
            // caller's context.
            await Task.Run(() =>
            {
                _videoWriterService.SaveRecordToVideo(request.VideoFilePath, _appFilePaths.TempMeasurementImageDataFolder,
                    request.FourCc, realtimeMethodConfig.CameraSetup.CameraCount, request.FramesPerSecond, cancellationToken, request.Progress);
            }, cancellationToken).ConfigureAwait(false);
        }
    }
}
