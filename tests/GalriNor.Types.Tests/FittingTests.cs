/*
 * Checks line fitting. A robust fit must pick out the 20 noisy points on y = 2x + 1 and skip three
 * outliers. A trimmed fit must drop one stray point from a horizontal row. Plain and geometric
 * least-squares regression must handle nulls, a vertical point set and inputs of different
 * lengths.
 */
using System;
using System.Linq;
using GalriNor.Types.Estimation;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using Xunit;

namespace GalriNor.Types.Tests;

public class FittingTests
{
    [Fact]
    public void RobustFitter_FitsLineThroughInliersIgnoringOutliers()
    {
        // y = 2x + 1 with small noise, plus three far outliers.
        var pts = Enumerable.Range(0, 20).Select(i => new Point2D(i, 2 * i + 1 + (i % 2 == 0 ? 0.01 : -0.01)))
            .Concat(new[] { new Point2D(3, 40), new Point2D(10, -30), new Point2D(15, 0) }).ToList();
        // Noise of ±0.01 keeps every line point well inside the 0.1 band. The three outliers lie
        // more than 13 units from the line, so the inliers must be exactly indices 0 to 19.
        var result = RobustFitter.FitLineGeometric(pts, maxPointDistance: 0.1);
        Assert.NotNull(result);
        Assert.Equal(20, result.BestInliers.Count);
        // Index 20 is the first outlier, (3, 40).
        Assert.DoesNotContain(20, result.BestInliers);
        // (100, 201) lies on y = 2x + 1 far beyond the data, so a small distance there checks the
        // slope, not only the fit near the points.
        Assert.True(result.BestModel.GetAbsDistanceToPoint(new Point2D(100, 201)) < 0.05);
        Assert.Throws<ArgumentException>(() => RobustFitter.FitLineGeometric(new[] { new Point2D(0, 0) }, 0.1));
    }

    [Fact]
    public void RobustFitter_TrimmedFitDropsTheWorstPoint()
    {
        // Ten points on y = 3 plus (5, 8), five units above them.
        var pts = Enumerable.Range(0, 10).Select(i => new Point2D(i, 3.0)).Append(new Point2D(5, 8));
        var line = RobustFitter.FitLineGeometricTrimmed(pts);
        // A distance under 1e-9 at x = 50 means the result is exactly y = 3, so the stray point
        // had no pull on it.
        Assert.True(line!.GetAbsDistanceToPoint(new Point2D(50, 3)) < 1e-9);
    }

    [Fact]
    public void LinearRegression_FitsSlopeAndIntercept()
    {
        var (c0, c1) = LinearRegression.Fit(new double[] { 0, 1, 2, 3 }, new double[] { 1, 3, 5, 7 });
        Assert.Equal(1, c0, 9);
        Assert.Equal(2, c1, 9);
        // The index serves as x. Nulls are skipped, so (0, 1) and (2, 5) give intercept 1 and
        // slope 2.
        var (d0, d1) = LinearRegression.Fit1(new double?[] { 1, null, 5 })!.Value;
        Assert.Equal((1.0, 2.0), (Math.Round(d0, 9), Math.Round(d1, 9)));
        // All x are 4. Only a fit of perpendicular distances can express this line, since a y-on-x
        // regression has no slope for it.
        var vertical = LinearRegression.FitGeometric(new[] { new Point2D(4, 0), new Point2D(4, 1), new Point2D(4, 5) });
        Assert.True(vertical.GetAbsDistanceToPoint(new Point2D(4, 100)) < 1e-9);
        Assert.Throws<ArgumentException>(() => LinearRegression.Fit(new double[] { 1 }, new double[] { 1, 2 }));
    }
}
