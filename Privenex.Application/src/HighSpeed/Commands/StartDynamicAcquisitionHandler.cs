/*
 * Starts a dynamic pre-trigger acquisition. It checks that the dynamic recorder group is open and
 * announces the recorder as active. If any light is connected, it switches all lights on and waits
 * a configured delay. It then starts the group with the request's frame rate and its pre-trigger
 * and post-trigger frame counts. No stop event is subscribed here. On failure, the shared
 * TriggerDynamicAcquisitionHandler.OnRecordFinished switches the lights off and announces the
 * recorder as stopped; on success, the trigger handler's completion callback runs that same
 * cleanup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Application.Requests.HighSpeed.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Repositories;
using Privenex.Infrastructure;

using MediatR;

using Utility.QueueableRequest;

using Utils.Logger;

namespace Privenex.Application.HighSpeed.Commands;

/// <summary>
/// Handles a command to start dynamic acquisition.
/// </summary>
public class StartDynamicAcquisitionHandler : IQueueableRequestHandler<StartDynamicAcquisition>
{
	private static readonly ILogger Log = LogManager.GetLogger(typeof(StartDynamicAcquisitionHandler));

	private readonly IDomainApp _app;
    private readonly ISettingsRepository<LightControlSettings> _settingsRepository;
    private readonly ILightControlDeviceManager _lightControlDeviceManager;

	public StartDynamicAcquisitionHandler(IDomainApp app,
    ISettingsRepository<LightControlSettings> settingsRepository,
    ILightControlDeviceManager lightControlDeviceManager)
	{
	  _app = app;
      _settingsRepository = settingsRepository;
      _lightControlDeviceManager = lightControlDeviceManager;
	}

	/// <inheritdoc/>
	public async Task Handle(StartDynamicAcquisition request, CancellationToken ct)
	{
	  if (_app.DynamicRecorderGroup?.IsOpen != true)
	  {
		throw new InvalidOperationException("DynamicRecorderGroup is not open.");
	  }

	  Log.Info("Dynamic pre-trigger acquisition is starting.");
	  EventNotifier.Publish(new DynamicRecorderNotification(true));

      // If no light-control settings are stored, the delay comes from a default
      // LightControlSettings instance.
      var config = _settingsRepository.TryLoad() ?? new LightControlSettings();
	  try
      {
        if(_lightControlDeviceManager.IsAnyConnected())
        {
          _lightControlDeviceManager.SetStateToAll(true);
          // Cancelling this wait throws into the catch, so the lights are switched back off.
          await Task.Delay(config.WaitBeforeStartWithManualShutterMs, ct).ConfigureAwait(false);
          EventNotifier.Publish(new LightStateChangedNotification(true));
        }
		await Task.Run(() => _app.DynamicRecorderGroup.StartAcquisition(request.Fps, request.PreTriggerFrameCount, request.PostTriggerFrameCount), ct);
	  }
	  catch (Exception)
	  {
		// The cleanup publishes 100 percent progress and a stopped notification even though no
		// trigger happened, leaving listeners in the finished state.
		TriggerDynamicAcquisitionHandler.OnRecordFinished(_lightControlDeviceManager);
		throw;
	  }
	}
}
