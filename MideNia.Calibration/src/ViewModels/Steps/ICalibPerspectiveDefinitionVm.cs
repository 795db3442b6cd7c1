/*
 * Perspective 2D definition step that takes the perspective rectangle committed from a marker view
 * model.
 */
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalibPerspectiveDefinitionVm : ICalibDefinitionVm
{
    void CommitPerspectiveRectangle(IPerspectiveRectangleViewModel perspectiveRectangleVm);
}
