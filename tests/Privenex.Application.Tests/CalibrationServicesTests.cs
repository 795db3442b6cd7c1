/*
 * Runs the calibration services on images and grid points that the tests compute themselves, so
 * each expected scale, focal length and baseline follows from the drawing arithmetic.
 * DrawGridImage writes a dot grid into the fixture's data folder, which the offline, detection and
 * folder-provider tests read back. The stereo test projects a grid into two camera folders by
 * pinhole arithmetic. The camera-model test feeds projected points directly, with no image. Saved
 * results are read back through the fixture's mediator and repositories.
 */
using GalriNor.Common.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>Calibration computation services over images the test draws, on the container of <see cref="AppFixture"/>.</summary>
    public class CalibrationServicesTests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// Holds the fixture, whose container, mediator and data folder are shared by the tests of
        /// this class.
        /// </summary>
        private readonly AppFixture _f;

        public CalibrationServicesTests(AppFixture fixture) => _f = fixture;

        /// <summary>
        /// One centred 64x48 camera, the same size as the images DrawGridImage writes.
        /// </summary>
        private static readonly CameraInfoDto[] Cameras = { CameraInfoDto.CreateCenteredCameraInfo("cam0", new Size2I(64, 48)) };

        /// <summary>
        /// The grid is 4x3 points with a spacing of 2 in mm, which matches the dot layout
        /// DrawGridImage draws.
        /// </summary>
        private static CalibrationSettingsDto Settings() =>
            new(new CalibrationGridInfoDto(false, true, false, new Size2I(4, 3), 2, "mm"), false, 0) { MaxUndistortionErrorPx = 1 };

        /// <summary>A white 64x48 image, with a 4x3 grid of dark dots 12 px apart from (14,12) unless blank.</summary>
        private string DrawGridImage(string name, bool blank = false)
        {
            // The image is filled white with SetAll(255), and the dots are then set to 0.
            using var image = new ImageB(64, 48);
            image.SetAll(255);
            // For a blank image the outer loop never starts, so the image stays all white.
            for (int gy = 0; gy < 3 && !blank; gy++)
                for (int gx = 0; gx < 4; gx++)
                    for (int dy = -2; dy <= 2; dy++)
                        for (int dx = -2; dx <= 2; dx++)
                            if (dx * dx + dy * dy <= 5) image[14 + 12 * gx + dx, 12 + 12 * gy + dy] = 0;
            // The name may contain a subfolder, as in "short0/v0.png", and that folder must
            // already exist.
            var path = Path.Combine(_f.DataFolder, name);
            image.ToFile(path);
            return path;
        }

        [Fact]
        public async Task OfflineGridCalibrationOfImageFilesIsSavedWithTheGridScale()
        {
            IOfflineGridCalibrationService service = new OfflineGridCalibrationService(Cameras, Settings());
            var detected = await service.DetectFileGridsAsync(0, new[] { DrawGridImage("grid.png") });
            // One image gives one detected grid of 12 points, which is 4x3.
            Assert.Equal((12, DetectedGridValidityType.Valid), (Assert.Single(detected.DetectedGrids).GridPoints.Count, detected.Validity));

            await _f.Mediator.Send(new SaveComputedCalibrations2D("grid-cal", service.ComputeAndGetCalibrations().Cast<IComputedCalibration2D>().ToArray()));
            // Dots 12 px apart on a 2 mm grid: a pixel is 1/6 mm.
            var saved = _f.Container.GetInstance<IRepository<Calibration2D>>().Load("grid-cal");
            // The dots are 12 px apart on a 2 mm grid, so the pixel size is 2/12 ≈ 0.166667 mm,
            // checked to 6 decimals.
            Assert.Equal(2 / 12.0, saved.GetAveragePixelSize(0), 6);
        }

        [Fact]
        public async Task StandardGridCalibration3DOfImageFoldersFindsTheStereoBaseline()
        {
            // A 5x4 grid (10 mm) 150 mm before two 320x240 cameras (300 px focal length) 30 mm apart, in three tilted, shifted views.
            var folders = new[] { Path.Combine(_f.DataFolder, "st0"), Path.Combine(_f.DataFolder, "st1") };
            // Each view is a pair: a tilt in degrees about the x axis, then a shift of the grid
            // along x in mm.
            var views = new[] { (-25.0, -10.0), (15.0, 0.0), (30.0, 10.0) };
            for (int c = 0; c < 2; c++)
            {
                Directory.CreateDirectory(folders[c]);
                for (int v = 0; v < views.Length; v++)
                {
                    using var image = new ImageB(320, 240);
                    image.SetAll(255);
                    // Cosine and sine of the view's tilt. The grid rows are rotated toward the
                    // camera by this angle.
                    double cos = Math.Cos(views[v].Item1 * Math.PI / 180), sin = Math.Sin(views[v].Item1 * Math.PI / 180);
                    for (int i = 0; i < 20; i++)
                    {
                        // Row i/5 sits at y of -15, -5, 5 or 15 mm, and the tilt moves it in
                        // depth. For the view at 15°, row 0 has z = 150 - 15·sin15° ≈ 146.12.
                        double y = i / 5 * 10.0 - 15, z = 150 + y * sin;
                        // Camera 1 sees every point 30 mm further to the left. For the view at
                        // 15°, camera 0, point 0 has x = -20 and lands at u ≈ 160 - 6000/146.12 ≈
                        // 118.94 and w ≈ 120 - 300·14.49/146.12 ≈ 90.25.
                        double u = 160 + 300 * (i % 5 * 10.0 - 20 + views[v].Item2 - 30 * c) / z, w = 120 + 300 * y * cos / z;
                        for (int py = (int)w - 3; py <= (int)w + 3; py++)
                            for (int px = (int)u - 3; px <= (int)u + 3; px++)
                                if ((px - u) * (px - u) + (py - w) * (py - w) <= 6.25) image[px, py] = 0;
                    }
                    image.ToFile(Path.Combine(folders[c], $"v{v}.png"));
                }
            }

            // Both cameras read every png in their own folder, so each folder's three views are
            // offered as pairs.
            var provider = _f.Container.GetInstance<IGridImagesProviderFactory>().Create(folders, new[] { new ImageMaskDto("*.png", 1), new ImageMaskDto("*.png", 1) });
            var stereo = new StereoCameraInfoDto(CameraInfoDto.CreateCenteredCameraInfo("st-a", new Size2I(320, 240)), CameraInfoDto.CreateCenteredCameraInfo("st-b", new Size2I(320, 240)));
            // Creating the service is licensed (CreateStandardGridCalibrationService3D): the service behind that check is built as its handler builds it.
            var service = new StandardGridCalibrationService3D(stereo, new CalibrationGridInfoDto(false, true, false, new Size2I(5, 4), 10, "mm"), provider,
                _f.Container.GetInstance<IImageRepository<Calibration3D>>());
            // Detection runs once per drawn view, and each run must be rated valid.
            foreach (var _ in views)
                Assert.Equal(DetectedGridValidityType.Valid, (await service.DetectCameraGridsAsync(2, false, true)).Validity);

            Assert.True(service.HasEnoughDetectedGrids);
            var calibration = ((StandardCalibration3D)service.ComputeAndGetCalibration()).Calibration;
            // Drawn dots are found to a fraction of a pixel: baseline and focal length to a few percent.
            Assert.InRange(calibration.StereoPose.TVec3.X, -32, -28);
            // The points were projected with a 300 px focal length, so Fx must come out between
            // 290 and 310.
            Assert.InRange(calibration.CameraModel0.Matrix.Fx, 290, 310);
        }

        [Fact]
        public void FolderProviderStopsAtTheEndOfTheShortestCameraFolder()
        {
            // Two camera folders are created in the data folder, and DrawGridImage writes into
            // them by relative name.
            var folders = new[] { "short0", "short1" }.Select(name => Directory.CreateDirectory(Path.Combine(_f.DataFolder, name)).FullName).ToArray();
            // Folder short0 gets two images and short1 gets one.
            foreach (var name in new[] { "short0/v0.png", "short0/v1.png", "short1/v0.png" })
                DrawGridImage(name);

            var provider = _f.Container.GetInstance<IGridImagesProviderFactory>().Create(folders, new[] { new ImageMaskDto("*.png", 1), new ImageMaskDto("*.png", 1) });
            // The first pair is taken and disposed. short1 has no second image, so no further pair
            // remains.
            using (provider.GetNext()) { }
            Assert.False(provider.HasNext);
        }

        [Fact]
        public async Task CameraModelComputedFromTiltedGridViewsIsSaved()
        {
            // Views of a 5x4 grid (10 mm) tilted by -20, 0 and 20 degrees, 200 mm before a 500 px pinhole.
            DetectedGridDto View(double tiltDeg)
            {
                // Grid positions are column (i % 5) and row (i / 5): 20 points of a 5x4 grid.
                var positions = Enumerable.Range(0, 20).Select(i => new Point2I(i % 5, i / 5)).ToArray();
                double c = Math.Cos(tiltDeg * Math.PI / 180), s = Math.Sin(tiltDeg * Math.PI / 180);
                // World points in mm are centred on the grid, tilted about x, and placed 200 mm
                // from the camera.
                var points = positions.Select(p => (x: p.X * 10.0 - 20, y: (p.Y * 10.0 - 15) * c, z: 200 + (p.Y * 10.0 - 15) * s))
                    .Select(w => new Point2D(320 + 500 * w.x / w.z, 240 + 500 * w.y / w.z)).ToArray();
                return new DetectedGridDto(points, positions, 0);
            }

            var service = _f.Container.GetInstance<ICameraModelCalibrationService>();
            var camera = CameraInfoDto.CreateCenteredCameraInfo("cam-m", new Size2I(640, 480));
            var grid = new CalibrationGridInfoDto(false, true, false, new Size2I(5, 4), 10, "mm");
            // A single view is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => service.Compute(new[] { View(0) }, camera, grid, new Size2I(640, 480), false));
            var model = service.Compute(new[] { View(-20), View(0), View(20) }, camera, grid, new Size2I(640, 480), false);
            // The points are exact projections, so the reprojection error stays below 0.01 px.
            Assert.True(model.RmsReprojectionErrorPx < 0.01);

            await _f.Mediator.Send(new SaveComputedCameraModel("computed", model));
            var info = Assert.Single((await _f.Mediator.Send(new GetAllCameraModelFileInfos())).OfType<CameraModelFileInfoDto>(), m => m.Name == "computed");
            // The saved model reports the 500 px focal length used in the projection.
            Assert.Equal(500, info.FocalLengthPx);
        }

        [Fact]
        public async Task GridDetectionServiceFindsTheGridPoseAndRatesAMissingGridNotDetected()
        {
            var service = _f.Container.GetInstance<IGridDetectionService>();
            // The grid drawn in DrawGridImage is found with all 12 points. The third argument is
            // passed as null.
            var (grid, result) = await service.TryDetectAsync(DrawGridImage("detect.png"), Settings().GridInfo, null, CancellationToken.None);
            Assert.Equal((MarkerDetectionResultDto.Ok, 12), (result, grid.GridPoints.Count));
            // A successful detection also gives the grid's angle about x.
            Assert.NotNull(grid.AngleXDeg);
            // An all-white image gives NotFound.
            Assert.Equal(MarkerDetectionResultDto.NotFound, (await service.TryDetectAsync(DrawGridImage("none.png", true), Settings().GridInfo, null, CancellationToken.None)).detectionResult);
            // Judged with only a previous grid set in its parameters, the grid is rated
            // InvalidNotDetected.
            Assert.Equal(DetectedGridValidityType.InvalidNotDetected, service.EvaluateDetectedGridValidity(new GridValidityEvaluationParams { PreviousDetectedGrid = grid }));
        }

        [Fact]
        public async Task OfflineGridCalibrationRefusesAnImageWithoutGridOrOfWrongCount()
        {
            var service = new OfflineGridCalibrationService(Cameras, Settings());
            // A blank image makes detection throw, and the detection results carried by the
            // exception include NotFound.
            var failed = await Assert.ThrowsAsync<ExtendedCalibrationFailedException>(() => service.DetectFileGridsAsync(0, new[] { DrawGridImage("blank.png", true) }));
            Assert.Contains(MarkerDetectionResultDto.NotFound, failed.DetectionResults);
            // An empty file list is refused with InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.DetectFileGridsAsync(0, Array.Empty<string>()));
        }
    }
}
