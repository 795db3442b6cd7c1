using System.Collections.Generic;
using System.ComponentModel;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;
using MideNia.Common.Wizard;
using GalriNor.Types.Geometry;

namespace MideNia.Calibration.ViewModels.Steps;
/// <summary>
/// Lists INotifyPropertyChanged explicitly so that the settable debug flag and the grids can raise
/// change notifications.
/// </summary>
public interface ICameraModelStepVm : IImageCanvasViewModel, INotifyPropertyChanged, IWizardStepVm
{
    /// <summary>
    /// Settable at run time. The flag is not fixed at construction.
    /// </summary>
    bool IsDebugModeActive { get; set; }

    /// <summary>
    /// Grids for limiting detection area - one per camera.
    /// If null or empty, no masking is applied.
    /// </summary>
    IReadOnlyList<Rectangle2I>? AlignmentGrids { get; set; }

    /// <summary>
    /// Get camera model.
    /// </summary>
    IComputedCameraModel GetCameraModel();
}
