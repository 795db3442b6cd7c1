using System.Collections.Generic;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Utilities;

namespace GalriNor.Types.Estimation;

/// <summary>
/// Provides methods for robust computation of a line, plane or other shape.
/// </summary>
public static class RobustFitter
{
  /// <summary>
  /// Computes the robust line fit.
  /// </summary>
  /// <param name="points">Input 2D points.</param>
  /// <param name="maxPointDistance">
  /// The maximum distance between point and the line that we consider the point to be part of a line.
  /// If the value is zero or negative, then the maximum distance will be the multiplication
  /// of this value and the robust standard deviation computed from the set of all points [-3.5..-0.5].
  /// A negative or zero value is recommended. If the value is zero or negative then the MAD method is used to determine the size of the distance.
  /// If the value is greater than zero, then that value is used for the size of the distance.</param>
  /// <param name="probability">The probability that we fit the best model.
  /// For example, the probability that we find the best line fit so that all the points are fitted as inliers.</param>
  /// <returns>The resulting RANSAC results. Null if the fit cannot be computed.</returns>
  public static RansacComputationInfo<HesseLine2D>? FitLineGeometric(IEnumerable<Point2D> points,
    double maxPointDistance, double probability = 0.99)
  {
    var ransac = new Ransac<HesseLine2D>();
    ransac.ProbabilityForAllInliers = probability;
    var estimator
      = new RobustShapeEstimator<HesseLine2D, Point2D>(2, points, maxPointDistance,
        LinearRegression.FitGeometric);
    return ransac.Compute(estimator);
  }

  /// <summary>
  /// Computes the robust line fit using a greedy outlier trimming heuristic. This is far faster than the more traditional algorithmic approach,
  /// but will be more susceptible in selecting wrong lines, when many outliers are present.
  /// </summary>
  /// <param name="points">Input 2D points.</param>
  /// <param name="removalImprovementFactor">The point removal improvement factor which includes point removal.</param>
  /// <returns>The resulting fit. If the fit cannot be computed because there are less than 2 valid points, then null is returned. </returns>
  public static HesseLine2D? FitLineGeometricTrimmed(IEnumerable<Point2D> points, double removalImprovementFactor = 0.05)
  {
    var workingPoints = new List<Point2D>(points);

    // greedily removes outliers until we
    // improve the fitness metric by less than the removal improvement factor
    while (true)
    {
      // Every round refits to all remaining points, so the cost is roughly quadratic in the number
      // of points removed.
      HesseLine2D? best = LinearRegression.FitGeometric(workingPoints);
      if (best == null)
        return null;

      // Two points always fit exactly, so nothing more can be trimmed.
      if (workingPoints.Count == 2)
        return best;

      // compute the residual contributions of each point
      int worst = -1;
      double maxDist = double.MinValue;
      double sum = 0;
      for (int i = 0; i < workingPoints.Count; i++)
      {
        double dist = best.GetAbsDistanceToPoint(workingPoints[i]);
        if (dist > maxDist)
        {
          maxDist = dist;
          worst = i;
        }

        sum += dist;
      }

      var avgResidual = sum / workingPoints.Count;

      // compute the fit with the worst point omitted
      var newAvgResidual = (sum - maxDist) / (workingPoints.Count - 1);
      // This is the relative drop in mean distance from removing the worst point. For example,
      // distances of 1, 1, 1 and 5 give a mean of 2 before and 1 after, so the drop is 0.5. If
      // every distance is 0, this becomes 0/0 = NaN, the comparison fails and points keep being
      // removed down to two.
      var penalty = (avgResidual - newAvgResidual) / avgResidual;

      if (penalty <= removalImprovementFactor)
        return best;

      workingPoints.RemoveAt(worst);
    }
  }
}
