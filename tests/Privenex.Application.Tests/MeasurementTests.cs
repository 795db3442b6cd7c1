/*
 * Tests measurement status, reference-probe editing, saving flags and playback-to-video export on
 * a real-time method opened on the shared domain app. It also provides SaveMethod, which the other
 * test classes use to store a one-camera 2D method together with its calibration. Each test opens
 * the method on the app directly, sends requests naming it through the mediator, and closes it in
 * a finally block.
 */
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using MediatR;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Measurement;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Repositories;
using Xunit;

namespace Privenex.Application.Tests
{
    public class MeasurementTests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// The container and domain app come from the shared fixture, so anything a test leaves
        /// open is seen by the next test.
        /// </summary>
        private readonly AppFixture _f;

        public MeasurementTests(AppFixture fixture) => _f = fixture;

        private IMediator M => _f.Mediator;

        /// <summary>A stored 2D real-time method on one 64x48 camera, with its calibration; its point probe lies where its 37x37 template fits the image.</summary>
        internal static RealtimeMethod SaveMethod(AppFixture f, string name, string cameraId)
        {
            // The last two CameraMatrix arguments, 32 and 24, are half of the 64x48 image size.
            var camera = new SingleCameraModel(cameraId, new Size2I(64, 48), new CameraMatrix(100, 100, 32, 24));
            // The calibration is saved as name + "Cal", the same id the method's config refers to
            // just below, so method and calibration are found together.
            f.Container.GetInstance<IRepository<Calibration2D>>().Save(new Calibration2D(name + "Cal", new[] { new MonoCalibration(camera, new MonoCoordinates()) }, null));
            // The camera setup has one region covering the whole 64x48 image and a single point
            // probe, P1, at (20, 20).
            var method = new RealtimeMethod(new MethodConfig2D(name, name + "Cal", 0, PlaneOffsetType.FlatSpecimenThickness, ""),
                new CameraSetup(10, null, new[] { 1.0 }, false, false, false, false, null, new[] { new Rectangle2I(0, 0, 64, 48) }),
                new RealtimeMeasurementConfig(), new Probe[] { new PointProbe("P1", false, "mm", new Point3D(20, 20, 0)) });
            f.Container.GetInstance<IRealtimeMethod2dRepository>().Save(method);
            // The method is reloaded after saving, so callers receive the repository's copy rather
            // than the instance built above.
            return f.Container.GetInstance<IRealtimeMethod2dRepository>().Load(name);
        }

        [Fact]
        public async Task OpenMethodTakesOptionsButMeasuresNothingWithoutACameraGroup()
        {
            var app = _f.Container.GetInstance<IDomainApp>();
            // Before any method is open, a status request for "m1" is refused.
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new GetMeasurementStatus("m1")));
            // The method is opened as OpenMethod does behind its licence check.
            var method = SaveMethod(_f, "m1", "cam0");
            app.OpenMethod(method);
            try
            {
                // A freshly opened method reports Stopped.
                Assert.Equal(MeasurementStatusType.Stopped, (await M.Send(new GetMeasurementStatus("m1"))).Type);
                // Without a licence no camera group is kept, so the measurement cannot start.
                await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new StartMeasurement()));

                // A reference probe is read and moved through its DTO.
                var probe = (ReferencePointProbeDto)await M.Send(new GetReferenceProbe("m1", "P1"));
                probe.Point = new Point3D(30, 25, 0);
                await M.Send(new UpdateReferenceProbe("m1", probe, true));
                // The change is seen on `method` because the app was opened with that same
                // instance.
                Assert.Equal(30, ((PointProbe)method.Probes.Single()).ReferencePoint.X);

                // The test expects the data-saving command to switch on IsResultsSavingActive, and
                // the next command to switch it off again.
                await M.Send(new UpdateIsDataSavingActive("m1", true));
                Assert.True(method.MethodConfig.IsResultsSavingActive);
                await M.Send(new UpdateIsResultsSavingActive("m1", false));
                Assert.False(method.MethodConfig.IsResultsSavingActive);
                // A request for a method that is no longer open is dropped.
                await M.Send(new UpdateIsDataSavingActive("other", true));
                // The flag is still false from the results-saving command above, which shows the
                // request naming "other" changed nothing.
                Assert.False(method.MethodConfig.IsResultsSavingActive);
            }
            finally
            {
                app.CloseMethod();
            }
        }

        [Fact]
        public async Task RecordedPlaybackIsSavedAsVideo()
        {
            var app = _f.Container.GetInstance<IDomainApp>();
            var codecs = await M.Send(new GetSupportedCodecsForPlaybackToVideoSaving());
            // The codec list is expected to include MJPG, the codec used for every save below.
            Assert.Contains("MJPG", codecs);
            var video = Path.Combine(_f.DataFolder, "playback.avi");
            // With no method open, saving playback is refused.
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new SavePlaybackToVideo(video, "MJPG", 10, null)));

            // This is the temporary image folder that playback reads; it is created inside the try
            // and deleted recursively in finally.
            var folder = _f.Container.GetInstance<IAppFilePaths>().TempMeasurementImageDataFolder;
            app.OpenMethod(SaveMethod(_f, "m2", "cam0"));
            try
            {
                Directory.CreateDirectory(folder);
                // While the folder exists but holds no frames, saving fails with
                // ArgumentException.
                await Assert.ThrowsAsync<ArgumentException>(() => M.Send(new SavePlaybackToVideo(video, "MJPG", 10, null)));
                // Three frames recorded 0.1 s apart in the temporary image folder that playback reads.
                var recorder = new ImagePlayerRecorder(new ImagePlayerRecorderSettings(folder, 10, 0, 0, "*.pgm"), 1);
                for (int i = 0; i < 3; i++)
                {
                    using var image = new ImageB(64, 48, true);
                    // Each frame sets one different top-row pixel to white, at (i, 0), so the
                    // three frames are not identical.
                    image[i, 0] = 255;
                    recorder.Save(new[] { new CameraImageB(i, i * 0.1, image) }, i * 0.1);
                }
                await M.Send(new SavePlaybackToVideo(video, "MJPG", 10, null));
                // A non-empty file shows the video was written.
                Assert.True(new FileInfo(video).Length > 0);
                // An unknown codec name is refused with ArgumentException.
                await Assert.ThrowsAsync<ArgumentException>(() => M.Send(new SavePlaybackToVideo(video, "NONE", 10, null)));
            }
            finally
            {
                app.CloseMethod();
                // The folder is deleted only after the method is closed.
                Directory.Delete(folder, true);
            }
        }
    }
}
