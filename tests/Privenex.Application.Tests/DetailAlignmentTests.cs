/*
 * Aligns a detail camera to a scene camera from matched image features and saves the corrected
 * calibration. Two folder cameras replay synthetic views of the same random discs, one at 1 px/mm
 * and one at 2 px/mm, and a Calibration2D holds their camera models. The mediator handler refuses,
 * so the test opens the cameras through the camera group manager and builds
 * DetailCameraAlignmentService2D directly. It then matches the images, checks the outline found,
 * and saves through SaveCorrectedCalibration.
 */
using CameraLibrary.Common;
using CameraLibrary.Common.Devices;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Common.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using Xunit;

namespace Privenex.Application.Tests
{
    public class DetailAlignmentTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public DetailAlignmentTests(AppFixture fixture) => _f = fixture;

        [Fact]
        public async Task DetailCameraIsAlignedToTheSceneByMatchedFeaturesAndSaved()
        {
            // Random discs on a plane (1 mm = 1 scene px); the detail camera (twice the focal length) sees 120x90 mm from (60, 45) at 2 px/mm.
            var random = new Random(3);
            // The fixed seed makes every run draw the same discs: 400 of them over 240x180 mm,
            // with radii from 1 to 5 and grey from 0 to 199, always darker than the white
            // background.
            var discs = Enumerable.Range(0, 400).Select(_ => (x: random.NextDouble() * 240, y: random.NextDouble() * 180, r: 1 + random.NextDouble() * 4, g: (byte)random.Next(0, 200))).ToArray();
            // Pixel (x,y) sees plane point (x0 + x/scale, y0 + y/scale). The view is written to a
            // fresh temp folder, which is registered as a looping camera under the id.
            string Draw(string id, double scale, double x0, double y0)
            {
                var folder = Directory.CreateTempSubdirectory("privenex-" + id + "-").FullName;
                using var image = new ImageB(240, 180);
                image.SetAll(255);
                for (int y = 0; y < 180; y++)
                    for (int x = 0; x < 240; x++)
                        foreach (var d in discs)
                            if (Math.Pow(x0 + x / scale - d.x, 2) + Math.Pow(y0 + y / scale - d.y, 2) <= d.r * d.r) image[x, y] = d.g;
                image.ToFile(Path.Combine(folder, "view.bmp"));
                _f.Container.GetInstance<ICameraLibrary>().AddFolderCamera(id, folder, "*.bmp", CameraImagesPlayStyle.Loop, 0);
                return id;
            }
            var ids = new[] { Draw("dscene", 1, 0, 0), Draw("ddetail", 2, 60, 45) };
            var repository = _f.Container.GetInstance<IImageRepository<Calibration2D>>();
            // Focal lengths of 100 and 200 px with the principal point at the centre (120,90); the
            // detail model's doubled focal length matches its doubled drawing scale.
            repository.Save(new Calibration2D("detail-cal", ids.Select((id, i) => new MonoCalibration(
                new SingleCameraModel(id, new Size2I(240, 180), new CameraMatrix(100 * (i + 1), 100 * (i + 1), 120, 90)), new MonoCoordinates())).ToArray()));

            // The handler needs the domain app's camera manager, which only a real-time licence lets in: refused here.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _f.Mediator.Send(new CreateDetailCameraAlignmentService2D("detail-cal")));
            // Behind it: the cameras opened as the domain app opens them, the service built as the handler builds it.
            var cameras = _f.Container.GetInstance<ICameraGroupManagerFactory>().Create(ids);
            await cameras.OpenCameras(false, false);
            cameras.StartCameras();
            // Waits at most 100 × 20 ms = 2 s for the first frames of the started cameras.
            for (int i = 0; i < 100 && cameras.GetLastImages() == null; i++)
                await Task.Delay(20);
            var calibration = repository.Load("detail-cal");
            calibration.ChangeScaleCompensationFactor(1);
            var service = new DetailCameraAlignmentService2D(cameras, calibration);

            var options = new DetailCameraAlignmentOptionsDto { DownscaleFactor = service.EstimateDownscaleFactor(0), MaxReProjectionErrorPx = 2 };
            // The estimated factor is 2, the ratio of the two focal lengths (200/100).
            Assert.Equal(2, options.DownscaleFactor, 6);
            var result = await service.MatchCameraImagesAsync(0, options, new Progress<int>());
            cameras.StopCameras();

            // Entry 0 is the scene camera passed as index 0, so it carries no match.
            Assert.Null(result.MatchInfos[0]);
            Assert.True(result.MatchInfos[1].InlierMask.Count(o => o) >= 10);
            // The detail image's outline in the scene image: (60, 45) to (180, 135).
            Assert.Equal(4, result.MatchInfos[1].SceneCameraPolygonPx.Count(p => p is { X: > 58 and < 182, Y: > 43 and < 137 }));
            await _f.Mediator.Send(new SaveCorrectedCalibration("detail-cal", result.Calibrations));
            var saved = _f.Container.GetInstance<IRepository<Calibration2D>>().Load("detail-cal").MonoCalibrations[1].ToMapper().PlaneMapper;
            Assert.Equal(0.5, saved.AveragePixelSize, 1);
            // The detail image's far corner (240,180) must map near plane point (60 + 240/2, 45 +
            // 180/2) = (180,135).
            var corner = saved.ImagePxToWorld(new Point2D(240, 180));
            Assert.InRange(corner.X, 178, 182);
            Assert.InRange(corner.Y, 133, 137);
            // Manual alignment takes one scene and one detail mark per detail camera.
            var marks = new[] { new CoordinateSystemPointsDto { ImagePt0Px = new Point2D(60, 45), ImagePtXPx = new Point2D(100, 45) } };
            // One scene mark with no detail marks throws ArgumentException.
            Assert.Throws<ArgumentException>(() => service.AlignDetailCamerasManually(0, marks, Array.Empty<CoordinateSystemPointsDto>()));
        }
    }
}
