namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// Decimation factor the grid finder works with, as CalibrationGridInfoDto.ResolutionDecimationFactor
/// holds it.
/// </summary>
public enum CalibrationGridDecimationType
{
    NotDecimated = 1
}
