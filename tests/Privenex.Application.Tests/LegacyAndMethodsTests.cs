/*
 * Runs calibration and method services on the shared container: the legacy 2D grid, simple and 3D
 * stereo calibration services, camera-model lookup, scale validation, cylinder detection, and the
 * method config, export, import and shortcut commands. All inputs are synthetic. Model builds a
 * pinhole camera with its principal point at the image centre. Dots draws dark discs on a white
 * image, which tests write as PNG files into the fixture's data folder. Expected results are
 * worked out from that known geometry: grid spacing gives pixel size, camera offset gives the
 * stereo baseline, and cylinder axis and radius give a coordinate system. The export test creates
 * a second AppFixture to import into.
 */
using GalriNor.Calibration.Intrinsics;
using GalriNor.Common.Types;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Tracking.Search.Stereo;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using GalriNor.Types.PolygonArea;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>Legacy calibration services, camera-model queries, scale validation and method helpers, on the container of <see cref="AppFixture"/>.</summary>
    public class LegacyAndMethodsTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public LegacyAndMethodsTests(AppFixture fixture) => _f = fixture;

        /// <summary>
        /// Sets fx = fy = f with the principal point at the image centre, for example (32, 24) for
        /// 64 x 48. Info records the camera id with "M1", the same pair that the camera-model
        /// lookups below search for.
        /// </summary>
        private static SingleCameraModel Model(string cameraId, int width, int height, double f) =>
            new(cameraId, new Size2I(width, height), new CameraMatrix(f, f, width / 2.0, height / 2.0))
            {
                FocalLengthCalibrated = true,
                Info = new CameraModelInfo { Camera = new CameraInfo(cameraId, "M1") }
            };

        /// <summary>A white image with dark dots at the given centres.</summary>
        private static ImageB Dots(int width, int height, IEnumerable<Point2D> centres)
        {
            // Every pixel within 2.5 px of a centre (6.25 is 2.5 squared) is set to 0, scanned in
            // a 7 x 7 box around the truncated centre. The box is not clipped, so every caller
            // keeps its centres at least 3 px inside the image.
            var image = new ImageB(width, height);
            image.SetAll(255);
            foreach (var c in centres)
                for (int y = (int)c.Y - 3; y <= (int)c.Y + 3; y++)
                    for (int x = (int)c.X - 3; x <= (int)c.X + 3; x++)
                        if ((x - c.X) * (x - c.X) + (y - c.Y) * (y - c.Y) <= 6.25) image[x, y] = 0;
            return image;
        }

        [Fact]
        public async Task LegacyOfflineGridCalibrationOfAnImageFileGivesTheGridScale()
        {
            var cameras = new[] { CameraInfoDto.CreateCenteredCameraInfo("cam0", new Size2I(64, 48)) };
            // The grid is 4 x 3 points, 2 mm apart.
            var settings = new CalibrationSettingsDto(new CalibrationGridInfoDto(false, true, false, new Size2I(4, 3), 2, "mm"), false, 0);
            var service = await _f.Mediator.Send(new CreateOfflineGridCalibrationServiceLegacy(cameras, settings,
                new IComputedCameraModel[] { new ComputedCameraModel(Model("cam0", 64, 48, 100)) }));
            // Before any grid has been detected, computing calibrations throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => service.ComputeAndGetCalibrations());

            var path = Path.Combine(_f.DataFolder, "legacy-grid.png");
            // i % 4 gives the column and i / 4 the row, so the 12 dots sit at x = 14, 26, 38, 50
            // and y = 12, 24, 36: a 4 x 3 grid with 12 px spacing.
            using (var image = Dots(64, 48, Enumerable.Range(0, 12).Select(i => new Point2D(14 + 12 * (i % 4), 12 + 12 * (i / 4)))))
                image.ToFile(path);
            var detected = await service.DetectFileGridsAsync(0, new[] { path });
            Assert.Equal((12, DetectedGridValidityType.Valid), (Assert.Single(detected.DetectedGrids).GridPoints.Count, detected.Validity));
            // Dots 12 px apart on a 2 mm grid: a pixel is 1/6 mm.
            await _f.Mediator.Send(new SaveComputedCalibrations2D("legacy-cal", service.ComputeAndGetCalibrations().Cast<IComputedCalibration2D>().ToArray()));
            // The pixel size is read back from the repository, so the check covers the saved
            // calibration and not only the service's result.
            Assert.Equal(2 / 12.0, _f.Container.GetInstance<IRepository<Calibration2D>>().Load("legacy-cal").GetAveragePixelSize(0), 6);

            using (var blank = Dots(64, 48, Array.Empty<Point2D>()))
                blank.ToFile(path);
            // With no dots in the image, detection throws ExtendedCalibrationFailedException
            // instead of returning an invalid result.
            await Assert.ThrowsAsync<ExtendedCalibrationFailedException>(() => service.DetectFileGridsAsync(0, new[] { path }));
        }

        [Fact]
        public async Task LegacySimpleCalibrationTakesThePixelSizeOfTheGivenAxis()
        {
            var service = await _f.Mediator.Send(new CreateSimpleCalibrationServiceLegacy(
                new[] { CameraInfoDto.CreateCenteredCameraInfo("cam0", new Size2I(64, 48)) },
                new IComputedCameraModel[] { new ComputedCameraModel(Model("cam0", 64, 48, 100)) }, "mm", 0));
            // Unlike the grid service, this service returns null before Calibrate instead of
            // throwing.
            Assert.Null(service.ComputeAndGetCalibrations());

            // The X axis runs from (10, 10) to (30, 10), with 0.5 units per pixel and world origin
            // (3, 4). The axis start is therefore expected to map to (3, 4), with an average pixel
            // size of 0.5.
            service.Calibrate(new[] { new SimpleCoordSystemInfo { PixelSize = 0.5, XAxis0Px = new Line2D(new Point2D(10, 10), new Point2D(30, 10)), WorldOrigin = new Point2D(3, 4) } });
            var mapper = ((ComputedCalibration2D)Assert.Single(service.ComputeAndGetCalibrations())).Calibration.ToMapper();
            var origin = mapper.ImageToWorld(new Point2D(10, 10));
            Assert.Equal((3.0, 4.0), (Math.Round(origin.X, 6), Math.Round(origin.Y, 6)));
            Assert.Equal(0.5, mapper.AveragePixelSize, 6);
            // An empty array of coordinate-system infos throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => service.Calibrate(Array.Empty<SimpleCoordSystemInfo>()));
        }

        [Fact]
        public async Task LegacyStandardGridCalibration3DIsLicensedAndFindsTheStereoBaselineBehindTheCheck()
        {
            // A 5x4 grid (10 mm) 150 mm before two 320x240 cameras (300 px focal length) 30 mm apart, in three tilted, shifted views.
            var folders = new[] { Path.Combine(_f.DataFolder, "leg0"), Path.Combine(_f.DataFolder, "leg1") };
            // Each view is a tilt in degrees and a shift along X in mm.
            var views = new[] { (-25.0, -10.0), (15.0, 0.0), (30.0, 10.0) };
            for (int c = 0; c < 2; c++)
            {
                Directory.CreateDirectory(folders[c]);
                for (int v = 0; v < views.Length; v++)
                {
                    double cos = Math.Cos(views[v].Item1 * Math.PI / 180), sin = Math.Sin(views[v].Item1 * Math.PI / 180);
                    using var image = Dots(320, 240, Enumerable.Range(0, 20).Select(i =>
                    {
                        // i / 5 gives the row, so rows lie at y = -15, -5, 5, 15 mm. Tilting the
                        // grid about the horizontal axis moves each row in depth: z = 150 + y
                        // sin(tilt).
                        double y = i / 5 * 10.0 - 15, z = 150 + y * sin;
                        // Pinhole projection with f = 300 and centre (160, 120). X = column * 10 -
                        // 20 + shift, minus 30 for the second camera, so that camera sees every
                        // point 30 mm further left. For example, view 1 (tilt 15, shift 0), camera
                        // 0, i = 0 gives z ≈ 146.12 and the dot lands near (118.9, 90.3).
                        return new Point2D(160 + 300 * (i % 5 * 10.0 - 20 + views[v].Item2 - 30 * c) / z, 120 + 300 * y * cos / z);
                    }));
                    image.ToFile(Path.Combine(folders[c], $"v{v}.png"));
                }
            }
            // One mask per folder, both matching every PNG file.
            var provider = _f.Container.GetInstance<IGridImagesProviderFactory>().Create(folders, new[] { new ImageMaskDto("*.png", 1), new ImageMaskDto("*.png", 1) });
            var stereo = new StereoCameraInfoDto(CameraInfoDto.CreateCenteredCameraInfo("lg-a", new Size2I(320, 240)), CameraInfoDto.CreateCenteredCameraInfo("lg-b", new Size2I(320, 240)));
            var grid = new CalibrationGridInfoDto(false, true, false, new Size2I(5, 4), 10, "mm");

            // The 3D licence is refused by the stand-in: the service behind the check is built as the handler builds it.
            await Assert.ThrowsAsync<NotSupportedException>(() => _f.Mediator.Send(new CreateStandardGridCalibrationService3DLegacy(provider, stereo, new CalibrationSettingsDto(grid, false, 0))));
            IGridCalibrationService3DLegacy service = new StandardGridCalibrationService3DLegacy(stereo, grid, provider, _f.Container.GetInstance<IImageRepository<Calibration3D>>());
            Assert.Null(service.ComputeAndGetCalibrations());
            // One detection call per view; each must report a valid grid.
            foreach (var _ in views)
                Assert.Equal(DetectedGridValidityType.Valid, (await service.DetectCameraGridsAsync(10, false, true)).Validity);

            Assert.True(service.HasEnoughDetectedGrids);
            var calibration = ((StandardCalibration3D)Assert.Single(service.ComputeAndGetCalibrations())).Calibration;
            // The pose translation should recover the 30 mm camera offset, with X near -30; the 2
            // mm window allows for detection noise.
            Assert.InRange(calibration.StereoPose.TVec3.X, -32, -28);
            service.RemoveDetectedGrids(new[] { true, false, true });
            Assert.Equal(2, service.ValidGridPositionCount);
        }

        [Fact]
        public async Task PartialGridCalibrationNeedsOpenCameras()
        {
            // The fixture has no open cameras, so creating the partial grid service throws.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _f.Mediator.Send(new CreatePartialGridCalibrationService2D(
                CameraInfoDto.CreateCenteredCameraInfo("cam0", new Size2I(64, 48)), new CalibrationGridInfoDto(false, true, false, new Size2I(4, 3), 2, "mm"))));
        }

        [Fact]
        public async Task ExistingCameraModelsAreFoundInTheModelFilesAndCalibrationsAndTakenOverForAnotherCamera()
        {
            var model = Model("cam-q", 640, 480, 500);
            await _f.Mediator.Send(new SaveComputedCameraModel("lens-a", new ComputedCameraModel(model)));
            // The same model saved inside a 2D calibration, so the lookup finds it in two sources.
            _f.Container.GetInstance<IRepository<Calibration2D>>().Save(new Calibration2D("q-cal", new[] { new MonoCalibration(model, new MonoCoordinates()) }, null));

            var found = Assert.Single(await _f.Mediator.Send(new GetExistingCameraModels(new List<(string, string)> { ("cam-q", "M1") })));
            // Models from the model database are listed before those from calibrations, and the
            // legacy query must give the same ids and sources.
            Assert.Equal(new[] { ("lens-a", CameraModelSourceDto.CameraModelDatabase), ("q-cal", CameraModelSourceDto.Calibration2D) }, found.Select(m => (m.Id, m.Source)));
            Assert.Equal(new Size2I(640, 480), found[0].Resolution);
            var legacy = Assert.Single(await _f.Mediator.Send(new GetExistingCameraModelsLegacy(new List<(string, string)> { ("cam-q", "M1") })));
            Assert.Equal(found.Select(m => (m.Id, m.Source)), legacy.Select(m => (m.Id, m.Source)));

            // Taking a database model over for another camera replaces its camera id but keeps its
            // focal length and resolution.
            var taken = (ComputedCameraModel)await _f.Mediator.Send(new GetCameraModelFromRepository("lens-a", "cam-z", CameraModelSourceDto.CameraModelDatabase));
            Assert.Equal(("cam-z", 500.0, new Size2I(640, 480)), (taken.CameraModel.CameraId, taken.CameraModel.Matrix.Fx, taken.FullImageSizePx));
            Assert.Equal("cam-q", ((ComputedCameraModel)await _f.Mediator.Send(new GetCameraModelFromRepository("q-cal", "cam-q", CameraModelSourceDto.Calibration2D))).CameraModel.CameraId);
            // From a 2D calibration, only a camera the calibration contains can be taken; any
            // other id throws ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => _f.Mediator.Send(new GetCameraModelFromRepository("q-cal", "cam-z", CameraModelSourceDto.Calibration2D)));
        }

        [Fact]
        public void ScaleValidationComparesTheGridAxisWithTheReferenceLength()
        {
            var calibration = new ComputedCalibration2D(new MonoCalibration(Model("cam0", 640, 480, 500), new MonoCoordinates { A = 0.1, E = 0.1 }));
            var axes = new[] { new CoordinateSystemPointsDto { ImagePt0Px = new Point2D(10, 10), ImagePtXPx = new Point2D(110, 10) } };
            // The axis is 100 px of 0.1 mm: 10 mm measured against 10.5 mm.
            Assert.Equal(1.05, _f.Container.GetInstance<IScaleValidationService>().Validate(calibration, axes, 0, 10.5).ScaleCompensationFactor, 6);
            // With no axis to measure, validation throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => _f.Container.GetInstance<IScaleValidationService>().Validate(calibration, Array.Empty<CoordinateSystemPointsDto>(), 0, 10.5));
        }

        [Fact]
        public void CylinderIsFittedToTheLargestClusterOfSurfacePoints()
        {
            var service = _f.Container.GetInstance<ICylinderDetectionService>();
            // Radius 20 around the X axis through (0, 0, 50), the side facing the cameras, and one far point.
            var points = Enumerable.Range(0, 49).Select(i => (x: i % 7 * 10.0 - 30, a: (i / 7 * 20.0 - 60) * Math.PI / 180))
                .Select(p => new Point3D(p.x, 20 * Math.Sin(p.a), 50 - 20 * Math.Cos(p.a))).Append(new Point3D(500, 0, 0)).ToArray();
            // Neighbours lie 10 mm apart along X and about 6.9 mm apart on the arc, while the far
            // point is about 471 mm from the nearest surface point, so only indices 0 to 48 are
            // expected.
            var cluster = service.GetLargestCluster(points, 15);
            Assert.Equal(Enumerable.Range(0, 49), cluster);

            var cylinder = service.DetectCylinder(cluster.Select(i => points[i]).ToArray(), null, out var error);
            Assert.Equal(CylinderDetectionError.Ok, error);
            Assert.Equal(20, cylinder.Radius, 3);
            Assert.Equal(1, Math.Abs(cylinder.ZAxis.X), 6);
            // P0 must lie on the axis (y 0, z 50); its X is not fixed by the fit, so it is not
            // checked.
            Assert.Equal((0.0, 50.0), (Math.Round(cylinder.P0.Y, 3), Math.Round(cylinder.P0.Z, 3)));
            // Five points are too few, whatever the second argument, and the error reports
            // TooFewPoints.
            Assert.Null(service.DetectCylinder(points.Take(5).ToArray(), 40, out error));
            Assert.Equal(CylinderDetectionError.TooFewPoints, error);

            using var image = new ImageB(64, 48);
            image.SetAll(255);
            // The black rectangle covers pixels x 20 to 39 and y 15 to 29, so its corners lie on
            // the pixel edges 19.5 / 39.5 and 14.5 / 29.5. Exactly four key points must fall
            // within 2 px of those corners.
            for (int y = 15; y < 30; y++)
                for (int x = 20; x < 40; x++)
                    image[x, y] = 0;
            Assert.Equal(4, service.DetectKeyPoints(image, 5).Count(p => Math.Min(Math.Abs(p.X - 19.5), Math.Abs(p.X - 39.5)) < 2 && Math.Min(Math.Abs(p.Y - 14.5), Math.Abs(p.Y - 29.5)) < 2));

            // Point i sits at ((i / 2 % 2) * 10, (i / 4) * 10), so indices 3, 5, 7 and 9 give (10,
            // 0), (0, 10), (10, 10) and (0, 20). Four points give two triangles, each built only
            // from cluster indices.
            var triangles = service.TriangulateCluster(new[] { 3, 5, 7, 9 }, Enumerable.Range(0, 10).Select(i => new Point2D(i / 2 % 2 * 10, i / 4 * 10)).ToArray());
            Assert.Equal(2, triangles.Length);
            Assert.All(triangles, t => Assert.Subset(new HashSet<int> { 3, 5, 7, 9 }, new HashSet<int> { t.IdxA, t.IdxB, t.IdxC }));
        }

        [Fact]
        public void CylinderGivesTheCalibrationsItsCoordinateSystem()
        {
            // Two identical 640 x 480 cameras; the second is translated -50 along X.
            var stereo = new StereoCalibration(Model("c-a", 640, 480, 500), Model("c-b", 640, 480, 500), RigidTransform3D.Translation(-50, 0, 0))
            { CoordinateSystem = new StereoCoordinateSystem { WorkingDistance = 300 } };
            var old = stereo.ToMapper();
            var mapper = new DisplayCoordinatesMapperWithOptions3D(JoinedStereoMapper.Create(CoordinateSystemOffset.Zero, new[] { stereo }), null, new CorrespondenceFinderOptions(15));
            // Axis along world X through (0, 5, 0), radius 20, X towards the surface point (0, 5, -20).
            var cylinder = new ParametricCylinderDto(new Point3D(3, 5, 0), UVector3D.UnitX, 20, 60, new Point3D(0, 5, -20));

            var result = (StandardCalibration3D)Assert.Single(_f.Container.GetInstance<ICylinderDetectionService>().GetCalibration(cylinder, new[] { new StandardCalibration3D(stereo) }, mapper));
            // Projects a point into both images through the old calibration, then triangulates it
            // with the new one, which gives the point's coordinates in the cylinder's system.
            Point3D InNew(Point3D world) => result.Calibration.ToMapper().TriangulateWorldPosition(old.WorldToImage(world, true).Value, old.WorldToImage(world, false).Value);
            // The axis point becomes the origin, the surface point 20 mm off the axis becomes +X
            // at radius 20, and a step of 10 along the axis becomes +Z.
            Assert.True(InNew(new Point3D(0, 5, 0)).DistanceTo(new Point3D(0, 0, 0)) < 1e-6);
            Assert.True(InNew(new Point3D(0, 5, -20)).DistanceTo(new Point3D(20, 0, 0)) < 1e-6);
            Assert.True(InNew(new Point3D(10, 5, 0)).DistanceTo(new Point3D(0, 0, 10)) < 1e-6);
        }

        [Fact]
        public async Task OpenMethodGivesItsConfigAndNoStereoAccessorFor2D()
        {
            // While no method is open, the config query gives null.
            Assert.Null(await _f.Mediator.Send(new GetOpenMethodConfig("cfg-m")));
            var app = _f.Container.GetInstance<IDomainApp>();
            // The method is closed in finally so that later tests on the shared fixture find no
            // method open.
            app.OpenMethod(MeasurementTests.SaveMethod(_f, "cfg-m", "cam0"));
            try
            {
                var config = Assert.IsType<Method2dConfigDto>(await _f.Mediator.Send(new GetOpenMethodConfig("cfg-m")));
                Assert.Equal(("cfg-m", "cfg-mCal", 0), (config.MethodName, config.CalibrationName, config.RecordedMeasurementCount));
                // A 2D method has no stereo camera accessor, so the query gives null.
                Assert.Null(await _f.Mediator.Send(new CreateStereoCameraAccessorForMethod("cfg-m")));
            }
            finally
            {
                app.CloseMethod();
            }
        }

        [Fact]
        public async Task ExportedMethodIsImportedIntoAnotherDataFolder()
        {
            await MethodsTests.SaveCalibration2D(_f, "exp-cal");
            await MethodsTests.CreateMethod2D(_f, "exp-m", "exp-cal");
            // The archive is written to its own temporary folder outside the fixture's data
            // folder.
            var archive = Path.Combine(Directory.CreateTempSubdirectory("privenex-export-").FullName, "exp-m.zip");
            await _f.Mediator.Send(new ExportMethod("exp-m", new string[0], new string[0], archive, false, new Progress()));

            // The second fixture is expected not to know the method before the import, and it is
            // disposed at the end of the test.
            using var other = new AppFixture();
            Assert.DoesNotContain("exp-m", await other.Mediator.Send(new GetAllExistingMethodNames(false)));
            await other.Mediator.Send(new ImportMethod(archive, new Progress()));
            Assert.Contains("exp-m", await other.Mediator.Send(new GetAllExistingMethodNames(false)));
            // The imported method still refers to its calibration by name.
            Assert.Equal("exp-cal", (await other.Mediator.Send(new GetRealtimeMethodFileInfo2D("exp-m"))).CalibrationName);
        }

        [Fact]
        public async Task MethodShortcutStartsTheProgramWithTheMethodFile()
        {
            var path = Path.Combine(_f.DataFolder, "m.lnk");
            await _f.Mediator.Send(new CreateMethodShortcut(path, "short-m", true));
            var link = File.ReadAllBytes(path);
            // A Windows shell link begins with its header size, 0x4C (76), stored little-endian,
            // so the first byte is 0x4C.
            Assert.Equal(0x4C, link[0]);
            var ext = _f.Container.GetInstance<IAppFilePaths>().Method3dFileExtension;
            // Shell link strings are stored as UTF-16, so the quoted method file name is searched
            // for as UTF-16 bytes. A match after byte 0 means the name appears in the link's data.
            Assert.True(link.AsSpan().IndexOf(System.Text.Encoding.Unicode.GetBytes($"\"short-m.{ext}\"")) > 0);
        }
    }
}
