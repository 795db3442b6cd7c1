/*
 * Wizard step that says whether the default coordinate system is used and which grid position is
 * chosen.
 */
using MideNia.Common.Wizard;
using MideNia.Common.Options;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalib3dAdjustmentMethodStepVm : IWizardStepVm
{
    bool UseDefaultCoordinateSystem { get; }
    GridPosition GridPosition { get; }
}
