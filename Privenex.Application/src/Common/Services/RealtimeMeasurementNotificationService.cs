/*
 * Forwards realtime measurement lifecycle events to the measurement notification service, with
 * playback off and the realtime flag on. Stopped is sent only after computation and recording have
 * both reported stopping, in either order, and NotifyStarting clears both flags for the next run.
 * The flags are read and written under a lock, while the notification itself is sent outside it.
 */
namespace Privenex.Application.Common.Services;

using Privenex.Application.Requests.Measurement.Notifications;

public class RealtimeMeasurementNotificationService
  : IRealtimeMeasurementNotificationService
{
  private readonly IMeasurementNotificationService _notificationService;
  private const bool IsPlayback = false;
  private const bool IsRealtimeMeasurement = true;
  private bool _computationStopped;
  private bool _recordingStopped;
  private readonly object _lockObject = new();

  public RealtimeMeasurementNotificationService(IMeasurementNotificationService notificationService)
  {
    this._notificationService = notificationService;
  }
    
  public void NotifyStarting()
  {
    lock (_lockObject)
    {
      _computationStopped = false;
      _recordingStopped = false;
    }
    Notify(MeasurementStatusType.Starting);
  }

  public void NotifyStarted()
  {
    Notify(MeasurementStatusType.Started);
  }

  public void NotifyPaused()
  {
    Notify(MeasurementStatusType.Paused);
  }

  public void NotifyResumed()
  {
    Notify(MeasurementStatusType.Resumed);
  }

  public void NotifyStopping()
  {
    Notify(MeasurementStatusType.Stopping);
  }

  public void NotifyComputationStopped()
  {
    // Setting one flag and reading the other happen under one lock. So, of a single pair of stop
    // calls, only the one that takes the lock second sees the other flag and sends Stopped.
    bool otherStopped;
    lock (_lockObject)
    {
      _computationStopped = true;
      otherStopped = _recordingStopped;
    }
    if (otherStopped)
    {
      Notify(MeasurementStatusType.Stopped);
    }
  }

  public void NotifyRecordingStopped()
  {
    bool otherStopped;
    lock (_lockObject)
    {
      _recordingStopped = true;
      otherStopped = _computationStopped;
    }
    if (otherStopped)
    {
      Notify(MeasurementStatusType.Stopped);
    }
  }

  private void Notify(MeasurementStatusType status)
  {
    this._notificationService.Notify(IsPlayback, status, IsRealtimeMeasurement);
  }
}
