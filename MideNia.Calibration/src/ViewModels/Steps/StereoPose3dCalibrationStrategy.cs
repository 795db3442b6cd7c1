namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// How the stereo poses are found: from many grid positions (then by a secondary strategy) or
/// from one grid position.
/// </summary>
public enum StereoPose3dCalibrationStrategyPrimary
{
    HighPrecisionCalibration,
    SingleGridPosition
}

/// <summary>
/// The secondary strategy of a high-precision calibration: the calibration grid in multiple
/// positions, or matching points.
/// </summary>
public enum StereoPose3dCalibrationStrategySecondary
{
    CalibrationGrid,
    MultipleGridPositions = CalibrationGrid,
    MatchingPoints
}
