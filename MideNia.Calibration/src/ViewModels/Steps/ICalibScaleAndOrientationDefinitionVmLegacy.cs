/*
 * Legacy calibration definition step that also takes a coordinate system view model through
 * CommitCoordinateSystem.
 */
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalibScaleAndOrientationDefinitionVmLegacy : ICalibDefinitionVmLegacy, IImageCanvasViewModel, IWizardStepVm
{
    void CommitCoordinateSystem(CoordinateSystemViewModel coordinateSystemVm);
}
