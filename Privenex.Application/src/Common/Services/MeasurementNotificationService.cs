/*
 * Remembers the last published playback flag and measurement status, and publishes a
 * MeasurementNotification through EventNotifier only when one of the two changes.
 */
namespace Privenex.Application.Common.Services;

using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Infrastructure;

public class MeasurementNotificationService : IMeasurementNotificationService
{
    public bool IsInPlaybackMode { get; private set; }

    public MeasurementStatusType Status { get; private set; } = MeasurementStatusType.Stopped;

    public void Notify(bool isPlayback, MeasurementStatusType status, bool isRealtimeMeasurement)
    {
        // isRealtimeMeasurement is not compared, so a call that differs only in that flag
        // publishes nothing.
        if (isPlayback == IsInPlaybackMode && this.Status == status)
        {
            return;
        }

        this.Status = status;
        IsInPlaybackMode = isPlayback;
        EventNotifier.Publish(new MeasurementNotification(isPlayback, status, isRealtimeMeasurement));
    }
}
