/*
 * Supplies the RANSAC loop with line-fitting steps over a fixed list of points. Samples of two or
 * more points are fitted geometrically. A point is an inlier when its distance to the line is at
 * most MaxPointDistance, and the residual is the mean inlier distance. A non-positive threshold is
 * derived from a fit to all points instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalriNor.Types.ApproximateEquality;

namespace GalriNor.Types.Utilities;

/// <summary>
/// Robust line estimator.
/// </summary>
[ImmutableObject(true)]
internal class RobustLineEstimator : IRansacEstimator<HesseLine2D>
{
    /// <inheritdoc />
    public int MinSamples { get; } = 2;

    public double MaxPointDistance { get; }

    public IReadOnlyList<Point2D> Pts { get; }

    /// <inheritdoc />
    public int PopulationSize => Pts.Count;

    public RobustLineEstimator(IEnumerable<Point2D> pts, double maxPointDistance)
    {
        // Reuses the input when it is already a read-only list; otherwise the sequence is
        // enumerated once into a list.
        Pts = (pts as IReadOnlyList<Point2D>) ?? pts.ToList();
        // A threshold of -2 becomes 2 times the robust error estimate; zero still runs the
        // estimate but yields 0.
        if (maxPointDistance <= 0)
            MaxPointDistance = Math.Abs(maxPointDistance) * EstimateRobustStandardDeviationOfError();
        else
            MaxPointDistance = maxPointDistance;
    }

    /// <inheritdoc />
    public bool AllSamplesValid(IReadOnlyList<int> sampleIndexes)
    {
        return sampleIndexes.Count >= 2;
    }

    /// <inheritdoc />
    public HesseLine2D? FitModel(IReadOnlyList<int> sampleIndexes)
    {
        var pts = sampleIndexes.ConvertAllToArray(idx => Pts[idx]);
        return FitModel(pts);
    }

    private static HesseLine2D? FitModel(IReadOnlyCollection<Point2D> pts)
    {
        return LinearRegression.FitGeometric(pts);
    }

    /// <inheritdoc />
    public bool ComputeInliers(HesseLine2D model, List<int> inliers, out double residual)
    {
        double res = 0;

        for (int i = 0; i < Pts.Count; i++)
        {
            var distance = model.GetDistanceToPoint(Pts[i]);
            if (distance <= MaxPointDistance)
            {
                inliers.Add(i);
                res += distance;
            }
        }

        // Mean distance of the inliers; with no inliers this is 0/0, and the method then returns
        // false.
        residual = res / inliers.Count;
        return inliers.Count >= MinSamples;
    }

    private double EstimateRobustStandardDeviationOfError()
    {
        // Throws when no line fits the full set, so construction fails as well.
        var line = FitModel(Pts) ?? throw new InvalidOperationException(
            "Model could not be fitted to all points.");

        var dists = new double[Pts.Count];
        for (int i = 0; i < dists.Length; i++)
            dists[i] = line.GetDistanceToPoint(Pts[i]);

        // Dividing the median distance by 0.6745 turns it into a standard-deviation estimate for
        // normally distributed errors.
        return Quantiles.MedianInPlace(dists) / 0.6745;
    }
}
