using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MaterialDesignThemes.Wpf;
using System;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps
{
  /// <summary>
  /// Stereo pose strategy based on matched points and measured calipers rather than a grid.
  /// </summary>
  public interface IStereoPoseMatchingPointsStrategyVm :
    IStereoPoseStrategyVm,
    ICorrespondenceFinderOptionsOwner
  {
    /// <summary>
    /// Settable toggle, as on the other canvas-based stereo view models.
    /// </summary>
    bool AreSecondaryCamerasShown { get; set; }

    /// <summary>
    /// Отримання інформації про характеристики стереопарів для кожного обраного стереозображення.
    /// </summary>
    /// <returns>Інформація про стереопари.</returns>
    IReadOnlyList<IStereoEstimates>? GetStereoEstimates();

    /// <summary>
    /// Отримання події поширення контенту для зображення.
    /// </summary>
    event EventHandler ZoomExtents;

    /// <summary>
    /// Фіксація калібрування відрізку за відрізком.
    /// </summary>
    /// <param name="lineMarkerViewModel">Вимір.</param>
    void CommitCaliper(ILineMarkerViewModel lineMarkerViewModel);
  }
}
