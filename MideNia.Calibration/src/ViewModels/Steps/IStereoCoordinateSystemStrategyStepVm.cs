using MideNia.Common.Options;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

public interface IStereoCoordinateSystemStrategyStepVm : IWizardStepVm
{
    /// <summary>
    /// Selected calibration grid type.
    /// </summary>
    GridPosition SelectedStrategy { get; }
}
