using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using System;

namespace MideNia.Calibration.ViewModels
{
  /// <summary>
  /// Combines correspondence-finder options with the image canvas contract, so one view model
  /// serves both roles.
  /// </summary>
  public interface ICylinderDetectionPageViewModel :
    ICorrespondenceFinderOptionsOwner,
    IImageCanvasViewModel
  {
    /// <summary>
    /// Settable so the view can toggle secondary cameras. It appears here as well as in the stereo
    /// strategy interfaces.
    /// </summary>
    bool AreSecondaryCamerasShown { get; set; }

    /// <summary>
    /// Отримання події поширення контенту для зображення.
    /// </summary>
    event EventHandler ZoomExtents;
  }
}
