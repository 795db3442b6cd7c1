using GalriNor.Types.Geometry;
using Privenex.Application.Requests.Calibration.Factories;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>Perspective coordinate systems, through the factory the container hands out.</summary>
    public class PoseAndJoinerTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public PoseAndJoinerTests(AppFixture fixture) => _f = fixture;

        [Fact]
        public void PerspectiveHelperMapsTheFourImagePointsOntoTheWorldRectangle()
        {
            var service = _f.Container.GetInstance<IPerspectiveHelperServiceFactory>()
                .Create(null, new Point2D(10, 10), new Point2D(110, 20), new Point2D(0, 90), new Point2D(105, 100), 50, 40);

            var xy = service.Transform(new Point2D(105, 100));
            var origin = service.Transform(new Point2D(10, 10));
            Assert.Equal(50, xy.X, 3);
            Assert.Equal(40, xy.Y, 3);
            Assert.Equal(0, origin.X, 3);
            Assert.Equal(0, origin.Y, 3);
        }
    }
}
