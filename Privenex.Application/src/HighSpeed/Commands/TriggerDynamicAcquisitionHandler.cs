/*
 * Fires the trigger on a dynamic acquisition already started and waiting. It passes the group two
 * things: a progress reporter that publishes percentage notifications in steps of five, and a
 * completion callback. That callback is OnRecordFinished. It switches the lights off, publishes
 * 100 percent and the stopped notification, and is also used by StartDynamicAcquisitionHandler
 * when starting fails. Handle does not await the recording and returns a completed task once
 * TriggerAcquisition returns.
 */
using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Application.Requests.HighSpeed.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Devices.LightControl;
using Privenex.Infrastructure;

using CameraLibrary.Common.Dynamic;

using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

using Utility.QueueableRequest;

using Utils.Logger;

namespace Privenex.Application.HighSpeed.Commands;

/// <summary>
/// Handles a command to trigger dynamic acquisition.
/// </summary>
public class TriggerDynamicAcquisitionHandler : IQueueableRequestHandler<TriggerDynamicAcquisition>
{
	private static readonly ILogger Log = LogManager.GetLogger(typeof(TriggerDynamicAcquisitionHandler));

	private readonly IDomainApp _app;
    private readonly ILightControlDeviceManager _lightControlDeviceManager;
	
	public TriggerDynamicAcquisitionHandler(IDomainApp app, ILightControlDeviceManager lightControlDeviceManager)
	{
	  _app = app;
      _lightControlDeviceManager = lightControlDeviceManager;
	}

	/// <inheritdoc/>
	public Task Handle(TriggerDynamicAcquisition request, CancellationToken cancellationToken)
	{
	  DynamicRecorderGroup? dynamicRecorderGroup = _app.DynamicRecorderGroup;

	  // The pattern passes only for a non-null group that is running and has IsGrabReady false. A
	  // null group, a stopped group, or one with IsGrabReady true all throw.
	  if (dynamicRecorderGroup is not { IsRunning: true, IsGrabReady: false })
	  {
		throw new InvalidOperationException("DynamicRecorderGroup is either not running or not waiting for a trigger.");
	  }

	  Log.Info("Dynamic trigger acquisition requested.");
	  try
	  {
		// Percentages are measured against the buffer's maximum frame count, not the request's
		// frame counts.
		var progress = CreateProgressReporting(dynamicRecorderGroup.GetBufferSizeMaxFrames());

		// Cleanup is handed to the group as a callback, so lights and notifications are reset when
		// the group reports the record finished, not when Handle returns.
		dynamicRecorderGroup.TriggerAcquisition(progress, () => OnRecordFinished(_lightControlDeviceManager));
	  }
	  catch (Exception)
	  {
		// If arming the trigger throws, cleanup runs at once so the lights are not left on.
		OnRecordFinished(_lightControlDeviceManager);
		throw;
	  }

	  return Task.CompletedTask;
	}

	/// <summary>
	/// Returns a reporter whose lastReportedValue is private to this Progress instance. With 200
	/// time moments, moment 30 gives 15 and is published. Moment 31 truncates to 15, which is not
	/// greater than the last value, so it is skipped. Moment 33 gives 16, not a multiple of five,
	/// so it is skipped too.
	/// </summary>
	private static IProgress<int> CreateProgressReporting(int timeMomentCount)
	{
	  int lastReportedValue = -1;

	  return new Progress<int>(timeMoment =>
	  {
		int progressPercentage = (int)((double)timeMoment / timeMomentCount * 100);

		if (progressPercentage > lastReportedValue && progressPercentage % 5 == 0)
		{
		  EventNotifier.Publish(new DynamicRecorderProgressNotification(progressPercentage));
		  lastReportedValue = progressPercentage;		
		}
	  });
	}

	/// <summary>
	/// This method is internal and static so that StartDynamicAcquisitionHandler can run the same
	/// cleanup with its own light manager.
	/// </summary>
	internal static void OnRecordFinished(ILightControlDeviceManager lightControlDeviceManager)
    {
      if(lightControlDeviceManager.IsAnyConnected())
        {
          lightControlDeviceManager.SetStateToAll(false);
          EventNotifier.Publish(new LightStateChangedNotification(false));
        }

      // Publishing 100 here ensures listeners see completion even when the last five-percent step
      // was never reported.
      EventNotifier.Publish(new DynamicRecorderProgressNotification(100));
      EventNotifier.Publish(new DynamicRecorderNotification(false));
      Log.Info("Dynamic pre-trigger acquisition has stopped.");
    }
}
