using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels;

/// <summary>
/// The view model of the Calibration2dWizardPage page; the view takes it as its data context.
/// </summary>
public interface ICalibration2dWizardPageVm : IScopedRegionManagerAwareViewModel
{
}
