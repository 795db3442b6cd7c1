/*
 * Declares a service that is notified of playback mode, measurement status and realtime flag, and
 * exposes the mode and the status.
 */
namespace Privenex.Application.Common.Services;

using Privenex.Application.Requests.Measurement.Notifications;

public interface IMeasurementNotificationService
{
    bool IsInPlaybackMode { get; }

    MeasurementStatusType Status { get; }

    void Notify(bool isPlayback, MeasurementStatusType status, bool isRealtimeMeasurement);
}
