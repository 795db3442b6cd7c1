/*
 * Checks rod calibration on a live camera: a folder camera loops a synthetic image of white
 * stripes, and the camera group is opened and started. A Calibration2D whose world scale is 2% too
 * large is saved to the repository. RodSystemCalibrationService detects a round-type bar, computes
 * a correcting transform and writes it into the same calibration object, which is then saved and
 * reloaded. CalibrationBarDetectionService is run on the same cameras and calibration and must
 * find the same stripes.
 */
using CameraLibrary.Common;
using CameraLibrary.Common.Devices;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Common.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using Xunit;

namespace Privenex.Application.Tests
{
    public class RodAndBarCalibrationTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public RodAndBarCalibrationTests(AppFixture fixture) => _f = fixture;

        [Fact]
        public async Task RodCalibrationFitsTheStripesOfARunningCameraAndTheBarCheckFindsThem()
        {
            // A camera over a rod: a band (rows 20-39) with white stripes 10 px wide every 20 px, 1 px = 1 mm.
            var folder = Directory.CreateTempSubdirectory("privenex-rod-").FullName;
            using (var image = new ImageB(200, 60, true))
            {
                // x / 10 % 2 alternates every 10 px: x = 0 to 9 are white, 10 to 19 black, 20 to
                // 29 white, so white stripes start 20 px apart, inside rows 20 to 39 only.
                for (int y = 20; y < 40; y++)
                    for (int x = 0; x < 200; x++)
                        image[x, y] = (byte)(x / 10 % 2 == 0 ? 255 : 0);
                image.ToFile(Path.Combine(folder, "rod.bmp"));
            }
            // Registers a camera named "rod0" that loops the files matching *.bmp in the folder;
            // the group below is created by that name.
            _f.Container.GetInstance<ICameraLibrary>().AddFolderCamera("rod0", folder, "*.bmp", CameraImagesPlayStyle.Loop, 0);
            // The camera group as the domain app opens it behind its real-time licence check.
            var cameras = _f.Container.GetInstance<ICameraGroupManagerFactory>().Create(new[] { "rod0" });
            await cameras.OpenCameras(false, false);
            cameras.StartCameras();
            // Waits up to 100 times at 20 ms for a first image, since detection works on the
            // group's last images.
            for (int i = 0; i < 100 && cameras.GetLastImages() == null; i++)
                await Task.Delay(20);
            var calibration = new Calibration2D("rod-cal", new[] { new MonoCalibration(
                new SingleCameraModel("rod0", new Size2I(200, 60), new CameraMatrix(100, 100, 100, 30)), new MonoCoordinates { WorldScale = 1.02 }) });
            var repository = _f.Container.GetInstance<IImageRepository<Calibration2D>>();
            repository.Save(calibration);
            // The bar's 20 is the 20 mm pitch that the detected stripes are matched against.
            var bar = new CalibrationBarDto(CalibrationBarTypeDto.Round, 20, 0, null);

            var rod = new RodSystemCalibrationService(cameras, calibration, repository);
            var result = rod.TryDetectAndComputeTransform(bar, 0.5);

            Assert.Equal(DetectionFailureReason.None, result.ReasonOfFailure);
            var detected = Assert.Single(result.DetectedBars);
            // The stripes are expected to be found as nine consecutive ordinal indices, 0 to 8.
            Assert.Equal(Enumerable.Range(0, 9), detected.OrdinalIndices);
            Assert.False(result.MaxErrorExceeded);
            // The world RMSE of the fit must be below 0.1, with one entry for the one camera.
            Assert.True(result.WorldRmse.Single() < 0.1);
            Assert.Equal(9, new CalibrationBarDetectionService(cameras, calibration, repository).TryDetect(bar).Single().OrdinalIndices.Count);

            // Applied, the correction puts the stripes (20.4 mm apart by the 2% too large scale) on the bar's 20 mm pitch, and is saved.
            rod.ApplyAndGetCalibration();
            // The mapper is built from the calibration object that was just changed, so it
            // reflects the applied correction.
            var mapper = calibration.MonoCalibrations[0].ToMapper();
            // Stripe centers at x = 5 and x = 25 are 20 px apart; with the 1.02 scale that would
            // be 20.4 mm, and after the correction the distance must be 20 to two decimal places.
            Assert.Equal(20, mapper.ImageToWorld(new Point2D(25, 30)).DistanceTo(mapper.ImageToWorld(new Point2D(5, 30))), 2);
            repository.Save(calibration);
            var saved = repository.Load("rod-cal").MonoCalibrations[0].ToMapper();
            // The reloaded calibration must map the same image point to the same world point
            // within nine decimal places, so the correction survives the round trip through
            // storage.
            Assert.Equal(mapper.ImageToWorld(new Point2D(25, 30)).DistanceTo(saved.ImageToWorld(new Point2D(25, 30))), 0, 9);
            cameras.StopCameras();
        }
    }
}
