
namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// The view model of the Calib3dStandardDefinitionStepVm; the view takes it as its data context.
/// </summary>
public interface ICalib3dStandardDefinitionStepVm : ICalib3dDefinitionStepVm
{
}
