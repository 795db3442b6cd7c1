/*
 * Wizard step that exposes the chosen grid position and whether only a single distance is
 * calibrated.
 */
using MideNia.Common.Wizard;
using MideNia.Common.Options;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalib2dCalibrationMethodStepVm : IWizardStepVm
{
    GridPosition GridPosition { get; }
    bool CalibrateSingleDistance { get; }
}
