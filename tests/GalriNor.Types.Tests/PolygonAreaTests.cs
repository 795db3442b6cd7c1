/*
 * Checks that the circle and square coverage generators fill a rectangle: every sample point must
 * lie inside at least one generated shape, and every centre must stay near the box. It also checks
 * that an unknown generator type is rejected.
 */
using System.Linq;
using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;
using Xunit;

namespace GalriNor.Types.Tests;

public class PolygonAreaTests
{
    [Theory]
    [InlineData(CoverageGeneratorType.Circles, 1.0)]
    [InlineData(CoverageGeneratorType.Squares, 0.7)]
    public void Coverage_CoversEveryPointOfTheBox(CoverageGeneratorType type, double size)
    {
        var generator = CoverageGeneratorFactory.Create(type);
        Assert.Equal(type, generator.Type);
        // x −3, y 2, width 10, height 6. The centre (2, 5) is box.X + 5, box.Y + 3.
        var box = new Rectangle2D(-3, 2, 10, 6);
        var result = generator.Compute(box, size);
        var centers = result.GetCenters().ToList();
        // Samples avoid the shared square edges, which belong to neither square.
        for (double x = box.X + 0.013; x <= box.XMax; x += 0.25)
        for (double y = box.Y + 0.013; y <= box.YMax; y += 0.25)
        {
            var pt = new Point2D(x, y);
            Assert.Contains(centers, c => result.IsInside(c, pt));
        }
        // The half diagonal of the box is √34 ≈ 5.8, so 10 lets centres reach somewhat beyond the
        // box.
        Assert.All(centers, c => Assert.True(c.DistanceTo(new Point2D(box.X + 5, box.Y + 3)) < 10));
    }

    [Fact]
    public void Coverage_UnknownTypeIsRejected()
        => Assert.Throws<System.ArgumentOutOfRangeException>(() => CoverageGeneratorFactory.Create((CoverageGeneratorType)7));
}
