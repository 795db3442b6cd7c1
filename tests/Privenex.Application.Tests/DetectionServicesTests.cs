/*
 * Checks the trans-line detection service on a recorded frame: a width line drawn inside a white
 * band is snapped outward onto the band's two edges. The method and one synthetic frame are stored
 * as an offline record and opened on the domain app. The service comes from the
 * CreateTransLineDetectionService command, and DetectClosestEdgesPx rewrites the line list it is
 * given.
 */
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Xunit;

namespace Privenex.Application.Tests
{
    public class DetectionServicesTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public DetectionServicesTests(AppFixture fixture) => _f = fixture;

        [Fact]
        public async Task TransLineDetectionSnapsAWidthLineOntoTheBandEdgesOfTheReferenceImage()
        {
            var method = MeasurementTests.SaveMethod(_f, "tl", "cam0");
            var records = _f.Container.GetInstance<IOfflineMethod2dRepository>().CreateRecordRepository("tl");
            var folder = records.GetNewRecordFolder();
            var recorder = new ImagePlayerRecorder(new ImagePlayerRecorderSettings(folder, 10, 0, 0, "*.pgm"), 1);
            // The band covers columns 20 to 44 inclusive, 25 px wide.
            using (var image = new ImageB(64, 48, true))
            {
                // A white band from x = 20 to x = 44 on black.
                for (int y = 0; y < 48; y++)
                    for (int x = 20; x <= 44; x++)
                        image[x, y] = 255;
                recorder.Save(new[] { new CameraImageB(0, 0, image) }, 0);
            }
            var offline = method.ToShallowOfflineMethod(folder);
            records.Save(offline);

            // The record is opened as OpenMethodForPostProcess does behind its licence check.
            var app = _f.Container.GetInstance<IDomainApp>();
            app.OpenMethod(records.Load(offline.RecordName));
            try
            {
                var service = await _f.Mediator.Send(new CreateTransLineDetectionService());
                // Start and end lie inside the band, 2 px from each edge.
                var lines = new List<(CameraPointPx? start, CameraPointPx? end)>
                {
                    (new CameraPointPx(0, new Point2D(22, 24)), new CameraPointPx(0, new Point2D(42, 24)))
                };
                // A minimum gradient of 50 lies well below the 0-to-255 step at each band edge.
                service.DetectClosestEdgesPx(new EdgeDetectionOptionsDto { MinGradientForEdge = 50, WidthCorrectionFactor = 1 }, lines, false);
                // Each edge falls between the last black and the first white pixel: 19.5 between
                // columns 19 and 20, and 44.5 between columns 44 and 45, within 0.6 px.
                Assert.Equal(19.5, lines[0].start!.Value.PointPx.X, 0.6);
                Assert.Equal(44.5, lines[0].end!.Value.PointPx.X, 0.6);
            }
            finally
            {
                app.CloseMethod();
            }
        }
    }
}
