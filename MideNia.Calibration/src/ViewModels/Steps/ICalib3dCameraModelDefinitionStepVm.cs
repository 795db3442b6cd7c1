
namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// The view model of the Calib3dCameraModelDefinitionStepVm; the view takes it as its data context.
/// </summary>
public interface ICalib3dCameraModelDefinitionStepVm : ICalib3dDefinitionStepVm
{
}
