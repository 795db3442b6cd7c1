/*
 * Prepares a high-speed acquisition. It checks that the recorder group is open, announces the
 * recorder as active, and switches on every connected light, waiting a configured delay afterward.
 * It then subscribes to the group's AcquisitionStopped event and asks the group to prepare with
 * the request's pre-trigger and post-trigger frame counts. OnAcquisitionStopped undoes this setup:
 * it unsubscribes, switches the lights off and announces the recorder as inactive. It runs when
 * the group reports a stop, and also directly when any step in the try block throws.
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
/// Handles a command to prepare a high-speed acquisition.
/// </summary>
public class PrepareHighSpeedAcquisitionHandler : IQueueableRequestHandler<PrepareHighSpeedAcquisition>
{
	private static readonly ILogger Log = LogManager.GetLogger(typeof(PrepareHighSpeedAcquisitionHandler));

	private readonly IDomainApp _app;
    private readonly ISettingsRepository<LightControlSettings> _settingsRepository;
    private readonly ILightControlDeviceManager _lightControlDeviceManager;

	public PrepareHighSpeedAcquisitionHandler(IDomainApp app,
    ISettingsRepository<LightControlSettings> settingsRepository,
    ILightControlDeviceManager lightControlDeviceManager)
	{
	  _app = app;
      _settingsRepository = settingsRepository;
      _lightControlDeviceManager = lightControlDeviceManager;
	}

	/// <inheritdoc/>
	public async Task Handle(PrepareHighSpeedAcquisition request, CancellationToken ct)
	{
	  if (_app.HighSpeedRecorderGroup?.IsOpen != true)
	  {
		throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
	  }
		
	  Log.Info("High-speed acquisition is preparing.");

	  EventNotifier.Publish(new HighSpeedRecorderNotification(true));

      // When no settings are stored, a default LightControlSettings instance supplies the delay
      // used below.
      var config = _settingsRepository.TryLoad() ?? new LightControlSettings();
	  try
      {
        if(_lightControlDeviceManager.IsAnyConnected())
        {
          _lightControlDeviceManager.SetStateToAll(true);
          // Lights-on is announced only after this delay. Cancelling during the wait throws, and
          // the catch below handles that like any other failure.
          await Task.Delay(config.WaitBeforeStartWithManualShutterMs, ct).ConfigureAwait(false);
          EventNotifier.Publish(new LightStateChangedNotification(true));
        }
		
		// The subscription is made before PrepareAcquisition, so a stop raised while or after
		// preparing reaches the handler. Each call adds one subscription.
		_app.HighSpeedRecorderGroup.AcquisitionStopped += OnAcquisitionStopped;
		await Task.Run(() => _app.HighSpeedRecorderGroup.PrepareAcquisition(request.PreTriggerFrameCount,
			request.PostTriggerFrameCount), ct);
	  }
	  catch (Exception)
	  {
		// Running the stop handler here switches the lights off and announces the recorder as
		// inactive. If the failure came before the subscription, the removal in that handler has
		// nothing to remove. If the group is no longer open, the handler throws its own
		// InvalidOperationException before the rethrow is reached.
		OnAcquisitionStopped(this, EventArgs.Empty);
		throw;
	  }
	}

	/// <summary>
	/// This handler is reached in two ways: from the group's AcquisitionStopped event, and directly
	/// from the catch in Handle.
	/// </summary>
	private void OnAcquisitionStopped(object sender, EventArgs e)
	{
	  if (_app.HighSpeedRecorderGroup?.IsOpen != true)
		{
		throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
	  }

      // Removing the handler matters because Handle subscribes again on every prepare; without
      // this removal, later stops would run this cleanup once for each earlier acquisition.
      _app.HighSpeedRecorderGroup.AcquisitionStopped -= OnAcquisitionStopped;
      if(_lightControlDeviceManager.IsAnyConnected())
      {
        _lightControlDeviceManager.SetStateToAll(false);
        EventNotifier.Publish(new LightStateChangedNotification(false));
      }

	  EventNotifier.Publish(new HighSpeedRecorderNotification(false));
	  Log.Info("High-speed acquisition has stopped.");
	}
}
