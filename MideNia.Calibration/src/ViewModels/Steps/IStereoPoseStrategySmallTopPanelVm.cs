using System.ComponentModel;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// The view model of the StereoPoseStrategySmallTopPanelVm; the view takes it as its data context.
/// </summary>
public interface IStereoPoseStrategySmallTopPanelVm : INotifyPropertyChanged
{
}
