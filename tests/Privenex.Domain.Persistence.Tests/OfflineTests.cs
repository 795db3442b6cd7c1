/*
 * Tests the offline method repositories, and the migration of old-format records, on the fixture's
 * temporary data folder. An old-format record is built by hand as a record folder holding a camera
 * subfolder with one image and no record file. The migration service then turns that folder into a
 * record that the record repository lists, loads, renames and removes. The second test covers
 * result folders, renaming an offline method, and moving the whole repository to another folder.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Privenex.Domain.Repositories.Services;
using Xunit;

namespace Privenex.Domain.Persistence.Tests
{
    public class OfflineMethodsTests : IClassFixture<PersistenceFixture>
    {
        private readonly PersistenceFixture _f;

        public OfflineMethodsTests(PersistenceFixture fixture) => _f = fixture;

        /// <summary>An old-format record: a folder with camera images and no record file.</summary>
        private string CreateLegacyRecord(IRecordRepository records)
        {
            // The folder comes from the record repository itself, and only its last path segment
            // is returned, because every record call below takes the record name, not a path.
            var recordFolder = records.GetNewRecordFolder();
            Directory.CreateDirectory(Path.Combine(recordFolder, "cam0"));
            File.WriteAllBytes(Path.Combine(recordFolder, "cam0", "0001.png"), new byte[] { 1 });
            return Path.GetFileName(recordFolder);
        }

        [Fact]
        public void LegacyRecordMigratesAndKeepsItsCalibrationCopy()
        {
            _f.Get<IRepository<Calibration2D>>().Save(TestData.Calibration2D("C2"));
            _f.Get<IRealtimeMethod2dRepository>().Save(TestData.Method2D("M", "C2"));
            var offline = _f.Get<IOfflineMethod2dRepository>();
            var records = offline.CreateRecordRepository("M");
            var recordName = CreateLegacyRecord(records);
            // Without a record file, the folder is not yet listed as a record.
            Assert.Empty(records.FindAll());

            _f.Get<ILegacyRecordsMigrationService>().MigrateLegacyRecord("M", recordName, is3D: false);

            Assert.Equal(new[] { recordName }, records.FindAll());
            Assert.True(records.HasRecordedData(recordName));
            Assert.True(File.Exists(records.GetCalibrationFilePath(recordName)));
            // The calibration is deleted from the main repository before the record is loaded, so
            // the name check below can only succeed from the copy the migration stored with the
            // record.
            _f.Get<IRepository<Calibration2D>>().Remove("C2");
            var record = records.Load(recordName);
            Assert.Equal("M", record.MethodConfig.Id);
            Assert.Equal("C2", records.GetCalibrationName(recordName));
            Assert.Equal(new[] { "M" }, offline.FindAll());

            records.Rename(recordName, "renamed");
            Assert.Equal(new[] { "renamed" }, records.FindAll());
            Assert.True(records.HasRecordedData("renamed"));
            records.Remove("renamed");
            // Removing the only record of M also makes M disappear from the offline repository.
            Assert.False(offline.Contains("M"));
        }

        [Fact]
        public void OfflineMethodsAndResultsAreRenamedMovedAndRemoved()
        {
            var offline = _f.Get<IOfflineMethod2dRepository>();
            var records = offline.CreateRecordRepository("N");
            var recordName = CreateLegacyRecord(records);
            // The result folders are created straight on disk at the paths the repository reports,
            // and the repository then finds, renames and removes them by folder name.
            Directory.CreateDirectory(records.GetResultsFolder(recordName, "R1"));
            Directory.CreateDirectory(records.GetResultsFolder(recordName, "R2"));

            records.RenameResults(recordName, "R1", "R3");
            records.RemoveResults(recordName, "R2");
            Assert.Equal(new[] { "R3" }, records.GetAllResultsFolderNames(recordName));

            offline.Rename("N", "N2");
            Assert.Contains("N2", offline.FindAll());
            Assert.False(offline.Contains("N"));

            var destination = Path.Combine(_f.DataFolder, "elsewhere");
            var moved = 0;
            // The returned collection must be empty, and the callback is counted so that it equals
            // the number of offline methods listed afterwards, which means one call per method.
            Assert.Empty(offline.MoveRepository(destination, () => moved++, CancellationToken.None));
            Assert.Equal(offline.FindAll().Count(), moved);
            // The moved layout is destination/OfflineMethods/method/record/cam0, so each record
            // folder travels with its method.
            Assert.True(Directory.Exists(Path.Combine(destination, "OfflineMethods", "N2", recordName, "cam0")));

            offline.Remove("N2");
            Assert.False(offline.Contains("N2"));
        }
    }
}
