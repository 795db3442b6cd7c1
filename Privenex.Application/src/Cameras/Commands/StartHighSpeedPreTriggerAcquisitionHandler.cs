/*
 * Arms a pre-trigger high-speed acquisition with the requested fps and with frame counts before
 * and after the trigger. Handle follows the same start sequence as the one-off handler: a start
 * notification, then the lights on, then the configured delay, and then StartPreTrigger on a
 * worker thread. No progress reporter or completion callback is given here.
 * TriggerHighSpeedAcquisitionHandler supplies both when it fires the trigger. On failure, this
 * handler reuses that handler's static OnRecordFinished to switch the lights off and publish the
 * pre-trigger stop.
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
    public class StartHighSpeedPreTriggerAcquisitionHandler : IQueueableRequestHandler<StartHighSpeedPreTriggerAcquisition>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(StartHighSpeedPreTriggerAcquisitionHandler));
        private readonly IDomainApp _app;
        private readonly ISettingsRepository<LightControlSettings> _settingsRepository;
        private readonly ILightControlDeviceManager _lightControlDeviceManager;

        public StartHighSpeedPreTriggerAcquisitionHandler(IDomainApp app, ISettingsRepository<LightControlSettings> settingsRepository, ILightControlDeviceManager lightControlDeviceManager)
        {
            _app = app;
            _settingsRepository = settingsRepository;
            _lightControlDeviceManager = lightControlDeviceManager;
        }

        public async Task Handle(StartHighSpeedPreTriggerAcquisition request, CancellationToken ct)
        {
            if (_app.HighSpeedRecorderGroup?.IsOpen != true) throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");

            Log.Info("High-speed pre-trigger acquisition is starting.");
            EventNotifier.Publish(new HighSpeedRecorderNotification(HighSpeedRecordingMode.PreTrigger, true));

            // When no settings are stored, a default LightControlSettings supplies the wait time.
            var lightSettings = _settingsRepository.TryLoad() ?? new LightControlSettings();

            try
            {
                if (_lightControlDeviceManager.IsAnyConnected())
                {
                    _lightControlDeviceManager.SetStateToAll(true);
                    // The lights get the configured time before the cameras start. A cancellation
                    // here throws into the catch, which switches them off again.
                    await Task.Delay(lightSettings.WaitBeforeStartWithManualShutterMs, ct).ConfigureAwait(false);
                    EventNotifier.Publish(new LightStateChangedNotification(true));
                }

                // This await has no ConfigureAwait(false), so the continuation and the catch
                // resume on the caller's synchronization context if there is one.
                await Task.Run(
                    () => _app.HighSpeedRecorderGroup.StartPreTrigger(request.Fps, request.PreTriggerFrameCount, request.PostTriggerFrameCount),
                    ct);
            }
            catch (Exception)
            {
                // Uses the teardown shared with the trigger handler, so a failed start publishes
                // the same pre-trigger stop notification as a finished recording.
                TriggerHighSpeedAcquisitionHandler.OnRecordFinished(_lightControlDeviceManager);
                throw;
            }
        }
    }
}
