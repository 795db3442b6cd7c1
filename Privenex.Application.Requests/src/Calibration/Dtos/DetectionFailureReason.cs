/*
 * None is 0 and the default and means no failure; each other member gives a reason detection
 * failed.
 */
namespace Privenex.Application.Requests.Calibration.Dtos
{
    public enum DetectionFailureReason
    {
        None,
        ImagesNotProvided,
        FailedToDetectCentralLine,
        FailedToDetectAnyPoints,
        TooFewPointsDetected,
    }
}
