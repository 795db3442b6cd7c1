/*
 * Grid-based 2D definition step that can be told when the grid distance has changed.
 */
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalibGridDefinitionVm : ICalibDefinitionVm
{
    void OnGridDistanceChanged();
}
