/*
 * Success is 0 and the default; the other two values give why bar detection failed.
 */
namespace Privenex.Application.Requests.Calibration.Notifications
{
    public enum CalibrationBarDetectionResult
    {
        Success,
        NoBarDetected,
        MaxErrorExceeded
    }
}
