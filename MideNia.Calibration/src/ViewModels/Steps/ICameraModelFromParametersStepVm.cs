
namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// The view model of the CameraModelFromParametersStepVm; the view takes it as its data context.
/// </summary>
public interface ICameraModelFromParametersStepVm : ICameraModelOfflineStepVm
{
}
