using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace GalriNor.Types.Utilities;

/// <summary>
/// Robust line estimator utilities.
/// </summary>
[SuppressMessage("ReSharper", "CommentTypo")]
public static class RobustFitter
{
    /// <summary>
    /// Perform robust line-fitting by means of RANSAC using <see cref="LinearRegression"/> for the model fitting.
    /// </summary>
    /// <param name="pts">Input points.</param>
    /// <param name="maxPointDistance">Maximum distance of a point to the model to qualify as an inlier. If negative,
    /// the estimation process will be performed to estimate the robust standard deviation of error.</param>
    /// <param name="computeFinalResidual">Compute the final residual, i.e. add one more model-fitting operation.</param>
    /// <param name="probability">Probability of finding all inlier samples.</param>
    /// <returns>Results of the computation as an <see cref="RansacComputationInfo{TModel}"/> instance.</returns>
    public static RansacComputationInfo<HesseLine2D> FitLineGeometric(
        IEnumerable<Point2D> pts,
        double maxPointDistance,
        bool computeFinalResidual = false,
        double probability = 0.99)
    {
        // MaxEvaluations and MaxSamplings keep their defaults, since only the probability is
        // exposed here.
        var ransac = new Ransac<HesseLine2D> { ProbabilityForAllInliers = probability };
        var info = ransac.CreateEmptyInfo();
        // A non-positive maxPointDistance makes this constructor fit all points once to estimate
        // the threshold, and that can throw if the fit fails.
        var estimator = new RobustLineEstimator(pts, maxPointDistance);
        ransac.Compute(estimator, info);

        if (info.BestModel != null)
        {
            // The refit runs whenever a model was found; computeFinalResidual only decides whether
            // the inliers and residual are refreshed.
            info.TryToReevaluateBestModel(estimator, computeFinalResidual);
        }

        return info;
    }

    /// <summary>
    /// Performs geometric line-fitting by means of classical geometric fitting and an additional outlier removal
    /// mechanism. Points are repeatedly removed, i.e the one that is farthest to the fitted model, until
    /// the error starts worsening, i.e. the improvement factor is smaller than a given threshold.
    /// </summary>
    /// <param name="inputPoints">Input points.</param>
    /// <param name="removalImprovementFactor">How much does the fitting error
    /// has to improve after the point removal in order to accept this point removal.</param>
    /// <returns>Final line.</returns>
    [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
    public static HesseLine2D? FitLineGeometricTrimmed(IEnumerable<Point2D> inputPoints, double removalImprovementFactor = 0.05)
    {
        // The input is copied because points are removed from the list below.
        var points = new List<Point2D>(inputPoints);
        while (true)
        {
            var line = LinearRegression.FitGeometric(points);
            if (line == null) // too few points
                return null;
            // Two points fit exactly, so the loop stops here and never removes down to a single
            // point.
            if (points.Count == 2) // geometric fitting can fit perfect line here
                return line;

            int indexMostFarPoint = -1;
            // Distances are never negative, so the first point always sets indexMostFarPoint.
            double maxDist = double.MinValue;
            double residual = 0;
            for (int i = 0; i < points.Count; i++)
            {
                var pt = points[i];
                var dist = line.GetDistanceToPoint(pt);
                if (dist > maxDist)
                {
                    maxDist = dist;
                    indexMostFarPoint = i;
                }

                residual += dist;
            }

            var origResidual = residual / points.Count;
            // This is the mean without the farthest point, taken from the same pass; with
            // residuals 1, 1, 1, 5 the mean goes from 2 to 1, a ratio of 0.5.
            var resudialWithoutMostFarPoint = (residual - maxDist) / (points.Count - 1);
            // When every point lies on the line, origResidual is 0 and this is NaN; the comparison
            // below is then false, so points keep being removed until two remain.
            var residualDiffRatio = (origResidual - resudialWithoutMostFarPoint) / origResidual;
            // Stops once dropping the worst point would improve the mean distance by no more than
            // the factor, 5% by default.
            if (residualDiffRatio <= removalImprovementFactor)
                return line;

            points.RemoveAt(indexMostFarPoint);
        }
    }
}
