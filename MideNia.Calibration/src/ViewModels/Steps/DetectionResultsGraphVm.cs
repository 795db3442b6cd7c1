/*
 * Plots one bar per calibration image's mean reprojection error with OxyPlot, plus a fixed line at
 * the overall mean and a draggable threshold line. DisplayErrors builds the bars and both lines,
 * and UpdateErrors then rewrites only flagged bars. Dragging the threshold line colours the bars
 * above it as excluded, and GetVisibilityFlags reports which bars sit at or below it. Clicking a
 * bar raises GridErrorBarSelected with its index, and any click that nothing else handled raises
 * it with -1.
 */
namespace MideNia.Calibration.ViewModels.Steps;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Strings = MideNia.Calibration.Resources.Strings;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using MideNia.Common.Graph.ViewModels;
using MideNia.Common.Resources;

public class DetectionResultsGraphVm : INotifyPropertyChanged
{
  private const double DefaultStrokeThickness = 2.5;
  private readonly CategoryAxis _xAxis;
  private readonly BarSeries _errorSeries;
  private readonly LineAnnotation _overallErrorAnnotation;
  /// <summary>
  /// The line the user drags; its Y sets both the bar colours and the result of GetVisibilityFlags.
  /// </summary>
  private readonly LineAnnotation _draggableErrorAnnotation;

  public PlotModel PlotModel { get; } = new PlotModel();

  public PlotController PlotController { get; } = new PlotController();

  public DetectionResultsGraphVm()
  {
    PlotModel.Padding = new OxyThickness(0, 15, 15, 0);

    // Configure X-Axis
    _xAxis = new CategoryAxis
    {
      Key = "y", // Key must match BarSeries YAxisKey
      Title = MideNia.Common.Resources.Strings.Images,
      Position = AxisPosition.Bottom,
      MajorGridlineStyle = LineStyle.None,
      MinorGridlineStyle = LineStyle.None,
      IsPanEnabled = false,
      IsZoomEnabled = false,
    };

    // Configure Y-Axis
    var yAxis = new LinearAxis
    {
      Key = "x", // Key must match BarSeries XAxisKey
      Title = Strings.MeanError,
      Position = AxisPosition.Left,
      MajorGridlineStyle = LineStyle.None,
      MinorGridlineStyle = LineStyle.None,
      IsPanEnabled = false,
      IsZoomEnabled = false,
    };

    // Add axes to PlotModel
    PlotModel.Axes.Add(_xAxis);
    // The keys cross over: the series is pointed at the axes crosswise, so the bottom category
    // axis holds the images and the left axis holds the error values.
    PlotModel.Axes.Add(yAxis);

    // Configure Bar Series
    _errorSeries = new BarSeries
    {
      XAxisKey = "x", // Key must match yAxis Key
      YAxisKey = "y", // Key must match xAxis Key
      FillColor = Colors.IncludedCalibrationImagesColor.ToOxyColor(),
      StrokeThickness = 1,
    };

    _overallErrorAnnotation = new LineAnnotation
    {
      Type = LineAnnotationType.Horizontal,
      Color = Colors.OverallErrorLineColor.ToOxyColor(),
    };

    _draggableErrorAnnotation = new LineAnnotation
    {
      Type = LineAnnotationType.Horizontal,
      Color = Colors.DraggableErrorLineColor.ToOxyColor(),
      LineStyle = LineStyle.Solid,
      StrokeThickness = DefaultStrokeThickness,
    };

    // Only the threshold line gets mouse handlers, so the overall-mean line cannot be dragged.
    _draggableErrorAnnotation.MouseDown += ErrorAnnotationOnMouseDown;
    _draggableErrorAnnotation.MouseMove += ErrorAnnotationOnMouseMove;
    _draggableErrorAnnotation.MouseUp += ErrorAnnotationOnMouseUp;
    _errorSeries.MouseDown += ErrorSeriesOnMouseDown;
    // The model-level handler acts only on clicks that no bar or line marked handled, which turns
    // a click on empty plot space into a deselection.
    PlotModel.MouseDown += PlotModelOnMouseDown;

    // Add series to PlotModel
    PlotModel.Series.Add(_errorSeries);

    PlotModel.SetDefaultColors();
  }

  /// <summary>
  /// One flag per bar, in bar order: true when the value is at or below the threshold line. Before
  /// DisplayErrors there are no bars, so the array is empty.
  /// </summary>
  public bool[] GetVisibilityFlags()
  {
    return _errorSeries.Items
      .Select(item => item.Value <= _draggableErrorAnnotation.Y)
      .ToArray();
  }

  /// <summary>
  /// meanErrorsPx must not be empty, because Max throws on an empty list. The threshold starts at
  /// the largest error, so every bar begins at or below it and every flag is true.
  /// </summary>
  public void DisplayErrors(IReadOnlyList<double> meanErrorsPx, double overallMeanErrorPx)
  {
    Clear();

    // Update X-Axis Labels
    for (int i = 0; i < meanErrorsPx.Count; i++)
    {
      // Labels are zero-based image indices, so label "3" matches the index later sent with
      // GridErrorBarSelected.
      _xAxis.ActualLabels.Add(i.ToString());

      // Add Bar Item with Value
      var barItem = new BarItem(meanErrorsPx[i], -1);
      // Category index -1 lets the bar take its place from its position in Items.
      _errorSeries.Items.Add(barItem);
    }

    _overallErrorAnnotation.Y = overallMeanErrorPx;
    _overallErrorAnnotation.Text = $"{Strings.ReprojectionErrorPx} {overallMeanErrorPx:F2}";

    var maxError = meanErrorsPx.Max();
    _draggableErrorAnnotation.Y = maxError;
    _draggableErrorAnnotation.Text = $"{maxError:F2}px";
    // Restores the default width in case the line was still widened from a press.
    _draggableErrorAnnotation.StrokeThickness = DefaultStrokeThickness;

    // Clear removed every annotation, so both lines are added back on each display.
    PlotModel.Annotations.Add(_overallErrorAnnotation);
    PlotModel.Annotations.Add(_draggableErrorAnnotation);

    PlotModel.InvalidatePlot(true);
  }

  /// <summary>
  /// meanErrorsPx holds values only for bars whose flag is true, in order. Example: flags [true,
  /// false, true] with errors [0.4, 0.7] set bar 0 to 0.4 and bar 2 to 0.7, and leave bar 1 as it
  /// was.
  /// </summary>
  public void UpdateErrors(IReadOnlyList<double> meanErrorsPx, double overallMeanErrorPx, bool[] updateFlags)
  {
    if (_overallErrorAnnotation is null || _draggableErrorAnnotation is null)
    {
      throw new InvalidOperationException("DisplayErrors must be called before UpdateErrors.");
    }

    if (updateFlags.Length != _errorSeries.Items.Count)
    {
      throw new ArgumentException("Flag count does not match error series count.");
    }

    if (meanErrorsPx.Count != updateFlags.Count(flag => flag))
    {
      throw new ArgumentException("Mean error count does not match flag count.");
    }

    _overallErrorAnnotation.Y = overallMeanErrorPx;
    _overallErrorAnnotation.Text = $"{Strings.ReprojectionErrorPx} {overallMeanErrorPx:F2}";

    int errorIdx = 0;
    for (int i = 0; i < updateFlags.Length; i++)
    {
      if (updateFlags[i])
      {
        var barItem = _errorSeries.Items[i];
        barItem.Value = meanErrorsPx[errorIdx];
        // The threshold stays where it is, so an updated bar that now exceeds it turns to the
        // excluded colour.
        UpdateBarItemColor(barItem, _draggableErrorAnnotation.Y);
        errorIdx++;
      }
    }

    PlotModel.InvalidatePlot(true);
  }

  public void ClearErrors()
  {
    Clear();
    PlotModel.InvalidatePlot(true);
  }

  public event EventHandler<int>? GridErrorBarSelected;

  public event PropertyChangedEventHandler? PropertyChanged;

  private void Clear()
  {
    _xAxis.ActualLabels.Clear();
    _errorSeries.Items.Clear();
    PlotModel.Annotations.Clear();
  }

  private void ErrorAnnotationOnMouseDown(object? sender, OxyMouseDownEventArgs e)
  {
    if (e.ChangedButton != OxyMouseButton.Left)
    {
      return;
    }

    var annotation = (LineAnnotation)sender!;
    // Doubling the width shows that the line is grabbed; MouseUp halves it back to the same width.
    annotation.StrokeThickness = annotation.StrokeThickness * 2;

    PlotModel.InvalidatePlot(false);
    // Marking the press handled makes OxyPlot send the following moves and the release to this
    // line.
    e.Handled = true;
  }

  private void ErrorAnnotationOnMouseUp(object? sender, OxyMouseEventArgs e)
  {
    var annotation = (LineAnnotation)sender!;
    annotation.StrokeThickness = annotation.StrokeThickness / 2;

    PlotModel.InvalidatePlot(false);
    e.Handled = true;
  }

  private void ErrorAnnotationOnMouseMove(object? sender, OxyMouseEventArgs e)
  {
    var annotation = (LineAnnotation)sender!;
    var currentPoint = annotation.InverseTransform(e.Position);
    var updatedValue = currentPoint.Y;
    // Keeps the threshold between 0 and the tallest bar. Example: with a tallest bar of 1.8 px,
    // dragging to 2.5 gives 1.8, and dragging below the axis gives 0.
    updatedValue = Math.Min(Math.Max(updatedValue, 0), _errorSeries.Items.Max(item => item.Value));
    annotation.Y = updatedValue;
    annotation.Text = $"{updatedValue:F2}px";

    // Every bar is recoloured, since moving the line can cross any of them.
    foreach (var barItem in _errorSeries.Items)
    {
      UpdateBarItemColor(barItem, updatedValue);
    }

    // false redraws without re-reading series data, because only the colours and the line have
    // changed.
    PlotModel.InvalidatePlot(false);
    e.Handled = true;
  }

  private void ErrorSeriesOnMouseDown(object? sender, OxyMouseDownEventArgs e)
  {
    var hitBar = e.HitTestResult?.Item as BarItem;
    if (hitBar is null)
    {
      return;
    }

    // A bar's position in Items equals the image index shown on the axis.
    var index = _errorSeries.Items.IndexOf(hitBar);
    var handler = GridErrorBarSelected;
    if (handler != null)
    {
      handler(this, index);
      // The click counts as handled only when a listener received the index.
      e.Handled = true;
    }
  }

  private void PlotModelOnMouseDown(object? sender, OxyMouseDownEventArgs e)
  {
    var handler = GridErrorBarSelected;
    if (!e.Handled && handler != null)
    {
      // -1 tells listeners that the click hit no bar.
      handler(this, -1);
      e.Handled = true;
    }
  }

  private static void UpdateBarItemColor(BarItem barItem, double errorThreshold)
  {
    // OxyColors.Automatic falls back to the series FillColor, so bars at or below the threshold
    // show the included colour.
    barItem.Color = barItem.Value > errorThreshold
      ? Colors.ExcludedCalibrationImagesColor.ToOxyColor()
      : OxyColors.Automatic;
  }
}
