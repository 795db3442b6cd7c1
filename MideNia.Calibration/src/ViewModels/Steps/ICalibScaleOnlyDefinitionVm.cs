/*
 * Scale-only 2D definition step that takes the committed caliper from a marker view model.
 */
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalibScaleOnlyDefinitionVm : ICalibDefinitionVm
{
    void CommitCaliper(ICaliperViewModel caliperVm);
}
