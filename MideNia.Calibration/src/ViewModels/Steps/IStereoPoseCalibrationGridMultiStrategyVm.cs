/*
 * Grid stereo pose strategy variant that adds a settable debug mode flag.
 */
using GalriNor.Types.Geometry;

namespace MideNia.Calibration.ViewModels.Steps;

public interface IStereoPoseCalibrationGridMultiStrategyVm : IStereoPoseCalibrationGridStrategyVm
{
    bool IsDebugModeActive { get; set; }
}
