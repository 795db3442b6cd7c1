/*
 * Checks the coordinate systems that calibration files and open methods report, and the services
 * that build them, through the mediator and container of the shared AppFixture. Tests that store
 * data use their own ids. 2D data comes from the MethodsTests and MeasurementTests helpers, and 3D
 * data from the Stereo pair defined here. In that pair, camera 0 sees the plane origin at its
 * principal point (32,24) and camera 1 sees it at (22,24). Tests that open a method close it in a
 * finally block, so a failing assertion still closes it.
 */
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Infrastructure;
using GalriNor.Types.Calibration;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Measurement;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using GalriNor.Tracking.Search.Stereo;
using Privenex.Domain.Repositories;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>Coordinate systems of calibrations and methods, and the services that compute them, on the container of <see cref="AppFixture"/>.</summary>
    public class CoordinateSystemTests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// The whole 64x48 image as the region of each camera, used wherever a query or a
        /// triangulation takes per-camera regions.
        /// </summary>
        private static readonly Rectangle2I FullImage = new(0, 0, 64, 48);
        private readonly AppFixture _f;

        public CoordinateSystemTests(AppFixture fixture) => _f = fixture;

        /// <summary>
        /// Pinhole model with a focal length of 100 px and its principal point at the image centre
        /// (32,24). A point at lateral offset X and depth Z lands at 32 + 100·X/Z, so at Z = 1000
        /// each pixel covers 10 mm.
        /// </summary>
        private static SingleCameraModel Camera(string id) => new(id, new Size2I(64, 48), new CameraMatrix(100, 100, 32, 24));

        /// <summary>Camera 1 stands 100 mm right of camera 0; the world plane lies 1000 mm before them (10 mm a pixel).</summary>
        private static StereoCalibration Stereo() =>
            new(Camera("cam0"), Camera("cam1"), RigidTransform3D.Translation(-100, 0, 0)) { CoordinateSystem = new StereoCoordinateSystem { WorkingDistance = 1000 } };

        [Fact]
        public async Task A2dFileShowsItsCoordinateSystemInTheImageOrAtTheCentreOfARegion()
        {
            // The default plane maps a pixel to 1 mm with the world origin at the top-left pixel.
            await MethodsTests.SaveCalibration2D(_f, "cs2d");
            // With no region list, the origin shows at the world-origin pixel (0,0), and each axis
            // end lies 12 px along its axis.
            var cs = Assert.Single(await _f.Mediator.Send(new GetCoordinateSystems2dForFile("cs2d", 0, null)));
            Assert.Equal((new Point2D(0, 0), new Point2D(12, 0), new Point2D(0, 12)), (cs.ImagePt0Px, cs.ImagePtXPx, cs.ImagePtYPx.Value));
            // A region that misses the world origin shows the system at its centre.
            cs = Assert.Single(await _f.Mediator.Send(new GetCoordinateSystems2dForFile("cs2d", 0, new[] { new Rectangle2I(10, 10, 40, 30) })));
            // The region (10,10,40,30) spans x 10..50 and y 10..40, so its centre is (10 + 40/2,
            // 10 + 30/2) = (30,25); the origin pixel (0,0) lies outside it.
            Assert.Equal(new Point2D(30, 25), cs.ImagePt0Px);
            // The file keeps no detected grid, so there is no grid coordinate system to show.
            Assert.Null(Assert.Single(await _f.Mediator.Send(new GetGridCoordinateSystems2dForFile("cs2d", 0, null))));
        }

        [Fact]
        public async Task A3dFileShowsItsCoordinateSystemsInBothCamerasAndItsOrigin()
        {
            // The file holds one stereo pair, so the queries below return one entry per camera of
            // that pair.
            _f.Container.GetInstance<IRepository<Calibration3D>>().Save(new Calibration3D("cs3d", new[] { Stereo() }));

            var cs = await _f.Mediator.Send(new GetCoordinateSystems3dForFile("cs3d", 0, new[] { FullImage }, new[] { FullImage }));
            // World (0,0,0) sits at depth 1000 on camera 0's axis, so camera 0 projects it to
            // (32,24). Camera 1, shifted by -100 in X, sees it at 32 + 100·(-100)/1000 = 22.
            Assert.Equal(new[] { new Point2D(32, 24), new Point2D(22, 24) }, cs.Select(c => c.ImagePt0Px));
            var grid = await _f.Mediator.Send(new GetGridCoordinateSystems3dForFile("cs3d", new[] { FullImage }, new[] { FullImage }));
            // Each camera of the pair gets a non-null grid coordinate system, unlike the 2D file
            // above.
            Assert.Equal(2, grid.Count(g => g != null));
            Assert.Equal(new Point3D(0, 0, 0), Assert.Single(await _f.Mediator.Send(new GetCoordinateSystemOrigins3dForFile("cs3d"))));
        }

        [Fact]
        public async Task TheDefaultCoordinateSystemLiesOnTheFirstCameraAxisAtTheWorkingDistance()
        {
            // The command sets the coordinate system on computed.Calibration itself, which the
            // next two asserts read back.
            var computed = new StandardCalibration3D(Stereo());
            Assert.True(await _f.Mediator.Send(new TrySetDefaultCoordinateSystemLegacy(computed)));
            Assert.True(computed.Calibration.HasExplicitCoordinateSystem);
            // The pixel pair that projects the world origin, traced in the 3D file test, must
            // triangulate back to (0,0,0) within 1e-6.
            Assert.True(computed.TriangulateWorldPosition(new Point2D(32, 24), new Point2D(22, 24), FullImage, FullImage).DistanceTo(new Point3D(0, 0, 0)) < 1e-6);
        }

        [Fact]
        public async Task AnOpenMethodShowsAndMovesItsCoordinateSystemAndRefusesACorrespondenceModeFor2d()
        {
            // The method is saved but not opened: until the domain app opens it, the queries
            // return empty and the commands below throw ArgumentException.
            var method = MeasurementTests.SaveMethod(_f, "csm", "cam0");
            // A method that is not open has no coordinate systems.
            Assert.Empty(await _f.Mediator.Send(new GetCoordinateSystemsForMethod("csm")));
            Assert.Empty(await _f.Mediator.Send(new GetGridCoordinateSystemsForMethod("csm")));
            await Assert.ThrowsAsync<ArgumentException>(() => _f.Mediator.Send(new ChangeCorrespondenceFindingMode("csm", CorrespondenceFindingModeDto.Planar)));
            await Assert.ThrowsAsync<ArgumentException>(() => _f.Mediator.Send(new UpdateCoordinateSystem2D("csm", default, default)));
            var app = _f.Container.GetInstance<IDomainApp>();
            app.OpenMethod(method); // as OpenMethodHandler does behind its licence check
            try
            {
                // Once open, the 2D method reports one system with its origin at pixel (0,0), as
                // the default plane of the 2D file test does, and no grid system.
                Assert.Equal(new Point2D(0, 0), Assert.Single(await _f.Mediator.Send(new GetCoordinateSystemsForMethod("csm"))).ImagePt0Px);
                Assert.Null(Assert.Single(await _f.Mediator.Send(new GetGridCoordinateSystemsForMethod("csm"))));
                // With the open-method precondition now met, Planar correspondence finding is
                // still refused for a 2D method, this time with NotSupportedException.
                await Assert.ThrowsAsync<NotSupportedException>(() => _f.Mediator.Send(new ChangeCorrespondenceFindingMode("csm", CorrespondenceFindingModeDto.Planar)));

                // The new system starts at (40,5) with its X axis down the image, and is announced.
                var announced = 0;
                // Only notifications for this method are counted.
                Action<CoordinateSystemChangedNotification> onChanged = n => announced += n.MethodId == "csm" ? 1 : 0;
                // Unsubscribing in the finally block below keeps the handler from outliving the
                // test when Send throws.
                EventNotifier.Subscribe(onChanged);
                try
                {
                    // Origin (40,5) and X-axis point (40,25) make the X axis point down the image.
                    // The 20 px between them does not set the shown axis length, as the check
                    // below shows.
                    await _f.Mediator.Send(new UpdateCoordinateSystem2D("csm", new CameraPointPx(0, new Point2D(40, 5)), new CameraPointPx(0, new Point2D(40, 25))));
                }
                finally
                {
                    EventNotifier.Unsubscribe(onChanged);
                }
                var cs = Assert.Single(await _f.Mediator.Send(new GetCoordinateSystemsForMethod("csm")));
                // Exactly one notification arrived before the handler was unsubscribed, so it is
                // raised within the Send.
                Assert.Equal(1, announced);
                // The X axis runs 12 px, from (40,5) down to (40,17), the same length as the
                // default axes. The Y end (28,5) lies 12 px toward smaller image X, a quarter turn
                // from X.
                Assert.True(cs.ImagePt0Px.DistanceTo(new Point2D(40, 5)) + cs.ImagePtXPx.DistanceTo(new Point2D(40, 17)) + cs.ImagePtYPx.Value.DistanceTo(new Point2D(28, 5)) < 1e-6);
            }
            finally
            {
                app.CloseMethod();
            }
        }

        [Fact]
        public async Task AnOpen3dMethodShowsBothCamerasAndTakesTheRegularCorrespondenceMode()
        {
            // Saved under the id that the method config below names as its calibration.
            _f.Container.GetInstance<IRepository<Calibration3D>>().Save(new Calibration3D("csm3Cal", new[] { Stereo() }));
            // The method starts in Planar mode with one stereo estimate, so the end of the test
            // can see both the mode change and whether the estimate survives.
            var config = new MethodConfig3D("csm3", "csm3Cal", 0, PlaneOffsetType.DistanceToMeasuringPlane, CorrespondenceFindingMode.Planar, "")
            {
                StereoEstimateData = new StereoEstimateData(new[] { new List<IStereoEstimate> { new ComputedStereoPoint(new Point2D(1, 2), new Point3D(3, 4, 5)) } })
            };
            var repository = _f.Container.GetInstance<IRealtimeMethod3dRepository>();
            // Two cameras, each with the whole 64x48 image as its region.
            repository.Save(new RealtimeMethod(config, new CameraSetup(10, null, new[] { 1.0, 1.0 }, false, false, false, false, null, new[] { FullImage, FullImage }),
                new RealtimeMeasurementConfig(), new Probe[0]));
            // This loaded instance is the one opened on the domain app and inspected after the
            // command.
            var method = repository.Load("csm3");
            var app = _f.Container.GetInstance<IDomainApp>();
            app.OpenMethod(method); // as OpenMethodHandler does behind its licence check
            try
            {
                // Same pixel pair as in the 3D file test, because the method uses the same Stereo
                // pair.
                Assert.Equal(new[] { new Point2D(32, 24), new Point2D(22, 24) }, (await _f.Mediator.Send(new GetCoordinateSystemsForMethod("csm3"))).Select(c => c.ImagePt0Px));
                Assert.Equal(2, (await _f.Mediator.Send(new GetGridCoordinateSystemsForMethod("csm3"))).Count(g => g != null));

                var announced = 0;
                // Counts change notifications for this method that do not report a reset of the
                // correspondence mode.
                Action<CalibrationParametersChanged> onChanged = n => announced += n.MethodId == "csm3" && !n.CorrespondenceFindingModeReset ? 1 : 0;
                EventNotifier.Subscribe(onChanged);
                try
                {
                    // Without open cameras the planar modes cannot check the probes, so the test returns to the regular mode.
                    Assert.True(await _f.Mediator.Send(new ChangeCorrespondenceFindingMode("csm3", CorrespondenceFindingModeDto.Regular)));
                }
                finally
                {
                    EventNotifier.Unsubscribe(onChanged);
                }
                // The command changed the config of the opened method object in place; this
                // reference reads the result.
                var changed = (MethodConfig3D)method.MethodConfig;
                // The regular mode keeps the stereo estimate.
                Assert.Equal((CorrespondenceFindingMode.Regular, true, 1), (changed.CorrespondenceFindingMode, changed.StereoEstimateData != null, announced));
            }
            finally
            {
                app.CloseMethod();
            }
        }

        [Fact]
        public async Task MonoCalibrationFromAGivenAxisOrADetectedGridPutsTheOriginOnItsFirstPoint()
        {
            var service = _f.Container.GetInstance<IMonoCalibrationService>();
            var models = new IComputedCameraModel[] { new ComputedCameraModel(Camera("cam0")) };
            var cameras = new[] { CameraInfoDto.CreateCenteredCameraInfo("cam0", new Size2I(64, 48)) };
            // One camera with one axis: 0.5 mm a pixel, X axis from (10,10) along +x, and world
            // origin (0,0).
            var axis = new SimpleCoordSystemInfo { PixelSize = 0.5, XAxis0Px = new Line2D(new Point2D(10, 10), new Point2D(20, 10)), WorldOrigin = new Point2D(0, 0) };

            var computed = service.ComputeCalibration(models, cameras, new[] { axis }, "mm");
            await _f.Mediator.Send(new SaveComputedCalibrations2D("csmono", computed.ToArray()));
            var cs = Assert.Single(await _f.Mediator.Send(new GetCoordinateSystems2dForFile("csmono", 0, null)));
            // Axes of 6 mm at 0.5 mm a pixel.
            Assert.Equal((new Point2D(10, 10), new Point2D(22, 10)), (cs.ImagePt0Px, cs.ImagePtXPx));
            // Two axes for a single camera model are rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => service.ComputeCalibration(models, cameras, new[] { axis, axis }, "mm"));

            // From a detected 4x3 grid of 2 mm, 12 px apart from (14,12): the origin on its first dot.
            var positions = Enumerable.Range(0, 12).Select(i => new Point2I(i % 4, i / 4)).ToArray();
            // Dot (x,y) of the 4x3 grid sits at pixel (14 + 12x, 12 + 12y), so the last dot (3,2)
            // lies at (50,36). With a 2 mm pitch, that is 1/6 mm a pixel.
            var grid = new DetectedGridDto(positions.Select(p => new Point2D(14 + 12 * p.X, 12 + 12 * p.Y)).ToArray(), positions, 0);
            // The last argument, 100, is the value the next test finds as the X offset between two
            // cameras' world origins.
            var fromGrid = service.ComputeCalibration(models, new[] { grid }, cameras, new CalibrationGridInfoDto(false, true, false, new Size2I(4, 3), 2, "mm"), 0, 100);
            await _f.Mediator.Send(new SaveComputedCalibrations2D("csgrid", fromGrid.ToArray()));
            cs = Assert.Single(await _f.Mediator.Send(new GetCoordinateSystems2dForFile("csgrid", 0, null)));
            // The X-axis end (26,12) is again 12 px from the origin, although a pixel now covers
            // 1/6 mm instead of 0.5 mm.
            Assert.True(cs.ImagePt0Px.DistanceTo(new Point2D(14, 12)) + cs.ImagePtXPx.DistanceTo(new Point2D(26, 12)) < 1e-6);
        }

        [Fact]
        public void MonoCalibrationOfTwoCamerasSeeingAGridAlongTheImageXPutsTheSecondAtThePositiveOriginsDistance()
        {
            // Both cameras get the identical grid at identical pixels, so any difference in world
            // X comes from the layout alone.
            var positions = Enumerable.Range(0, 12).Select(i => new Point2I(i % 4, i / 4)).ToArray();
            var grid = new DetectedGridDto(positions.Select(p => new Point2D(14 + 12 * p.X, 12 + 12 * p.Y)).ToArray(), positions, 0);
            var ids = new[] { "cam0", "cam1" };

            var computed = _f.Container.GetInstance<IMonoCalibrationService>().ComputeCalibration(ids.Select(id => (IComputedCameraModel)new ComputedCameraModel(Camera(id))).ToArray(),
                new[] { grid, grid }, ids.Select(id => CameraInfoDto.CreateCenteredCameraInfo(id, new Size2I(64, 48))).ToArray(),
                new CalibrationGridInfoDto(false, true, false, new Size2I(4, 3), 2, "mm"), 0, 100);
            // Maps the first dot's pixel (14,12) to world X in each camera's calibration.
            var originX = computed.Select(c => ((ComputedCalibration2D)c).Calibration.ToMapper().ImageToWorld(new Point2D(14, 12)).X).ToArray();
            // The second camera's origin lies +100 along X from the first camera's, to 6 decimal
            // places.
            Assert.Equal(100, originX[1] - originX[0], 6);
        }

        [Fact]
        public async Task TheFirstCameraThatSeesTheGridInEveryImageIsFound()
        {
            var finder = _f.Container.GetInstance<ISuccessfulCoordinateSystemDetectionFinder>();
            var gridInfo = new CalibrationGridInfoDto(false, true, false, new Size2I(4, 3), 2, "mm");
            // A white 64x48 image, with a 4x3 grid of dark dots 12 px apart from (14,12) unless blank.
            CameraImagesWithModelDto Images(params bool[] blank) => new(new ComputedCameraModel(Camera("cam0")), blank.Select((b, i) =>
            {
                var image = new ImageB(64, 48);
                image.SetAll(255);
                // For each of the 12 dots, p walks a 5x5 block. p/25 is the dot index (column p/25
                // % 4, row p/100), and p%5-2 and p/5%5-2 are offsets from -2 to 2. Offsets with
                // dx²+dy² ≤ 5 are painted, a 21-pixel disc without the four corners (8). A blank
                // image skips the loop through !b.
                for (int p = 0; p < 12 * 25 && !b; p++)
                    if ((p % 5 - 2) * (p % 5 - 2) + (p / 5 % 5 - 2) * (p / 5 % 5 - 2) <= 5)
                        image[14 + 12 * (p / 25 % 4) + p % 5 - 2, 12 + 12 * (p / 100) + p / 5 % 5 - 2] = 0;
                // Image index i follows the order of the flags passed to Images.
                return new CameraImageB(i, image);
            }).ToArray());

            // The first camera has a blank second image and is passed over. The second camera sees
            // the grid in both images, so index 1 comes back with one coordinate info per image.
            var found = await finder.FindFirstValidCameraAsync(new[] { Images(false, true), Images(false, false) }, gridInfo);
            Assert.Equal((1, 2), (found.CameraIndex, found.CoordInfos.Count));
            // When no camera sees the grid in every image, the finder returns null.
            Assert.Null(await finder.FindFirstValidCameraAsync(new[] { Images(true) }, gridInfo));
        }

        [Fact]
        public void StereoCoordinateSystemIsTheGridShiftedAwayFromTheCameraAndPairsAreLaidOut()
        {
            var service = _f.Container.GetInstance<IStereoCoordinateSystemService>();
            // A 4x3 grid of 100 mm whose origin lies at (-150, -100) on the plane 1000 mm before camera 0.
            var positions = Enumerable.Range(0, 12).Select(i => new Point2I(i % 4, i / 4)).ToArray();
            // Projects grid point (100·x - 150, 100·y - 100) at depth 1000 into a camera at
            // lateral position cameraX, giving pixel (32 + (X - cameraX)/10, 24 + Y/10). The first
            // dot lands at (17,14) for camera 0 and at (7,14) for camera 1 at cameraX 100.
            DetectedGridDto Grid(double cameraX) => new(positions.Select(p => new Point2D(32 + (p.X * 100 - 150 - cameraX) / 10, 24 + (p.Y * 100 - 100) / 10)).ToArray(), positions, 0);
            var gridInfo = new CalibrationGridInfoDto(false, true, false, new Size2I(4, 3), 100, "mm");
            IComputedCalibration3D calibration = new StandardCalibration3D(Stereo());

            // The pixels are exact projections through the same camera model, so the reported
            // reprojection error is essentially zero.
            var (result, errorPx) = service.DetectCoordinateSystem(calibration, Grid(0), Grid(100), gridInfo, 50);
            Assert.True(errorPx < 1e-6);
            // Triangulating the first dot in the new world gives (0,0,-50): the offset of 50 shows
            // as -50 along Z.
            var origin = result.TriangulateWorldPosition(new Point2D(17, 14), new Point2D(7, 14), FullImage, FullImage);
            Assert.True(origin.DistanceTo(new Point3D(0, 0, -50)) < 1e-6, origin.ToString());

            // Laid out 500 mm apart, the second pair's world sees the same pixels 500 mm further along X.
            var pairs = new IComputedCalibration3D[] { new StandardCalibration3D(Stereo()), new StandardCalibration3D(Stereo()) };
            var info = new StereoCameraInfoDto(CameraInfoDto.CreateCenteredCameraInfo("cam0", new Size2I(64, 48)), CameraInfoDto.CreateCenteredCameraInfo("cam1", new Size2I(64, 48)));
            // With a spacing of 500, the two identical pairs get world frames 500 mm apart along
            // X.
            service.ConfigureLayout(pairs, new[] { info, info }, 500);
            var x = pairs.Select(p => p.TriangulateWorldPosition(new Point2D(32, 24), new Point2D(22, 24), FullImage, FullImage).X).ToArray();
            Assert.Equal(500, x[1] - x[0], 6);

            // This overload with two trailing zeros throws ArgumentException. So do a layout with
            // one camera info for two pairs, and a null calibration.
            Assert.Throws<ArgumentException>(() => service.DetectCoordinateSystem(calibration, Grid(0), Grid(100), gridInfo, 0, 0));
            Assert.Throws<ArgumentException>(() => service.ConfigureLayout(pairs, new[] { info }, new[] { new Point2D(0, 0), new Point2D(500, 0) }));
            Assert.Throws<ArgumentException>(() => service.DetectCoordinateSystem(null, Grid(0), Grid(100), gridInfo, 0));
        }
    }
}
