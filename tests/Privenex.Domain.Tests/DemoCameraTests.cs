using CameraLibrary.Common.Devices;
using CameraLibrary.Common.ImageSource;
using GalriNor.Types.Grid;
using Privenex.Domain.Cameras;
using Xunit;

namespace Privenex.Domain.Tests;

public class DemoCameraTests
{
    [Fact]
    public async Task DemoCameraPlaysTheImagesOfItsFolderInOrder()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        for (byte i = 1; i <= 3; i++)
        {
            using var image = new ImageB(4, 3, true);
            image[0, 0] = i;
            ImageFile.WritePgm(Path.Combine(folder, $"img{i}.pgm"), image);
        }
        var demo = new DemoCamera("demo", folder, "*.pgm", CameraImagesPlayStyle.Once, 0);
        // The camera library and the manager factory as the domain registry joins them.
        var container = new StructureMap.Container(new DomainRegistry());
        var library = container.GetInstance<CameraLibrary.Common.ICameraLibrary>();
        library.AddFolderCamera(demo.Id, demo.ImageFolder, demo.ImageFileMask, demo.PlayStyle, demo.CachedImageCount);

        var factory = container.GetInstance<ICameraGroupManagerFactory>();
        var manager = factory.Create(new[] { demo.Id });
        var played = new List<byte>();
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        manager.NewImage += (_, e) => { played.Add(e.Images[0].Image[0, 0]); if (played.Count == 3) done.TrySetResult(); };
        await manager.OpenCameras(false, false);
        manager.SetFps(1000);
        manager.StartCameras();
        await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
        manager.StopCameras();
        manager.Release();

        Assert.Equal(new byte[] { 1, 2, 3 }, played);
        Assert.Throws<InvalidOperationException>(() => factory.Create(new[] { "none" }));
    }
}
