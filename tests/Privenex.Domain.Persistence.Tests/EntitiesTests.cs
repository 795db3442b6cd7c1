/*
 * Checks that the file repositories save and load entities and keep their image files, getting
 * each repository from a shared PersistenceFixture. xUnit gives every test in the class the same
 * fixture, so folders and saved entities carry over between tests. The tests therefore use
 * distinct entity names, and the move test moves the camera models back at its end.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalriNor.Types.Grid;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Privenex.Domain.Scripts;
using Xunit;

namespace Privenex.Domain.Persistence.Tests
{
    public class EntitiesTests : IClassFixture<PersistenceFixture>
    {
        private readonly PersistenceFixture _f;

        public EntitiesTests(PersistenceFixture fixture) => _f = fixture;

        [Fact]
        public void CalibrationsSaveAndLoadWithTheirImages()
        {
            // Both calibration kinds come from repositories that also handle images.
            var calibrations2d = _f.Get<IImageRepository<Calibration2D>>();
            var calibrations3d = _f.Get<IImageRepository<Calibration3D>>();
            calibrations2d.Save(TestData.Calibration2D("A"));
            calibrations3d.Save(TestData.Calibration3D("B"));
            // Two blank 64 x 48 images, one with the B_ prefix and one with X_, show that
            // ClearImages removes only the matching prefix.
            calibrations3d.SaveImage(ImageB.CreateFromArray(new byte[64 * 48], 64, 48), "B_cam0.png");
            calibrations3d.SaveImage(ImageB.CreateFromArray(new byte[64 * 48], 64, 48), "X_cam0.png");

            Assert.Equal(1, calibrations2d.Load("A").CameraOrPairCount);
            Assert.Equal("cam1", calibrations3d.Load("B").StereoCalibrations[0].CameraId1);
            // The generic repository lookup gives the very same object as the image repository for
            // Calibration3D.
            Assert.Same(calibrations3d, _f.Get<IRepository<Calibration3D>>());
            calibrations3d.ClearImages("B_");
            Assert.Equal(new[] { "X_cam0.png" }, Directory.GetFiles(calibrations3d.ImagesFolder).Select(Path.GetFileName));
        }

        [Fact]
        public async Task CameraModelsSaveLoadAndImportAFolder()
        {
            var models = _f.Get<ICameraModelRepository>();
            models.Save(new CameraModelEntity("M1", TestData.Camera("cam7")));
            Assert.Equal("cam7", models.Load("M1").CameraModel.CameraId);

            // The import folder gets a copy of M1's file named M2.camModel, and the import takes
            // the name M2 from the file name.
            var importFolder = Directory.CreateDirectory(Path.Combine(_f.DataFolder, "import")).FullName;
            File.Copy(models.GetEntityFilePath("M1"), Path.Combine(importFolder, "M2.camModel"));
            await models.ImportFromDirectoryPath(importFolder);
            Assert.Equal(new[] { "M1", "M2" }, models.FindAll().OrderBy(n => n));
            Assert.Equal("cam7", models.Load("M2").CameraModel.CameraId);
            // A folder that doesn't exist makes the import throw DirectoryNotFoundException.
            await Assert.ThrowsAsync<DirectoryNotFoundException>(() => models.ImportFromDirectoryPath(Path.Combine(importFolder, "missing")));
        }

        [Fact]
        public void MovingTheCameraModelsMovesTheirGridImages()
        {
            var models = _f.Get<ICameraModelRepository>();
            models.SaveImage(ImageB.CreateFromArray(new byte[64 * 48], 64, 48), "G_cam0.png");
            var newDataFolder = Path.Combine(_f.DataFolder, "moved-models");

            // Moving puts ImagesFolder under the new folder and carries G_cam0.png along.
            models.MoveRepository(newDataFolder);
            Assert.StartsWith(newDataFolder, models.ImagesFolder);
            Assert.True(File.Exists(Path.Combine(models.ImagesFolder, "G_cam0.png")));
            // Moved back so later tests in the shared fixture find the models in DataFolder.
            models.MoveRepository(_f.DataFolder);
        }

        [Fact]
        public void CustomValueScriptsSaveAndImport()
        {
            var scripts = _f.Get<ICustomValueScriptRepository>();
            scripts.Save(new CustomValueScriptEntity("S1", "return 1;"));
            Assert.Equal("return 1;", scripts.Load("S1").Code);

            var importFile = Path.Combine(Directory.CreateDirectory(Path.Combine(_f.DataFolder, "import-script")).FullName, "S2.script");
            File.Copy(scripts.GetEntityFilePath("S1"), importFile);
            // The import names the entity S2 after the file and keeps its code.
            scripts.Import(importFile);
            Assert.Equal("S2", scripts.Load("S2").Id);
            Assert.Equal("return 1;", scripts.Load("S2").Code);
        }
    }
}
