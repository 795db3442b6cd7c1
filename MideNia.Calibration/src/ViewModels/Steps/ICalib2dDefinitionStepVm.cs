using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// The view model of the Calib2dDefinitionStepVm; the view takes it as its data context.
/// </summary>
public interface ICalib2dDefinitionStepVm : IWizardStepVm
{
}
