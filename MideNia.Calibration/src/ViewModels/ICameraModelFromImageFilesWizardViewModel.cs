using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels;

/// <summary>
/// The view model of the CameraModelFromImageFilesWizard page; the view takes it as its data context.
/// </summary>
public interface ICameraModelFromImageFilesWizardViewModel : IScopedRegionManagerAwareViewModel
{
}
