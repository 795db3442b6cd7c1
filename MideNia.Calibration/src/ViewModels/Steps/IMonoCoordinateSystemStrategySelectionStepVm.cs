using MideNia.Common.Options;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// Produces the GridPosition that chooses which coordinate system strategy follows.
/// </summary>
public interface IMonoCoordinateSystemStrategySelectionStepVm : IWizardStepVm
{
    /// <summary>
    /// Selected calibration grid type.
    /// </summary>
    GridPosition SelectedStrategy { get; }
}
