/*
 * Base class for remote requests that turn the saved image data of the open realtime method into a
 * video file. Handle first checks three preconditions: no computation is running, a realtime
 * method is open, and the temporary image folder exists. It then logs, publishes a start event,
 * and runs HandleImpl either on the thread pool or inline, as HandleOnBackground chooses.
 * HandleImpl passes the work to the raw video writer and publishes a finished event that carries
 * success or failure.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Measurement.Services;
using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Infrastructure;
using Utils.Logger;

namespace Privenex.Application.Devices.Commands
{
    public abstract class RemoteSaveVideoHandlerBase
    {
        /// <summary>
        /// Frame rate used when the caller passes no framesPerSecond.
        /// </summary>
        private const int DefaultFps = 30;
        private static readonly ILogger Log = LogManager.GetLogger(typeof(RemoteSaveVideoHandlerBase));
        private readonly IDomainApp _app;
        private readonly IAppFilePaths _appFilePaths;
        private readonly IRawVideoWriterService _videoWriterService;

        /// <summary>
        /// When true, the export is started without being awaited, so Handle returns before saving
        /// ends and errors are only logged and reported by event. When false, Handle blocks until
        /// saving ends and rethrows errors.
        /// </summary>
        protected abstract bool HandleOnBackground { get; }

        protected RemoteSaveVideoHandlerBase(IDomainApp app, IAppFilePaths appFilePaths, IRawVideoWriterService videoWriterService)
        {
            _app = app;
            _appFilePaths = appFilePaths;
            _videoWriterService = videoWriterService;
        }

        protected void Handle(string videoPath, string codec, int? framesPerSecond, CancellationToken cancellationToken)
        {            
            // A non-null method computer counts as a running computation, and saving is refused
            // while one exists.
            if (_app.MethodComputer != null)
            {
                throw new InvalidOperationException("Computation is running.");
            }

            var method = _app.Method as RealtimeMethod;
            if (method == null)
            {
                throw new InvalidOperationException("Realtime method must be open.");
            }

            // Saving reads frames from this folder, so its absence means there is nothing to
            // encode.
            if (!Directory.Exists(_appFilePaths.TempMeasurementImageDataFolder))
            {
                throw new InvalidOperationException("Image data must be saved for playback.");
            }

            Log.Info("Video saving is starting.");

            EventNotifier.Publish(new RemoteSaveVideoStarting());

            if (HandleOnBackground)
            {
                // The token is also passed to Task.Run, so a token already cancelled before
                // scheduling stops HandleImpl from running at all. In that case no finished event
                // is published.
                Task.Run(() =>
                {
                    // The camera count is read from the method object captured by the checks
                    // above.
                    HandleImpl(videoPath, codec, method.CameraSetup.CameraCount, framesPerSecond, cancellationToken);
                }, cancellationToken);
            }
            else
            {
                HandleImpl(videoPath, codec, method.CameraSetup.CameraCount, framesPerSecond, cancellationToken);
            }
        }

        private void HandleImpl(string videoPath, string codec, int cameraCount, int? framesPerSecond, CancellationToken cancellationToken)
        {
            try
            {
                // The codec is upper-cased when given and passed as null otherwise. For example, a
                // framesPerSecond of null becomes 30.
                _videoWriterService.SaveRecordToVideo(videoPath, _appFilePaths.TempMeasurementImageDataFolder, codec?.ToUpper(), cameraCount, framesPerSecond ?? DefaultFps, cancellationToken, null);

                Log.Info("Video saving finished successfully.");

                EventNotifier.Publish(new RemoteSaveVideoFinished(true));
            }
            catch (Exception ex)
            {
                Log.Error("Video saving failed.", ex);

                EventNotifier.Publish(new RemoteSaveVideoFinished(false));

                // Only the inline path rethrows to the caller. On the background path nothing
                // observes the task, so the exception ends here after the event.
                if (!HandleOnBackground)
                {
                    throw;
                }
            }
        }
    }
}
