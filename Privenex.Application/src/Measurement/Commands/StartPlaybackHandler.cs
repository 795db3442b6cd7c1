/*
 * Replays recorded images through the open realtime method. Handle first checks its preconditions:
 * a camera manager exists, no buffered recording is running, no computation is running, and a
 * realtime method is open. It then stops live cameras and points the method and cameras at the
 * temporary measurement image folder. Next it starts a realtime measurement in Playback mode, and
 * only after that starts camera playback. Three helpers share the cleanup: OnExceptionOccurred
 * asks playback to stop, OnMeasurementStopped restarts live cameras and reports Stopped, and
 * OnPlaybackStopped requests a measurement stop when playback finishes while a computation still
 * exists.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods;
using Privenex.Infrastructure;
using Privenex.Application.Common.Requests;
using Utility.QueueableRequest;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Common.Services;

namespace Privenex.Application.Measurement.Commands
{
    public class StartPlaybackHandler : IQueueableRequestHandler<StartPlayback>
    {
        private const bool IsRealtimeMeasurement = true;
        private const bool IsPlayback = true;

        private readonly IDomainApp _app;
        private readonly IAppFilePaths _appFilePaths;
        private readonly IRealtimeImagePlayerRecorderSettingsFactory _recorderSettingsFactory;
        private readonly IMeasurementNotificationService _notificationService;

        public StartPlaybackHandler(
            IDomainApp app,
            IAppFilePaths appFilePaths,
            IRealtimeImagePlayerRecorderSettingsFactory recorderSettingsFactory,
            IMeasurementNotificationService notificationService)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _appFilePaths = appFilePaths ?? throw new ArgumentNullException(nameof(appFilePaths));
            _recorderSettingsFactory = recorderSettingsFactory ?? throw new ArgumentNullException(nameof(recorderSettingsFactory));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
        }

        public async Task Handle(StartPlayback request, CancellationToken cancellationToken)
        {
            var cam = _app.CameraManager;

            if (cam == null)
            {
                throw new NullReferenceException("CameraManager");
            }

            if (cam.IsRecording)
            {
                throw new InvalidOperationException("Recording of buffered images is still running.");
            }

            // A non-null MethodComputer marks a running computation. OnPlaybackStopped uses the
            // same test to decide whether there is still a measurement to stop.
            if (_app.MethodComputer != null)
            {
                throw new InvalidOperationException("Computation is already running.");
            }

            var m = _app.Method as RealtimeMethod;

            if (m == null)
            {
                throw new InvalidOperationException("Realtime method must be open.");
            }

            // Starting is reported before the cameras are touched. Exceptions from the steps
            // before StartRealtimeMeasurement are not caught, so no Stopped notification follows
            // them.
            _notificationService.Notify(isPlayback: true, MeasurementStatusType.Starting, isRealtimeMeasurement: true);

            // Live cameras are stopped only if they are running. OnMeasurementStopped restarts
            // them once the measurement ends.
            if (cam.IsCameraRunning)
            {
                cam.StopCameras();
            }

            // The method and the cameras both get the temporary measurement image folder. The
            // cameras receive it through recorder settings built from that folder, the camera
            // manager and the method.
            m.ChangeWorkingDirectory(_appFilePaths.TempMeasurementImageDataFolder);

            var recorderSettings = _recorderSettingsFactory.Create(
                _appFilePaths.TempMeasurementImageDataFolder,
                cam,
                m);

            cam.ChangeWorkingDirectory(recorderSettings);

            try
            {
                // onStarted reports Started. When onStopped receives an exception, playback is
                // asked to stop and Stopping is reported before the shared Stopped cleanup, and a
                // PlaybackFailedNotification is published last.
                await _app.StartRealtimeMeasurement(MeasurementMode.Playback, onStarted: () =>
                {
                    _notificationService.Notify(isPlayback: true, MeasurementStatusType.Started, isRealtimeMeasurement: true);
                }, onStopped: ex => 
                { 
                    if (ex != null) // not caused by a user intervention
                    {
                        OnExceptionOccurred(cam);
                    }
                    OnMeasurementStopped();

                    if (ex != null) // not caused by a user intervention
                    {
                        EventNotifier.Publish(new PlaybackFailedNotification(ex));
                    }
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception)
            {
                // If starting throws, the onStopped callback may never fire, so the same cleanup is
                // done here before rethrowing.
                OnExceptionOccurred(cam);
                OnMeasurementStopped();
                throw;
            }

            // Playback starts only after the measurement has started. When it finishes, with or
            // without an exception, OnPlaybackStopped ends the measurement.
            cam.StartPlayback(onFinished: ex =>
            {
                OnPlaybackStopped(_app, _notificationService, isPlayback: IsPlayback, ex);
            });
        }

        /// <summary>
        /// Reports Stopping and asks the camera manager to end playback. It does not wait for
        /// playback to actually stop.
        /// </summary>
        private void OnExceptionOccurred(ICameraGroupManager cam)
        {
            _notificationService.Notify(isPlayback: IsPlayback, MeasurementStatusType.Stopping, isRealtimeMeasurement: true);

            cam.RequestPlaybackStop();
        }

        /// <summary>
        /// Cameras are restarted only when a camera manager exists and reports that it is not
        /// running. A null manager makes the comparison false, so the restart is skipped. Stopped
        /// is reported in either case.
        /// </summary>
        private void OnMeasurementStopped()
        {
            if (_app.CameraManager?.IsCameraRunning == false)
            {
                _app.CameraManager.StartCameras();
            }

            _notificationService.Notify(isPlayback: IsPlayback, MeasurementStatusType.Stopped, isRealtimeMeasurement: true);
        }

        /// <summary>
        /// Static, so it depends only on its arguments. It is called from the playback-finished
        /// callback.
        /// </summary>
        private static void OnPlaybackStopped(IDomainApp app, IMeasurementNotificationService notificationService, bool isPlayback, Exception ex)
        {
            // A null MethodComputer means no computation is running. The method then returns
            // without reporting Stopping, requesting a stop or publishing a failure, even when ex
            // is non-null.
            if (app.MethodComputer == null)
            {
                return;
            }

            notificationService.Notify(isPlayback: isPlayback, MeasurementStatusType.Stopping, isRealtimeMeasurement: true);            

            app.RequestMeasurementStop();

            if (ex != null)
            {
                EventNotifier.Publish(new PlaybackFailedNotification(ex));
            }
        }
    }
}
