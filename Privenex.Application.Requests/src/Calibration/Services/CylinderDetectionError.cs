/*
 * Ok is 0 and the default; the other values name the step where cylinder detection failed.
 */
namespace Privenex.Application.Requests.Calibration.Services
{
    public enum CylinderDetectionError
    {
        Ok,
        TooFewPoints,
        FailedToEstimate,
        FailedToOptimize
    }
}
