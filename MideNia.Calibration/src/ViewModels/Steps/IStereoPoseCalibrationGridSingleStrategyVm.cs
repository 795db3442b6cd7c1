namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// Stereo pose strategy that detects one calibration grid position seen by both cameras.
/// </summary>
public interface IStereoPoseCalibrationGridSingleStrategyVm : IStereoPoseCalibrationGridStrategyVm
{
}
