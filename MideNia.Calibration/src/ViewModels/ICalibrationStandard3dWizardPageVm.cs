using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels;

/// <summary>
/// The view model of the CalibrationStandard3dWizardPage page; the view takes it as its data context.
/// </summary>
public interface ICalibrationStandard3dWizardPageVm : IScopedRegionManagerAwareViewModel
{
}
