
namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// The view model of the Calib3dStandardConfigurationStepVm; the view takes it as its data context.
/// </summary>
public interface ICalib3dStandardConfigurationStepVm : ICalib3dConfigurationStepVm
{
}
