/*
 * Tests the 3D calibration services on cameras opened from image folders: camera-pose detection on
 * rendered stereo scenes, the standard and composite joiners, rod-calibration commands, merging of
 * 2D calibrations, and the perspective helper. OpenCameras writes each image to a new temporary
 * folder, registers a looping folder camera for it, opens and starts the group, and waits for
 * first images. Where a mediator create handler refuses here, as the asserted exceptions show, the
 * test builds the service directly on that camera group instead. Rendered or drawn images give
 * known geometry, so results are checked against the baseline, spacing or working distance that
 * produced them.
 */
using CameraLibrary.Common;
using CameraLibrary.Common.Devices;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Common.Types;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Grid;
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Cameras.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Factories;
using Privenex.Application.Requests.Calibration.Notifications;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using Privenex.Infrastructure;
using Utility.Messaging.Protocols.MercuryRt;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>Camera-pose and joiner services, rod-calibration commands and calibration merging, on the container of <see cref="AppFixture"/>.</summary>
    public class PoseAndJoinerTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public PoseAndJoinerTests(AppFixture fixture) => _f = fixture;

        /// <summary>
        /// Every test camera is 320x240 with a 300 px focal length; the last two CameraMatrix
        /// arguments, 160 and 120, are half the image size.
        /// </summary>
        private static CameraModel Model(string id) => new SingleCameraModel(id, new Size2I(320, 240), new CameraMatrix(300, 300, 160, 120));

        /// <summary>Opens folder cameras, one image each, as the camera group the domain app would hold.</summary>
        private async Task<ICameraGroupManager> OpenCameras(params (string Id, ImageB Image)[] cameras)
        {
            // Each image is disposed once written, so callers must not use it after this call.
            foreach (var (id, image) in cameras)
            {
                // Each camera gets its own folder, and the file is named view.bmp to match the
                // "*.bmp" filter passed to AddFolderCamera.
                var folder = Directory.CreateTempSubdirectory("privenex-pose-").FullName;
                image.ToFile(Path.Combine(folder, "view.bmp"));
                image.Dispose();
                // Loop playback keeps the folder's single image replaying, so the camera keeps
                // delivering frames.
                _f.Container.GetInstance<ICameraLibrary>().AddFolderCamera(id, folder, "*.bmp", CameraImagesPlayStyle.Loop, 0);
            }
            // The group is created in the order the ids are given.
            var manager = _f.Container.GetInstance<ICameraGroupManagerFactory>().Create(cameras.Select(c => c.Id).ToArray());
            await manager.OpenCameras(false, false);
            manager.StartCameras();
            // Polls for up to 100 × 20 ms = 2 s for first images; the manager is returned even if
            // none have arrived.
            for (int i = 0; i < 100 && manager.GetLastImages() == null; i++)
                await Task.Delay(20);
            return manager;
        }

        /// <summary>Camera c of two 20 mm apart (300 px focal length) over a wall of random grey 4 mm cells 200 mm away, a box 120 mm away before its right part.</summary>
        private static ImageB RenderScene(int c)
        {
            // Each pixel follows a ray of (dx, dy) mm per mm of depth from a camera offset by 20·c
            // mm along X. It hits the box plane at 120 mm first; if it falls outside the box (|x -
            // 40| > 30 or |y| > 35), it hits the wall at 200 mm instead.
            var image = new ImageB(320, 240);
            for (int v = 0; v < 240; v++)
                for (int u = 0; u < 320; u++)
                {
                    // Example for the centre pixel (160, 120): with c = 0, x = 0 lies outside the
                    // box, so the ray hits the wall at cell (0, 0); with c = 1, x = 20 lies within
                    // 30 of 40, so the ray hits the box.
                    double dx = (u - 160) / 300.0, dy = (v - 120) / 300.0, x = 20 * c + dx * 120, y = dy * 120;
                    if (Math.Abs(x - 40) > 30 || Math.Abs(y) > 35) { x = 20 * c + dx * 200; y = dy * 200; }
                    // The grey value depends only on the 4 mm cell's integer indices, so a world
                    // point has the same texture in both views. Multiplication, XOR and shifts mix
                    // the indices, and the byte cast keeps the low 8 bits.
                    uint h = (uint)((int)Math.Floor(x / 4) * 73856093) ^ (uint)((int)Math.Floor(y / 4) * 19349663);
                    h ^= h >> 13; h *= 0x5bd1e995; h ^= h >> 15;
                    image[u, v] = (byte)h;
                }
            return image;
        }

        [Fact]
        public async Task CameraPoseOfTwoCamerasFindsTheirHorizontalBaseline()
        {
            var ids = new[] { "pose-l", "pose-r" };
            var stereo = new StereoCameraInfoDto(CameraInfoDto.CreateCenteredCameraInfo(ids[0], new Size2I(320, 240)), CameraInfoDto.CreateCenteredCameraInfo(ids[1], new Size2I(320, 240)));
            IComputedCalibration model0 = new CameraModelCalibration(Model(ids[0])), model1 = new CameraModelCalibration(Model(ids[1]));
            // Both create handlers stand behind a 3D licence, which the stand-in refuses.
            await Assert.ThrowsAsync<NotSupportedException>(() => _f.Mediator.Send(new CreateRealtimeCameraPoseCalibrationService3D(stereo, model0, model1, "mm")));
            await Assert.ThrowsAsync<NotSupportedException>(() => _f.Mediator.Send(new CreateOfflineCameraPoseCalibrationService3D(model0, model1, "mm", "m", "r", 2, 0, new[] { 0, 1 })));
            var cameras = await OpenCameras((ids[0], RenderScene(0)), (ids[1], RenderScene(1)));
            var opts = new CorrespondenceFinderOptionsDto { TemplateSide = 15, MaxFinalEpipolarUndistPx = 1 };
            // The region is the whole 320x240 image.
            var roi = new Rectangle2I(320, 240);

            var service = new RealtimeCameraPoseCalibrationService3D(stereo, model0, model1, cameras, _f.Container.GetInstance<IImageRepository<Calibration3D>>(), "mm");
            // The result is disposed after its inlier mask is counted; more than 20 inliers are
            // required.
            using (var result = await service.DetectCameraPoseAsync(roi, roi, new CameraPoseDetectionSettingsDto(opts) { MaxSearchPointCount = 200 }, null, default))
                Assert.True(result.InlierMasks.Count(m => m) > 20);
            // The calibration is computed from the poses found by the detection call above it.
            var pose = ((StandardCalibration3D)service.ComputeAndGetCalibration()).Calibration.StereoPose;

            // The second camera stands to the right: camera-0 points move by -baseline along X.
            Assert.True(pose.TVec3.GetNormalizedVector().X < -0.99);
            // The rotation angle is acos((trace - 1) / 2); for the identity the trace is 3, giving
            // acos(1) = 0. Min clamps rounding just above 1 so Acos does not return NaN. The angle
            // must stay under 0.02 rad.
            Assert.True(Math.Acos(Math.Min(1, (pose.Mat3X3.Trace() - 1) / 2)) < 0.02);
            // The stereo-pose service finds the same from the two images.
            using var images = cameras.GetLastImagesById(ids);
            var stereoPose = await _f.Container.GetInstance<IStereoPoseCalibrationService>().DetectAndComputeAsync(images[0].Image, images[1].Image, roi, roi,
                new ComputedCameraModel(Model(ids[0])), new ComputedCameraModel(Model(ids[1])), opts, "mm", null, default);
            Assert.True(((StandardCalibration3D)stereoPose!.Value.Item2).Calibration.StereoPose.TVec3.GetNormalizedVector().X < -0.99);
            cameras.StopCameras();
        }

        [Fact]
        public async Task StandardJoinerPutsTheCoordinateSystemIntoTheGridBothCamerasSee()
        {
            // A 5x4 grid of 10 mm 150 mm before two cameras 30 mm apart.
            var images = new ImageB[2];
            var dots = new Point2D[2][];
            for (int c = 0; c < 2; c++)
            {
                images[c] = new ImageB(320, 240);
                images[c].SetAll(255);
                // Dot i sits at column i % 5 and row i / 5, drawn at 2 px per mm (300 px / 150
                // mm). For i = 0, camera 0 sees it at (120, 90) and camera 1, 30 mm to the side,
                // at (60, 90).
                dots[c] = Enumerable.Range(0, 20).Select(i => new Point2D(160 + 2.0 * (i % 5 * 10 - 20 - 30 * c), 120 + 2.0 * (i / 5 * 10 - 15))).ToArray();
                foreach (var d in dots[c])
                    for (int py = (int)d.Y - 3; py <= d.Y + 3; py++)
                        for (int px = (int)d.X - 3; px <= d.X + 3; px++)
                            if ((px - d.X) * (px - d.X) + (py - d.Y) * (py - d.Y) <= 6.25) images[c][px, py] = 0;
            }
            var gridInfo = new CalibrationGridInfoDto(false, true, false, new Size2I(5, 4), 10, "mm");
            // The stereo translation of -30 mm along X matches the 30 mm offset drawn into the two
            // images.
            var stereo = new StereoCalibration(Model("join-l"), Model("join-r"), RigidTransform3D.Translation(-30, 0, 0));
            // The create handler needs the domain app's camera manager, which the licence stand-in keeps closed.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _f.Mediator.Send(new CreateCalibrationJoinerService3D(new IComputedCalibration[] { new StandardCalibration3D(stereo) }, gridInfo)));
            // OpenCameras disposes these images; only the dot coordinates are used after this
            // point.
            var cameras = await OpenCameras(("join-l", images[0]), ("join-r", images[1]));

            var joiner = new StandardCalibrationJoinerService3D(new[] { new StandardCalibration3D(stereo) }, gridInfo, cameras,
                _f.Container.GetInstance<IImageRepository<Calibration3D>>(), new AccessorFactory(cameras));
            var detected = await joiner.DetectCameraGridsAsync(0);
            // Applies per-pair coordinate systems taken from the detected grids, which sets an
            // explicit coordinate system on `stereo`.
            joiner.ApplyIndependentCoordinateSystems(new[] { new StereoCameraInfoDto(CameraInfoDto.CreateCenteredCameraInfo("join-l", new Size2I(320, 240)), CameraInfoDto.CreateCenteredCameraInfo("join-r", new Size2I(320, 240))) });

            Assert.Equal(2, detected.DetectedGrids.Count);
            Assert.True(stereo.HasExplicitCoordinateSystem);
            var mapper = stereo.CreateMapperFull();
            // Every dot triangulates to within 0.5 mm of Z = 0, so the world plane lies on the
            // grid.
            Assert.All(Enumerable.Range(0, 20), i => Assert.True(Math.Abs(mapper.TriangulateWorldPosition(dots[0][i], dots[1][i]).Z) < 0.5));
            // The stereo-pose service computes the pair's pose from the two detected grids.
            var fromGrids = (StandardCalibration3D)_f.Container.GetInstance<IStereoPoseCalibrationService>().Compute(new[] { (detected.DetectedGrids[0], detected.DetectedGrids[1]) }, gridInfo,
                new ComputedCameraModel(Model("join-l")), new ComputedCameraModel(Model("join-r")), new Size2I(320, 240), new Size2I(320, 240));
            // The X translation within -31 to -29 mm matches the 30 mm baseline that was drawn.
            Assert.InRange(fromGrids.Calibration.StereoPose.TVec3.X, -31, -29);
            cameras.StopCameras();
        }

        [Fact]
        public async Task JoinerDefaultsTheCoordinateSystemBeforeTheCameraAndJoinsDetectedPairsSideBySide()
        {
            // Two pairs, each 30 mm apart, both over one 5x4 grid of 10 mm 150 mm away.
            var positions = Enumerable.Range(0, 20).Select(i => new Point2I(i % 5, i / 5)).ToArray();
            var dots = new Point2D[2][];
            var images = new (string, ImageB)[4];
            for (int c = 0; c < 4; c++)
            {
                // For c = 2 and 3 the same dot positions are computed again, so the second pair
                // sees exactly what the first pair sees.
                dots[c % 2] = positions.Select(p => new Point2D(160 + 2.0 * (p.X * 10 - 20 - 30 * (c % 2)), 120 + 2.0 * (p.Y * 10 - 15))).ToArray();
                var image = new ImageB(320, 240);
                image.SetAll(255);
                foreach (var d in dots[c % 2])
                    for (int py = (int)d.Y - 3; py <= d.Y + 3; py++)
                        for (int px = (int)d.X - 3; px <= d.X + 3; px++)
                            if ((px - d.X) * (px - d.X) + (py - d.Y) * (py - d.Y) <= 6.25) image[px, py] = 0;
                // The cameras are jd0 to jd3, paired as (jd0, jd1) and (jd2, jd3).
                images[c] = ($"jd{c}", image);
            }
            var gridInfo = new CalibrationGridInfoDto(false, true, false, new Size2I(5, 4), 10, "mm");
            var pairs = new[] { 0, 2 }.Select(c => new StereoCalibration(Model($"jd{c}"), Model($"jd{c + 1}"), RigidTransform3D.Translation(-30, 0, 0))
                { CoordinateSystem = new StereoCoordinateSystem { WorkingDistance = 150 } }).ToArray();
            var cameras = await OpenCameras(images);
            var joiner = new StandardCalibrationJoinerService3D(pairs.Select(p => new StandardCalibration3D(p)).ToArray(), gridInfo, cameras,
                _f.Container.GetInstance<IImageRepository<Calibration3D>>(), new AccessorFactory(cameras));
            var infos = new[] { 0, 2 }.Select(c => new StereoCameraInfoDto(CameraInfoDto.CreateCenteredCameraInfo($"jd{c}", new Size2I(320, 240)), CameraInfoDto.CreateCenteredCameraInfo($"jd{c + 1}", new Size2I(320, 240)))).ToArray();

            // The default system: origin on camera 0's axis at the working distance, X a quarter image (0.5 mm/px) to the right.
            var grid = dots.Select(d => new CalibrationGridPoints(new Size2I(320, 240), CalibrationInfoAssembler.CreateDomainCalibrationInfo(gridInfo), d, positions)).ToArray();
            // The same grids are passed for both pairs; the result holds four entries.
            var defaults = joiner.SetDefaultCoordinateSystems(new[] { new DetectedStereoGrids(grid[0], grid[1]), new DetectedStereoGrids(grid[0], grid[1]) });
            Assert.Equal(4, defaults.Length);
            // The origin lands on the image centre (160, 120). The X end point is 80 px further
            // right, a quarter of the 320 px width.
            Assert.True(defaults[0].ImagePt0Px.DistanceTo(new Point2D(160, 120)) < 1e-6 && defaults[0].ImagePtXPx.DistanceTo(new Point2D(240, 120)) < 1e-6);
            // The second camera's origin lies at (100, 120), 60 px left of centre: at 2 px per mm,
            // that is the 30 mm baseline.
            Assert.True(defaults[1].ImagePt0Px.DistanceTo(new Point2D(100, 120)) < 1e-6);
            // The joined layout takes detected systems only.
            Assert.Throws<InvalidOperationException>(() => joiner.ApplyJoinedCoordinateSystems(infos, 100));

            await joiner.DetectCameraGridsAsync(0);
            // Detection must run first; after it, the joined layout places the pairs with a
            // spacing of 100.
            joiner.ApplyJoinedCoordinateSystems(infos, 100);
            cameras.StopCameras();
            // Dot 7 (column 2, row 1) triangulated in each pair's world lands 100 ± 0.5 apart in X
            // and level in Y.
            var seen = pairs.Select(p => p.CreateMapperFull().TriangulateWorldPosition(dots[0][7], dots[1][7])).ToArray();
            Assert.InRange(seen[1].X - seen[0].X, 99.5, 100.5);
            Assert.InRange(seen[1].Y - seen[0].Y, -0.5, 0.5);
        }

        /// <summary>
        /// Accessors can be created only from a list of pairs, all on the given camera group;
        /// creation by calibration id throws.
        /// </summary>
        private sealed class AccessorFactory : IStereoCameraAccessorFactory
        {
            private readonly ICameraGroupManager _cameras;
            public AccessorFactory(ICameraGroupManager cameras) => _cameras = cameras;
            public IStereoCameraAccessor Create(IReadOnlyList<StereoCameraPair> pairs) => new StereoCameraAccessor(pairs, _cameras);
            public IStereoCameraAccessor Create(string calibration3dId) => throw new NotSupportedException();
        }

        [Fact]
        public async Task CompositeJoinerMovesTheWorldOntoThePickedPoints()
        {
            var stereo = new StereoCalibration(Model("cj-l"), Model("cj-r"), RigidTransform3D.Translation(-20, 0, 0));
            // Unlike the other create handlers in this class, this one is sent through the
            // mediator and succeeds.
            var joiner = await _f.Mediator.Send(new CreateCompositeCalibrationJoinerService3D(new IComputedCalibration3D[] { new StandardCalibration3D(stereo) }, new CalibrationGridInfoDto(false, true, false, new Size2I(5, 4), 10, "mm")));
            // The picked system puts its origin at (10, 5, 200), with axis end points 20 mm along
            // X and 20 mm along Y.
            var picked = new DetachableCoordinateSystemDto { Pt0 = new Point3D(10, 5, 200), EndPtX = new Point3D(30, 5, 200), EndPtXy = new Point3D(10, 25, 200) };

            // The adjusted calibration's AvgPixelSize is expected to take the 0.5 passed here.
            var adjusted = ((StandardCalibration3D)joiner.CreateAdjusted(new[] { 1.0 }, new[] { 0.5 }, new[] { picked }).Single()).Calibration;

            Assert.Equal(0.5, adjusted.AvgPixelSize);
            var before = stereo.CreateMapperFull();
            // The calibration's world is camera 0's frame, so a clone with a coordinate system picked in that frame lands the same.
            var clone = ((StandardCalibration3D)new StandardCalibration3D(stereo).CloneWithRawCoordinateSystem(picked)).Calibration;
            foreach (var after in new[] { adjusted.CreateMapperFull(), clone.CreateMapperFull() })
                foreach (var (world, old) in new[] { (new Point3D(0, 0, 0), picked.Pt0), (new Point3D(5, 0, 0), new Point3D(15, 5, 200)), (new Point3D(0, 5, 0), new Point3D(10, 10, 200)) })
                    Assert.True(after.ProjectWorldPointToCamera(world, true)!.Value.DistanceTo(before.ProjectWorldPointToCamera(old, true)!.Value) < 1e-6);
        }

        private Calibration2D SaveCalibration2D(string id, string cameraId)
        {
            // The 200x60 width matters for the merge test's origin spacing; the saved instance is
            // returned so tests can change it in memory.
            var calibration = new Calibration2D(id, new[] { new MonoCalibration(new SingleCameraModel(cameraId, new Size2I(200, 60), new CameraMatrix(100, 100, 100, 30)), new MonoCoordinates()) });
            _f.Container.GetInstance<IRepository<Calibration2D>>().Save(calibration);
            return calibration;
        }

        [Fact]
        public async Task RodAdjustmentOfCalibrationWithoutItsCameraFails_SaveAndRevertKeepTheCorrectedFactor()
        {
            var repository = _f.Container.GetInstance<IRepository<Calibration2D>>();
            var calibration = SaveCalibration2D("adj-cal", "adj0");
            // An unknown calibration id is refused before any adjustment starts.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _f.Mediator.Send(new MercuryRtAdjustRodCalibration("no-such-cal", true)));
            var finished = new List<CalibrationBarDetectionResult>();
            // The handler is removed in finally so it does not keep collecting from the shared
            // notifier after this test.
            Action<CalibrationBarDetectionFinishedNotification> onFinished = n => finished.Add(n.Result);
            EventNotifier.Subscribe(onFinished);
            try
            {
                // The calibration's camera is not connected: the adjustment fails, and the outcome is still announced.
                await Assert.ThrowsAsync<CalibrationFailedException>(() => _f.Mediator.Send(new MercuryRtAdjustRodCalibration("adj-cal", true)));
            }
            finally
            {
                EventNotifier.Unsubscribe(onFinished);
            }
            // Exactly one notification was announced, and it reports NoBarDetected.
            Assert.Equal(new[] { CalibrationBarDetectionResult.NoBarDetected }, finished);

            // What the adjustment saves behind that check: a corrected calibration.
            calibration.ChangeScaleCompensationFactor(1.02);
            await _f.Mediator.Send(new SaveRodCalibration(new CorrectedCalibration(calibration)));
            Assert.Equal(1.02, repository.Load("adj-cal").MonoCalibrations[0].Coordinates.WorldScale);
            await _f.Mediator.Send(new RevertRodCalibration("adj-cal"));
            // Reverting restores the repository's WorldScale to 1.0.
            Assert.Equal(1.0, repository.Load("adj-cal").MonoCalibrations[0].Coordinates.WorldScale);
        }

        [Fact]
        public async Task MergedCalibrationHoldsBothCamerasApart_AndACameraInBothIsRefused()
        {
            SaveCalibration2D("merge-a", "ma0");
            SaveCalibration2D("merge-b", "mb0");

            await _f.Mediator.Send(new MergeCalibrations("merge-a", "merge-b", "merge-ab"));

            var merged = _f.Container.GetInstance<IRepository<Calibration2D>>().Load("merge-ab").MonoCalibrations;
            // The merge keeps the cameras in argument order: merge-a's, then merge-b's.
            Assert.Equal(new[] { "ma0", "mb0" }, merged.Select(m => m.Model.CameraId));
            // merge-b's origin lies more than one 200 px image width, in world units, to the right
            // of merge-a's, so the two views sit side by side without overlapping.
            Assert.True(merged[1].Coordinates.WorldOrigin.X > merged[0].Coordinates.WorldOrigin.X + 200 * merged[0].ToMapper().AveragePixelSize);
            // merge-ab already contains camera ma0, so merging it with merge-a again is refused.
            await Assert.ThrowsAsync<ArgumentException>(() => _f.Mediator.Send(new MergeCalibrations("merge-a", "merge-ab", "merge-x")));
        }

        [Fact]
        public void PerspectiveHelperMapsTheFourImagePointsOntoTheWorldRectangle()
        {
            // The four image points are mapped onto a 50 x 40 world rectangle: the first, (10,
            // 10), becomes (0, 0), and the fourth, (105, 100), becomes (50, 40).
            var service = _f.Container.GetInstance<IPerspectiveHelperServiceFactory>()
                .Create(null, new Point2D(10, 10), new Point2D(110, 20), new Point2D(0, 90), new Point2D(105, 100), 50, 40);

            var xy = service.Transform(new Point2D(105, 100));
            var origin = service.Transform(new Point2D(10, 10));
            // The mapping is checked to three decimal places.
            Assert.Equal(50, xy.X, 3);
            Assert.Equal(40, xy.Y, 3);
            Assert.Equal(0, origin.X, 3);
            Assert.Equal(0, origin.Y, 3);
        }
    }
}
