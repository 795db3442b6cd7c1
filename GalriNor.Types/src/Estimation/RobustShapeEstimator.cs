using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Utilities;

namespace GalriNor.Types.Estimation;

/// <summary>
/// Provides a robust estimation of a shape defined by a points using RANSAC algorithm.
/// </summary>
[ImmutableObject(true)]
internal class RobustShapeEstimator<TModel, TPoint> : IRansacEstimator<TModel>
  where TModel: class, IRansacShapeModel<TPoint> where TPoint:struct
{
  private readonly double _maxPointDistance;
  private readonly TPoint[] _points;
  private readonly Func<TPoint[], TModel?> _fitModelFunc;

  /// <summary>
  /// The number of points necessary to define the shape (2 for a line).
  /// </summary>
  public int MinSamples { get; }

  /// <summary>
  /// The total count of points fed to this estimator.
  /// </summary>
  public int PopulationSize => _points.Length;

  /// <summary>
  /// Initializes a new instance of the <see cref="RobustShapeEstimator{TModel,TPoint}"/> class.
  /// </summary>
  /// <param name="minPoints">The number of points necessary to define the shape.</param>
  /// <param name="points">The points to compute the shape from.</param>
  /// <param name="maxPointDistance">
  /// The maximum distance between point and the line that we consider the point to be part of a line.
  /// If the value is zero or negative, then the maximum distance will be the multiplication
  /// of this value and the robust standard deviation computed from the set of all points [-3.5..-0.5].
  /// A negative or zero value is recommended. If the value is zero or negative then the MAD method is used to determine the size of the distance.
  /// If the value is greater than zero, then that value is used for the size of the distance.</param>
  /// <param name="fitModelFunc">A function to test the desired model. If a model cannot be computed, it can return null.</param>
  public RobustShapeEstimator(int minPoints, IEnumerable<TPoint> points, double maxPointDistance,
    Func<TPoint[], TModel?> fitModelFunc)
  {
    _fitModelFunc = fitModelFunc;
    MinSamples = minPoints;
    _points = points as TPoint[] ?? points.ToArray();

    if (maxPointDistance <= 0)
    {
      // The scale is the absolute value of the factor times the MAD-based sigma, where 1.4826 ×
      // median matches the standard deviation for Gaussian noise. A value of 0 gives a zero
      // threshold, so only points lying exactly on the line count as inliers.
      _maxPointDistance = Math.Abs(maxPointDistance) * EstimateRobustStandardDeviationOfError();
    }
    else
    {
      _maxPointDistance = maxPointDistance;
    }
  }

  /// <summary>
  /// Returns true the count of indexes in <paramref name="sampleIndexes"/> is bigger then
  /// the minimal number of points required to define the shape.
  /// </summary>
  public bool AllSamplesValid(IReadOnlyList<int> sampleIndexes)
  {
    // This only checks the count, because the sampler never produces duplicate indexes.
    return sampleIndexes.Count >= MinSamples;
  }

  /// <summary>
  /// Computes the model for the given point indexes.
  /// </summary>
  public TModel? FitModel(IReadOnlyList<int> sampleIndexes)
  {
    var selectedPoints = sampleIndexes.ConvertAllToArray(idx => _points[idx]);
    return _fitModelFunc(selectedPoints);
  }
  
  /// <summary>
  /// Computes the points that are considered as inliers for the given model.
  /// </summary>
  public bool ComputeInliers(TModel model, List<int> inliers, out double residual)
  {
    double squaredSum = 0.0;

    for (int ptIndex = 0; ptIndex < _points.Length; ptIndex++)
    {
      double dist = model.GetAbsDistanceToPoint(_points[ptIndex]);
      if (dist <= _maxPointDistance)
      {
        inliers.Add(ptIndex);
        // Only inlier distances contribute, so outliers do not inflate the residual.
        squaredSum += dist * dist;
      }
    }

    // With zero inliers this is 0/0, giving NaN, but the method then returns false and the caller
    // ignores the residual.
    residual = Math.Sqrt(squaredSum / inliers.Count);
    return inliers.Count >= MinSamples;
  }

  private double EstimateRobustStandardDeviationOfError()
  {
    TModel? generalModel = _fitModelFunc(_points);
    if (generalModel == null)
      throw new InvalidOperationException("Model could not be fitted to all points.");

    var absDistances = new double[_points.Length];

    for (int ptIndex = 0; ptIndex < absDistances.Length; ptIndex++)
    {
      absDistances[ptIndex] = generalModel.GetAbsDistanceToPoint(_points[ptIndex]);
    }

    // The median is taken in place, so the order of absDistances is not kept, which is fine
    // because the array is local.
    return 1.4826 * Quantiles.MedianInPlace(absDistances);
  }
}
