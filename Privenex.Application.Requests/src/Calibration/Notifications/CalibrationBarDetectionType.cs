namespace Privenex.Application.Requests.Calibration.Notifications;

/// <summary>
/// The purpose of the Cal. Bar detection
/// </summary>
public enum CalibrationBarDetectionType
{
    /// <summary>
    /// Detections Used to adjust rod calibration
    /// </summary>
    RodAdjustment,

    /// <summary>
    /// Rod calibration is being checked
    /// </summary>
    CheckCalibration
}
