/*
 * Fires the trigger of a pre-trigger acquisition that is already running. Handle rejects a missing
 * or stopped group and a group that reports IsGrabReady. It then builds a progress reporter scaled
 * to the buffer's maximum frame count and calls TriggerAcquisition with a completion callback. The
 * call is synchronous, and Handle returns an already completed task. OnRecordFinished is internal
 * and static, so the pre-trigger start handler can share the same teardown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Notifications;
using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Devices.LightControl;
using Privenex.Infrastructure;
using CameraLibrary.Common.HighSpeed;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Cameras.Commands
{
    public class TriggerHighSpeedAcquisitionHandler : IQueueableRequestHandler<TriggerHighSpeedAcquisition>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(TriggerHighSpeedAcquisitionHandler));
        private readonly IDomainApp _app;
        private readonly ILightControlDeviceManager _lightControlDeviceManager;

        public TriggerHighSpeedAcquisitionHandler(IDomainApp app, ILightControlDeviceManager lightControlDeviceManager)
        {
            _app = app;
            _lightControlDeviceManager = lightControlDeviceManager;
        }

        public Task Handle(TriggerHighSpeedAcquisition request, CancellationToken cancellationToken)
        {
            HighSpeedRecorderGroup recorderGroup = _app.HighSpeedRecorderGroup;
            // Both a group that is not running and a running group that reports IsGrabReady are
            // refused. The message treats the second case as not waiting for a trigger.
            if (recorderGroup == null || !recorderGroup.IsRunning || recorderGroup.IsGrabReady) throw new InvalidOperationException("HighSpeedRecorderGroup is either not running or not waiting for a trigger.");

            Log.Info("High-speed trigger acquisition requested.");
            try
            {
                // The buffer's maximum frame count is used as the total that the progress
                // percentages are based on.
                int timeMomentCount = recorderGroup.GetBufferSizeMaxFrames();
                var progress = CreateProgressReporting(timeMomentCount);
                // Called directly on the caller's thread, not through Task.Run. The callback
                // captures the light manager so that the static teardown can run when the
                // recording ends.
                recorderGroup.TriggerAcquisition(progress, () => OnRecordFinished(_lightControlDeviceManager));
            }
            catch (Exception)
            {
                // If setting up the trigger throws, the lights are switched off and the stop is
                // published before the rethrow.
                OnRecordFinished(_lightControlDeviceManager);
                throw;
            }

            return Task.CompletedTask;
        }

        private static IProgress<int> CreateProgressReporting(int timeMomentCount)
        {
            int lastReportedValue = -1;
            var progress = new Progress<int>(timeMoment =>
            {
                // Unlike the one-off reporter, the index is not offset by one. With 100 frames,
                // value 0 publishes 0%, value 5 publishes 5% and value 7 publishes nothing.
                int progressPerCentage = (int)(timeMoment / (double)timeMomentCount * 100);

                if (progressPerCentage > lastReportedValue && progressPerCentage % 5 == 0)
                {
                    EventNotifier.Publish(new HighSpeedRecorderProgressNotification(progressPerCentage));
                    lastReportedValue = progressPerCentage;
                }
            });
            return progress;
        }

        /// <summary>
        /// Switches connected lights off, then publishes 100% and the pre-trigger stop
        /// notification. It is used as the trigger completion callback and by both catch blocks.
        /// </summary>
        internal static void OnRecordFinished(ILightControlDeviceManager lightControlDeviceManager)
        {
            if (lightControlDeviceManager.IsAnyConnected())
            {
                lightControlDeviceManager.SetStateToAll(false);
                EventNotifier.Publish(new LightStateChangedNotification(false));
            }

            EventNotifier.Publish(new HighSpeedRecorderProgressNotification(100));
            EventNotifier.Publish(new HighSpeedRecorderNotification(HighSpeedRecordingMode.PreTrigger, false));

            Log.Info("High-speed pre-trigger acquisition has stopped.");
        }
    }
}
