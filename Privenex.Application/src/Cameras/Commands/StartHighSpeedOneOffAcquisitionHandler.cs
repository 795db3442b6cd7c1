/*
 * Starts a one-off high-speed acquisition of a fixed number of time moments. Handle publishes the
 * start notification, switches any connected lights on and waits the configured delay. It then
 * starts the recorder group on a worker thread, with a progress reporter that publishes
 * percentages in 5% steps and with OnRecordFinished as the completion callback. OnRecordFinished
 * switches the lights off and publishes 100% and the stop notification. It also runs when anything
 * in the start sequence throws, before the exception is rethrown, so listeners get a stop after
 * the start notification in both cases.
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
using Privenex.Domain.Repositories;
using Privenex.Infrastructure;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Cameras.Commands
{
    public class StartHighSpeedOneOffAcquisitionHandler : IQueueableRequestHandler<StartHighSpeedOneOffAcquisition>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(StartHighSpeedOneOffAcquisitionHandler));
        private readonly IDomainApp _app;
        private readonly ISettingsRepository<LightControlSettings> _settingsRepository;
        private readonly ILightControlDeviceManager _lightControlDeviceManager;

        public StartHighSpeedOneOffAcquisitionHandler(IDomainApp app, ISettingsRepository<LightControlSettings> settingsRepository, ILightControlDeviceManager lightControlDeviceManager)
        {
            _app = app;
            _settingsRepository = settingsRepository;
            _lightControlDeviceManager = lightControlDeviceManager;
        }

        public async Task Handle(StartHighSpeedOneOffAcquisition request, CancellationToken ct)
        {
            if (_app.HighSpeedRecorderGroup?.IsOpen != true) throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");

            Log.Info("High-speed one-off acquisition is starting.");
            EventNotifier.Publish(new HighSpeedRecorderNotification(HighSpeedRecordingMode.OneOff, true));

            // When no settings are stored, a default LightControlSettings supplies the wait time.
            var lightSettings = _settingsRepository.TryLoad() ?? new LightControlSettings();

            try
            {
                if (_lightControlDeviceManager.IsAnyConnected())
                {
                    _lightControlDeviceManager.SetStateToAll(true);
                    // The lights get the configured time before acquisition starts, and the
                    // light-on notification is published only after that wait. A cancellation
                    // during the wait throws into the catch below, which switches the lights off
                    // again.
                    await Task.Delay(lightSettings.WaitBeforeStartWithManualShutterMs, ct).ConfigureAwait(false);
                    EventNotifier.Publish(new LightStateChangedNotification(true));
                }

                var progress = CreateProgressReporting(request.TimeMomentCount);
                // StartOneOff receives OnRecordFinished as its completion callback, so the normal
                // teardown is done by the recorder group, not by this method.
                await Task.Run(
                    () => _app.HighSpeedRecorderGroup.StartOneOff(request.Fps, request.TimeMomentCount, progress, OnRecordFinished),
                    ct).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // The same teardown as on normal completion, followed by a rethrow so the caller
                // still sees the failure.
                OnRecordFinished();
                throw;
            }
        }

        /// <summary>
        /// Builds a Progress&lt;int&gt; whose handler turns a zero-based time-moment index into a
        /// percentage. Progress&lt;int&gt; posts each report to the synchronization context
        /// captured when it is created, or to the thread pool if there is none. lastReportedValue
        /// lives in the closure and is shared by every report.
        /// </summary>
        private static IProgress<int> CreateProgressReporting(int timeMomentCount)
        {
            int lastReportedValue = -1;
            var progress = new Progress<int>(timeMoment =>
            {
                // The index is zero-based, hence the + 1. With 200 moments, index 9 gives 10 / 200
                // * 100 = 5, and index 10 gives 5.5, which truncates to 5.
                int progressPerCentage = (int)((timeMoment + 1) / (double)timeMomentCount * 100);

                // A value is published only if it is a multiple of 5 above the last one published.
                // A jump from 3 to 7 therefore publishes nothing, and 0 is published once when the
                // first index truncates to 0.
                if (progressPerCentage > lastReportedValue && progressPerCentage % 5 == 0)
                {
                    EventNotifier.Publish(new HighSpeedRecorderProgressNotification(progressPerCentage));
                    lastReportedValue = progressPerCentage;
                }
            });
            return progress;
        }

        /// <summary>
        /// Switches connected lights off, forces the progress to 100% and publishes the one-off
        /// stop notification. It runs both as the recorder's completion callback and from the catch
        /// in Handle.
        /// </summary>
        private void OnRecordFinished()
        {
            if (_lightControlDeviceManager.IsAnyConnected())
            {
                _lightControlDeviceManager.SetStateToAll(false);
                EventNotifier.Publish(new LightStateChangedNotification(false));
            }

            EventNotifier.Publish(new HighSpeedRecorderProgressNotification(100));
            EventNotifier.Publish(new HighSpeedRecorderNotification(HighSpeedRecordingMode.OneOff, false));

            Log.Info("High-speed one-off acquisition has stopped.");
        }
    }
}
