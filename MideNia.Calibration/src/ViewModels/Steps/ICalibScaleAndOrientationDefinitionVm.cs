/*
 * Scale-and-orientation 2D definition step that takes the coordinate system committed from a
 * marker view model.
 */
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalibScaleAndOrientationDefinitionVm : ICalibDefinitionVm
{
    void CommitCoordinateSystem(ICoordinateSystemViewModel coordinateSystemVm);
}
