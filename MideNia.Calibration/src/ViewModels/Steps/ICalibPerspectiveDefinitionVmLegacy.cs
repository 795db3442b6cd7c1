/*
 * Legacy calibration definition step that also takes a perspective rectangle view model through
 * CommitPerspectiveRectangle.
 */
using MideNia.Common.Canvas;
using MideNia.Common.Wizard;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalibPerspectiveDefinitionVmLegacy : ICalibDefinitionVmLegacy, IImageCanvasViewModel, IWizardStepVm
{
    void CommitPerspectiveRectangle(IPerspectiveRectangleViewModel perspectiveRectangleVm);
}
