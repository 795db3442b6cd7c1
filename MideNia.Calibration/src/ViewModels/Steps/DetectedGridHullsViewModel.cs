/*
 * Holds detected-grid convex hulls as polygons scaled from AOI pixels to the coverage canvas,
 * exposed through a read-only collection for binding. The canvas size must be set once, before
 * AddDetectedGridHull is called, because every hull point is scaled by it. Clear empties the
 * collection.
 */
namespace MideNia.Calibration.ViewModels.Steps;

using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types.Geometry;

public class DetectedGridHullsViewModel : IDetectedGridHullsViewModel
{
    private readonly ObservableCollection<PointCollection> _detectedGridHulls = new();
    /// <summary>
    /// Size.Empty marks "not yet set"; the setter below accepts one real size and throws on any
    /// later assignment.
    /// </summary>
    private Size _coverageCanvasSize = Size.Empty;

    public DetectedGridHullsViewModel(Color color)
    {
      ColorBrush = new SolidColorBrush(color);
      DetectedGridHulls = new ReadOnlyObservableCollection<PointCollection>(_detectedGridHulls);
    }

    public ReadOnlyObservableCollection<PointCollection> DetectedGridHulls { get; }
    public SolidColorBrush ColorBrush { get; }

    public Size CoverageCanvasSize
    {
      get => _coverageCanvasSize;
      set
      {
        if (!_coverageCanvasSize.IsEmpty)
        {
          throw new InvalidOperationException("Logic error - canvas size can only be assigned to once.");
        }

        _coverageCanvasSize = value;
      }
    }

    public void AddDetectedGridHull(DetectedGridDto detectedGrid, Size2I aoiSize)
    {
      // A grid with no hull points adds nothing, so the collection can hold fewer hulls than grids
      // reported.
      if (detectedGrid.ConvexHullPoints == null)
      {
        return;
      }

      var points = new PointCollection(detectedGrid.ConvexHullPoints.Count);
      foreach (var point in detectedGrid.ConvexHullPoints)
      {
        // Each coordinate keeps its proportion of the AOI. Example: X 320 in a 640-wide AOI lands
        // at 100 on a 200-wide canvas.
        var canvasPoint = new Point(
          x: point.X / aoiSize.Width * _coverageCanvasSize.Width,
          y: point.Y / aoiSize.Height * _coverageCanvasSize.Height);

        points.Add(canvasPoint);
      }

      _detectedGridHulls.Add(points);
    }

    public void Clear()
    {
      _detectedGridHulls.Clear();
    }
}
