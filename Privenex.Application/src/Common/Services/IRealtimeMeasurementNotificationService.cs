/*
 * Declares one notification call for each realtime measurement stage, from starting through pause
 * and resume to stopping.
 */
namespace Privenex.Application.Common.Services;

public interface IRealtimeMeasurementNotificationService
{
    void NotifyStarting();

    void NotifyStarted();

    void NotifyPaused();

    void NotifyResumed();

    void NotifyStopping();

    void NotifyComputationStopped();

    void NotifyRecordingStopped();
}
