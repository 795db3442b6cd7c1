/*
 * Tests mesh detection on a recorded reference image, and clustered triangulation. The first test
 * writes a one-frame record with two speckled patches, opens it on the shared domain app, and runs
 * DetectPoints in three modes; the service can only be created while a method is open, and it
 * throws once the method is closed. The second test triangulates a regular grid together with a
 * distant triangle, first over all points and then over the largest cluster only.
 */
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Xunit;

namespace Privenex.Application.Tests
{
    public class MeshTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public MeshTests(AppFixture fixture) => _f = fixture;

        [Fact]
        public async Task MeshDetectionOutlinesTheSpeckledAreasOfTheReferenceImage()
        {
            // With no method open, the detection service cannot be created.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _f.Mediator.Send(new CreateMeshDetectionService()));
            var method = MeasurementTests.SaveMethod(_f, "mesh", "cam0");
            var records = _f.Container.GetInstance<IOfflineMethod2dRepository>().CreateRecordRepository("mesh");
            var folder = records.GetNewRecordFolder();
            var recorder = new ImagePlayerRecorder(new ImagePlayerRecorderSettings(folder, 10, 0, 0, "*.pgm"), 1);
            using (var image = new ImageB(64, 48, true))
            {
                // Speckle on x 0..39 (all rows) and on x 48..63, y 0..23; black elsewhere.
                var random = new Random(1);
                for (int y = 0; y < 48; y++)
                    for (int x = 0; x < 64; x++)
                        if (x < 40 || (x >= 48 && y < 24))
                            image[x, y] = (byte)random.Next(256);
                recorder.Save(new[] { new CameraImageB(0, 0, image) }, 0);
            }
            var offline = method.ToShallowOfflineMethod(folder);
            records.Save(offline);

            // The record is opened as OpenMethodForPostProcess does behind its licence check.
            var app = _f.Container.GetInstance<IDomainApp>();
            app.OpenMethod(records.Load(offline.RecordName));
            // The service is created after the record is open; this same instance is reused after
            // closing at the end of the test.
            var service = await _f.Mediator.Send(new CreateMeshDetectionService());
            try
            {
                // The mapper is built from the open method, which supplies the world coordinates
                // compared below.
                var mapper = _f.Container.GetInstance<IDisplayCoordinatesMapperFactory>().Create(app.Method);
                // One polygon: the corners of the larger patch's 8 px windows, with the points inside it.
                var single = service.DetectPoints(mapper, 8, 2.0, 1.0, 1, DicAreaMeshDetectionModeDto.SinglePolygonWithInnerPoints);
                Assert.Equal(MeshDetectionValidity.Valid, single.Validity);
                // The values fit the centres of 8 px windows: a window over pixels 0 to 7 has its
                // centre at 3.5, and one over 32 to 39 at 35.5, the last window wholly inside the
                // larger patch.
                Assert.Equal(new[] { 3.5, 35.5 }, single.PolygonPointsPx.Select(p => p.PointPx.X).Distinct().OrderBy(x => x));
                // In the same way, the window over rows 40 to 47 has its centre at 43.5.
                Assert.Equal(new[] { 3.5, 43.5 }, single.PolygonPointsPx.Select(p => p.PointPx.Y).Distinct().OrderBy(y => y));
                // Each outline point in pixels has a matching point in world units.
                Assert.Equal(single.PolygonPointsPx.Count, single.PolygonPointsWorld.Count);
                Assert.NotEmpty(single.InnerPointsPx);
                Assert.All(single.InnerPointsPx, p => Assert.InRange(p.PointPx.X, 3.5, 35.5));

                // Joined, the outline takes in the smaller patch too.
                var joined = service.DetectPoints(mapper, 8, 2.0, 1.0, 1, DicAreaMeshDetectionModeDto.JoinedPolygonsWithInnerPoints);
                // Joining extends the outline past x = 48, into the smaller patch.
                Assert.Contains(joined.PolygonPointsPx, p => p.PointPx.X > 48);

                // A quality no 8 px window reaches leaves too few points.
                Assert.Equal(MeshDetectionValidity.InvalidNoPoints,
                    service.DetectPoints(mapper, 8, 7.0, 1.0, 1, DicAreaMeshDetectionModeDto.SinglePolygonBoundaryOnly).Validity);
            }
            finally
            {
                app.CloseMethod();
            }
            // After the method is closed, the service that was created earlier refuses to detect.
            Assert.Throws<NotSupportedException>(() => service.DetectPoints(null, 8, 2.0, 1.0, 1, DicAreaMeshDetectionModeDto.SinglePolygonBoundaryOnly));
        }

        [Fact]
        public async Task TriangulationJoinsOnlyPointsOfOneCluster()
        {
            // A 3 x 3 grid of spacing 10 and, far off, one small triangle.
            var points = (from y in new[] { 0, 10, 20 } from x in new[] { 0, 10, 20 } select new Point2D(x, y))
                .Concat(new[] { new Point2D(100, 0), new Point2D(110, 0), new Point2D(100, 10) }).ToList();
            var all = await _f.Mediator.Send(new TriangulatePointsWithClustering(points, 1.0, 10));
            // The 3x3 grid of spacing 10 has four square cells of two triangles each, 8 in all;
            // the far triangle adds one, for 9.
            Assert.Equal(9, all.Count);
            var largest = await _f.Mediator.Send(new TriangulatePointsWithClustering(points, 1.0, 10, true));
            Assert.Equal(8, largest.Count);
            // The grid points come first in the list, at indices 0 to 8, so every index below 9
            // shows only the grid cluster was kept.
            Assert.All(largest, t => Assert.True(Math.Max(t.IdxA, Math.Max(t.IdxB, t.IdxC)) < 9));
        }
    }
}
