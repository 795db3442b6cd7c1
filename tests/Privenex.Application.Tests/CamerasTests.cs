/*
 * Works with demo cameras, camera state queries and image-folder reading through the fixture's
 * mediator. WriteImageFolder writes a small folder of bitmaps whose first pixel tells their order.
 * AddDemoCamera stores a demo camera, checks that enumeration leaves it unlisted, and then adds it
 * to the camera library directly. Requests the licence manager refuses are asserted as refusals,
 * and the same state is then set through repositories instead.
 */
using CameraLibrary.Common;
using CameraLibrary.Common.Devices;
using GalriNor.Common.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using Xunit;

namespace Privenex.Application.Tests
{
    public class CamerasTests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// Holds the shared fixture, whose container and mediator every test here uses.
        /// </summary>
        private readonly AppFixture _f;

        public CamerasTests(AppFixture fixture) => _f = fixture;

        /// <summary>
        /// A shorthand for the fixture's mediator.
        /// </summary>
        private IMediator M => _f.Mediator;

        /// <summary>A folder of three 4x3 grey images whose first pixel is 1, 2, 3.</summary>
        internal static string WriteImageFolder()
        {
            // Each call creates a new temporary folder, which lies outside the fixture's data
            // folder.
            var folder = Directory.CreateTempSubdirectory("privenex-demo-").FullName;
            for (byte i = 1; i <= 3; i++)
            {
                using var image = new ImageB(4, 3, true);
                // Only the first pixel differs between the images, which lets a test tell which
                // file it loaded.
                image[0, 0] = i;
                image.ToFile(Path.Combine(folder, $"img{i}.bmp"));
            }
            return folder;
        }

        /// <summary>
        /// The demo camera as AddDemoCamera and EnumerateCameras register it behind their licence checks:
        /// stored in the repository and added to the camera library.
        /// </summary>
        internal static async Task AddDemoCamera(AppFixture f, string id, string folder)
        {
            // The camera loops over the folder's .bmp files, with 0 passed as its cached image
            // count.
            var demo = new DemoCamera(id, folder, "*.bmp", CameraImagesPlayStyle.Loop, 0);
            f.Container.GetInstance<IRepository<DemoCamera>>().Save(demo);
            // Under the licence stand-in enumeration stops at its check: the stored camera is not listed.
            await f.Mediator.Send(new EnumerateCameras());
            Assert.DoesNotContain(id, await f.Mediator.Send(new GetConnectedCameraIds(false)));
            // The stored fields are passed to the camera library, so the camera is now listed as
            // connected.
            f.Container.GetInstance<ICameraLibrary>().AddFolderCamera(demo.Id, demo.ImageFolder, demo.ImageFileMask, demo.PlayStyle, demo.CachedImageCount);
        }

        [Fact]
        public async Task DemoCameraIsRefusedByTheLicenceStoredListedAndRemoved()
        {
            var folder = WriteImageFolder();
            // The request DTO asks for ThereAndBackAgain, but the request itself is refused.
            var dto = new DemoCameraDto { UniqueCameraId = "demo0", ImageFolder = folder, ImageFileMask = "*.bmp", PlayStyle = CameraImagesPlayStyleDto.ThereAndBackAgain };
            // The licence stand-in grants no real-time measurement: adding through the request is refused.
            await Assert.ThrowsAsync<NotSupportedException>(() => M.Send(new AddDemoCamera(dto)));
            Assert.DoesNotContain(await M.Send(new GetAllDemoCameras()), d => d.UniqueCameraId == "demo0");

            // Saved with BackAndForth, which the query reports back as ThereAndBackAgain.
            _f.Container.GetInstance<IRepository<DemoCamera>>().Save(new DemoCamera("demo0", folder, "*.bmp", CameraImagesPlayStyle.BackAndForth, 0));
            var listed = Assert.Single(await M.Send(new GetAllDemoCameras()), d => d.UniqueCameraId == "demo0");
            Assert.Equal((folder, CameraImagesPlayStyleDto.ThereAndBackAgain), (listed.ImageFolder, listed.PlayStyle));
            await M.Send(new RemoveDemoCamera("demo0"));
            Assert.DoesNotContain(await M.Send(new GetAllDemoCameras()), d => d.UniqueCameraId == "demo0");
        }

        [Fact]
        public async Task ListedDemoCameraIsRefusedToOpenAndNothingRunsWithoutAnOpenGroup()
        {
            await AddDemoCamera(_f, "demo1", WriteImageFolder());
            // Once AddDemoCamera has added the camera to the library, it is listed with the flag
            // false but not with the flag true.
            Assert.Contains("demo1", await M.Send(new GetConnectedCameraIds(false)));
            Assert.DoesNotContain("demo1", await M.Send(new GetConnectedCameraIds(true)));

            // The domain app keeps a camera group only under a real-time licence, which the stand-in refuses.
            await Assert.ThrowsAsync<NotSupportedException>(() => M.Send(new OpenCameras(new[] { "demo1" })));
            // No camera is open after the refused open, so the state queries report nothing.
            Assert.False(await M.Send(new IsCameraOpen()));
            Assert.False(await M.Send(new IsThermalCameraOpen()));
            Assert.Null(await M.Send(new GetLastCameraImages(false, "demo1")));
            // Starting cameras is refused while no camera group is open.
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new StartCameras()));
        }

        [Fact]
        public async Task ImageFolderMaskAndImageFileAreRead()
        {
            var folder = WriteImageFolder();
            var mask = await M.Send(new DetectImageMaskForDirectory(folder));
            // The folder's three .bmp files give the mask *.bmp, seen 3 times.
            Assert.Equal(("*.bmp", 3), (mask.ImageMask, mask.NumberOfOccurrences));

            using var image = await M.Send(new LoadImageFromFile(Path.Combine(folder, "img2.bmp")));
            // img2.bmp is 4x3 with a first pixel of 2, as WriteImageFolder wrote it.
            Assert.Equal((4, 3, (byte)2), (image.Width, image.Height, image[0, 0]));
            // A file that does not exist throws FileNotFoundException.
            await Assert.ThrowsAsync<FileNotFoundException>(() => M.Send(new LoadImageFromFile(Path.Combine(folder, "none.bmp"))));
        }
    }
}
