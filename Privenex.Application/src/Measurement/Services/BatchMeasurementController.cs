/*
 * Pauses a running realtime measurement when the computation queue or the camera saving queue
 * reports full, and resumes it once every queue it is waiting on reports empty. Activate
 * subscribes to the queue events and to measurement notifications, and Deactivate removes them, so
 * the two calls must alternate. Both calls require open cameras and a realtime method computer. A
 * Started notification decides which queues must drain before a resume, and the empty handlers
 * clear those waits one by one. The pausing and resuming flags, polled with short sleeps, keep a
 * pause and a resume from running over each other.
 */
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Infrastructure;
using System;
using System.Threading;

namespace Privenex.Application.Measurement.Services
{
    public class BatchMeasurementController : IBatchMeasurementController
    {
        /// <summary>
        /// Polling interval in milliseconds, used while a pause waits for a resume to finish or a
        /// resume waits for a pause.
        /// </summary>
        private const int WaitTimeMs = 10;

        private readonly IDomainApp _app;
        private readonly IRealtimeMeasurementNotificationService _notificationService;
        private bool _isActive;
        /// <summary>
        /// Set by a Started notification and cleared by the matching empty event; a resume fires
        /// only when both wait flags are false.
        /// </summary>
        private bool _isWaitingForComputationQueue;
        private bool _isWaitingForSavingQueue;
        /// <summary>
        /// True for the span of a pause call so that a resume waits; _isResuming does the same in
        /// the other direction.
        /// </summary>
        private bool _isPausing;
        private bool _isResuming;
        private bool _isSubscribedToSavingQueue;

        public BatchMeasurementController(IDomainApp app, IRealtimeMeasurementNotificationService notificationService)
        {
            _app = app;
            _notificationService = notificationService;
        }

        public void Activate()
        {
            // Subscribing twice would attach each handler twice, so a second Activate without a
            // Deactivate in between throws.
            if (_isActive) throw new InvalidOperationException("Logic error - the controller is already active.");

            if (_app.CameraManager == null) 
                throw new InvalidOperationException("Cameras must be open.");

            var measurement = _app.MethodComputer as IRealtimeMethodComputer;
            if (measurement == null) 
                throw new InvalidOperationException("A realtime measurement must be running.");

            measurement.ComputationQueueFull += RealtimeMethodComputer_ComputationQueueFull;
            measurement.ComputationQueueEmpty += RealtimeMethodComputer_ComputationQueueEmpty;

            // The saving queue events are subscribed only while recording. Deactivate removes them
            // according to whether they were subscribed here, whatever the recording state is then.
            if (_app.CameraManager.IsRecording)
            {
                _app.CameraManager.SavingQueueFull += CameraManager_SavingQueueFull;
                _app.CameraManager.SavingQueueEmpty += CameraManager_SavingQueueEmpty;
                _isSubscribedToSavingQueue = true;
            }

            EventNotifier.Subscribe<MeasurementNotification>(OnMeasurementNotification);

            _isActive = true;
        }

        public void Deactivate()
        {
            if (!_isActive) throw new InvalidOperationException("Logic error - the controller is not active.");

            if (_app.CameraManager == null) 
                throw new InvalidOperationException("Cameras must be open.");

            var measurement = _app.MethodComputer as IRealtimeMethodComputer;
            if (measurement == null) 
                throw new InvalidOperationException("A realtime measurement must be running.");

            measurement.ComputationQueueFull -= RealtimeMethodComputer_ComputationQueueFull;
            measurement.ComputationQueueEmpty -= RealtimeMethodComputer_ComputationQueueEmpty;

            if (_isSubscribedToSavingQueue)
            {
                _app.CameraManager.SavingQueueFull -= CameraManager_SavingQueueFull;
                _app.CameraManager.SavingQueueEmpty -= CameraManager_SavingQueueEmpty;
                _isSubscribedToSavingQueue = false;
            }

            EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);

            // Clearing the waits means no drain left pending from this session carries into the
            // next activation.
            _isActive = false;
            _isWaitingForComputationQueue = false;
            _isWaitingForSavingQueue = false;
        }

        private void RealtimeMethodComputer_ComputationQueueFull(object sender, EventArgs e)
        {
            AutoPauseMeasurement();
        }

        private void CameraManager_SavingQueueFull(object sender, EventArgs e)
        {
            AutoPauseMeasurement();
        }

        /// <summary>
        /// Waits for any resume in progress to finish, then pauses the measurement and sends the
        /// paused notification.
        /// </summary>
        private void AutoPauseMeasurement()
        {
            while (_isResuming)
            {
                Thread.Sleep(WaitTimeMs);
            }

            _isPausing = true;

            _app.PauseRealtimeMeasurement();
            _notificationService.NotifyPaused();

            _isPausing = false;
        }

        private void RealtimeMethodComputer_ComputationQueueEmpty(object sender, EventArgs e)
        {
            if (!_isWaitingForComputationQueue) return;
            _isWaitingForComputationQueue = false;

            // Resumes only when the other queue is not awaited either. For example, while
            // recording with the computation queue in use, the first empty event only clears its
            // own wait and the second one triggers the resume.
            if (!_isWaitingForComputationQueue && !_isWaitingForSavingQueue)
            {
                AutoResumeMeasurement();
            }
        }

        private void CameraManager_SavingQueueEmpty(object sender, EventArgs e)
        {
            if (!_isWaitingForSavingQueue) return;
            _isWaitingForSavingQueue = false;

            if (!_isWaitingForComputationQueue && !_isWaitingForSavingQueue)
            {
                AutoResumeMeasurement();
            }
        }

        /// <summary>
        /// Mirrors AutoPauseMeasurement: it waits out a pause in progress, then resumes the
        /// measurement and sends the resumed notification.
        /// </summary>
        private void AutoResumeMeasurement()
        {
            while (_isPausing)
            {
                Thread.Sleep(WaitTimeMs);
            }

            _isResuming = true;

            _app.ResumeRealtimeMeasurement();
            _notificationService.NotifyResumed();

            _isResuming = false;
        }

        private void OnMeasurementNotification(MeasurementNotification notification)
        {
            var measurement = _app.MethodComputer as IRealtimeMethodComputer;
            if (measurement == null) throw new InvalidOperationException("A realtime measurement must be running.");

            if (notification.Status == MeasurementStatusType.Started)
            {
                // On start, the computation queue is awaited only if it is in use, and the saving
                // queue only if the cameras are recording.
                _isWaitingForComputationQueue = measurement.IsComputedQueueInUse;
                _isWaitingForSavingQueue = _app.CameraManager.IsRecording;
            }
            else if (notification.Status == MeasurementStatusType.Stopped)
            {
                // On stop, all waits are dropped, so a later empty event resumes nothing.
                _isWaitingForComputationQueue = false;
                _isWaitingForSavingQueue = false;
            }
        }
    }
}
