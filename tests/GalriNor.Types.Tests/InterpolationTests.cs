/*
 * Checks linear interpolation and extrapolation with its weight helpers, Lagrange polynomial
 * interpolation, and two lookup tables sampled on a fixed grid.
 */
using System;
using GalriNor.Types.Utilities;
using Xunit;

namespace GalriNor.Types.Tests;

public class InterpolationTests
{
    [Fact]
    public void Linear_InterpolatesExtrapolatesAndWeighs()
    {
        // Passes through (0, 10) and (2, 20). x = 1 interpolates to 15, and x = 3 extrapolates to
        // 25.
        var lin = new LinearInterpolation1D(0, 2, 10, 20);
        Assert.Equal(15, lin.GetY(1));
        Assert.Equal(25, lin.GetY(3));
        // For arguments (a, b, c) the expected values match (c − b) / (a − b): here (3 − 2) / (4 −
        // 2) = 0.5, and next (2 − 1) / (0 − 1) = −1.
        Assert.Equal(0.5, LinearInterpolation1D.GetWeight(4, 2, 3));
        Assert.Equal(-1, LinearInterpolation1D.GetWeightUnconstrained(0, 1, 2));
        // −1 lies outside 0..1, so the constrained version throws. The next case divides 0 by 0.
        Assert.Throws<ArgumentOutOfRangeException>(() => LinearInterpolation1D.GetWeight(0, 1, 2));
        Assert.Throws<ArgumentOutOfRangeException>(() => LinearInterpolation1D.GetWeight(1, 1, 1));
    }

    [Fact]
    public void Lagrange_PassesThroughPolynomial()
    {
        // y = x² - 2x + 3 sampled at three points is reproduced exactly anywhere.
        var xs = new double[] { -1, 0, 2 };
        var ys = new double[] { 6, 3, 3 };
        IInterpolationProvider provider = new LagrangePolynomialInterpolationProvider();
        // 25 − 10 + 3 = 18.
        Assert.Equal(18, provider.InterpolateValue(xs, ys, 5), 9);
        // Two equal x values make the polynomial undefined.
        Assert.Throws<ArgumentOutOfRangeException>(() => provider.InterpolateValue(new double[] { 1, 1 }, ys[..2], 0));
    }

    [Fact]
    public void LookupTables_ApproximateTheirFunction()
    {
        // Four samples per unit over 0..2.5 give 10 steps of 0.25, so 11 entries.
        var table = new FloatLinearLookupTable(0, 2.5f, x => x * x, 4);
        Assert.Equal(11, table.Count);
        // 1.3 is nearest to 1.25, and 1.25² = 1.5625.
        Assert.Equal(1.5625f, table.GetValueNearest(1.3f), 5);
        // 1.375 lies halfway between the samples at 1.25 and 1.5.
        Assert.Equal((1.25f * 1.25f + 1.5f * 1.5f) / 2, table.GetValueLinear(1.375f), 5);
        Assert.Equal(6.25f, table.GetValueLinear(2.5f), 5);
        Assert.Throws<ArgumentOutOfRangeException>(() => new FloatLinearLookupTable(1, 1, x => x, 1));

        var lut = new LookupTable01<int>(3, h => (int)(h * 80));
        Assert.Equal(new[] { 0, 10, 20, 30, 40, 50, 60, 70, 70 }, lut.Values);
        // 0.5 of the 8 steps is index 4.
        Assert.Equal(4, lut.ToIntIndex(0.5f));
    }
}
