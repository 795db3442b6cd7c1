/*
 * Checks that the DetectMarkers command moves a line probe's reference line onto two circle
 * markers found in a recorded reference image. A saved 2D method gets its probe replaced by a line
 * probe set 2 px off the markers, and one synthetic frame is recorded into a new record folder.
 * The shallow offline method built on that folder is saved, loaded and opened on the domain app
 * before the command runs.
 */
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Repositories;
using Xunit;

namespace Privenex.Application.Tests
{
    public class DetectMarkersTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public DetectMarkersTests(AppFixture fixture) => _f = fixture;

        [Fact]
        public async Task DetectMarkersMovesALineProbeOntoTheTwoMarkersOfTheReferenceImage()
        {
            var method = MeasurementTests.SaveMethod(_f, "dm", "cam0");
            method.DeleteProbe("P1");
            var options = CirclePairDetectionOptions.CreateWithDefaults();
            // A diameter of 8 matches the radius-4 discs drawn below.
            options.CircleDetectionOptions.CircleDiameter = 8;
            // The reference line (14,22)-(46,22) sits 2 px left of and above each disc centre, so
            // the test passes only if detection moves it.
            method.AddProbe(new LineProbe("L1", false, "mm", 32, new Line3D(new Point3D(14, 22, 0), new Point3D(46, 22, 0))) { ProbeDetectionOptions = options });
            var records = _f.Container.GetInstance<IOfflineMethod2dRepository>().CreateRecordRepository("dm");
            var folder = records.GetNewRecordFolder();
            var recorder = new ImagePlayerRecorder(new ImagePlayerRecorderSettings(folder, 10, 0, 0, "*.pgm"), 1);
            // A pixel is white when it lies within radius 4 of either centre. Both centres share y
            // = 24, so the smaller squared x distance picks the nearer disc.
            using (var image = new ImageB(64, 48, true))
            {
                // Two white discs of radius 4 at (16, 24) and (48, 24) on black.
                for (int y = 0; y < 48; y++)
                    for (int x = 0; x < 64; x++)
                        if (Math.Min(Math.Pow(x - 16, 2), Math.Pow(x - 48, 2)) + Math.Pow(y - 24, 2) <= 16)
                            image[x, y] = 255;
                recorder.Save(new[] { new CameraImageB(0, 0, image) }, 0);
            }
            var offline = method.ToShallowOfflineMethod(folder);
            records.Save(offline);

            // The record is opened as OpenMethodForPostProcess does behind its licence check.
            var app = _f.Container.GetInstance<IDomainApp>();
            // Opens the loaded record rather than the method, so the command runs on the recorded
            // frame.
            app.OpenMethod(records.Load(offline.RecordName));
            try
            {
                await _f.Mediator.Send(new DetectMarkers());
                var line = ((LineProbe)app.Method.Probes.Single()).ReferenceLine;
                // Each end must land within 0.5 px of its disc centre.
                Assert.Equal(16, line.Pt0.X, 0.5);
                Assert.Equal(24, line.Pt0.Y, 0.5);
                Assert.Equal(48, line.Pt1.X, 0.5);
                Assert.Equal(24, line.Pt1.Y, 0.5);
            }
            finally
            {
                app.CloseMethod();
            }
        }
    }
}
