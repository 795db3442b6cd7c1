using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels;

/// <summary>
/// The view model of the CameraModelFromParametersWizard page; the view takes it as its data context.
/// </summary>
public interface ICameraModelFromParametersWizardViewModel : IScopedRegionManagerAwareViewModel
{
}
