/*
 * Manual stereo coordinate system strategy: an activatable canvas view model that owns
 * correspondence finder options, toggles secondary camera display and takes a detachable
 * coordinate system through CommitCoordinateSystem.
 */
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps;

public interface IStereoCoordinateSystemManualStrategyVm : IStereoCoordinateSystemStrategyVm, 
    IActivatableViewModel, IImageCanvasViewModel, ICorrespondenceFinderOptionsOwner
{
    bool AreSecondaryCamerasShown { get; set; }

    void CommitCoordinateSystem(IDetachableCoordinateSystemViewModel coordinateSystemViewModel);
}
