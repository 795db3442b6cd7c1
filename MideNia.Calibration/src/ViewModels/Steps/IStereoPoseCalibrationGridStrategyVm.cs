/*
 * Stereo pose strategy based on a calibration grid, exposing its grid unit distance.
 */
namespace MideNia.Calibration.ViewModels.Steps;

public interface IStereoPoseCalibrationGridStrategyVm : IStereoPoseStrategyVm
{
    double GridUnitDistance { get; }
}
