using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// The primary and secondary selections are exposed as separate enums, one for matching points and
/// one for grid points.
/// </summary>
public interface IStereoPoseStrategySelectionStepVm : IWizardStepVm
{
    /// <summary>
    /// Selected calibration method for matching points.
    /// </summary>
    StereoPose3dCalibrationStrategyPrimary SelectedStrategyPrimary { get; }

    /// <summary>
    /// Selected calibration method for grid points.
    /// </summary>
    StereoPose3dCalibrationStrategySecondary SelectedStrategySecondary { get; }
}
