/*
 * Grid-based stereo coordinate system strategy that is also an activatable canvas view model with
 * a toggle for showing secondary cameras.
 */
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;
public interface IStereoCoordinateSystemGridStrategyVm : IStereoCoordinateSystemStrategyVm, 
    IActivatableViewModel, IImageCanvasViewModel
{
    bool AreSecondaryCamerasShown { get; set; }
}
