
namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// The view model of the CameraModelFromImageFilesStepVm; the view takes it as its data context.
/// </summary>
public interface ICameraModelFromImageFilesStepVm : ICameraModelOfflineStepVm
{
}
