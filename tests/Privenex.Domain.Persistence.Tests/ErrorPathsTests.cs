/*
 * Checks how the repositories report missing files and refuse bad names, using the shared
 * PersistenceFixture. The first test shows which loads throw and which give null, and that
 * migrating a missing legacy record throws. The second shows the refusals: a rename that only
 * changes case, an empty name, saving a read-only copy, empty folder names, and migrating a record
 * once the offline method file is empty.
 */
using System;
using System.IO;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Privenex.Domain.Repositories.Services;
using Privenex.Domain.Settings;
using Xunit;

namespace Privenex.Domain.Persistence.Tests
{
    public class ErrorPathsTests : IClassFixture<PersistenceFixture>
    {
        private readonly PersistenceFixture _f;

        public ErrorPathsTests(PersistenceFixture fixture) => _f = fixture;

        [Fact]
        public void MissingFilesAreReportedOrGiveNull()
        {
            var methods = _f.Get<IRealtimeMethod2dRepository>();
            // TryLoad gives null where Load throws an IOException for the same missing method.
            Assert.Null(methods.TryLoad("none"));
            Assert.ThrowsAny<IOException>(() => methods.Load("none"));
            Assert.Throws<FileNotFoundException>(() => _f.Get<ICameraModelRepository>().Load("none"));
            Assert.Null(_f.Get<ISettingsRepository<GlobalTrackingSettings>>().TryLoad());

            // The record repository for M can be created before any record exists. Migrating r1
            // throws because its folder is missing, and r1 has no results folders.
            var records = _f.Get<IOfflineMethod2dRepository>().CreateRecordRepository("M");
            Assert.Throws<DirectoryNotFoundException>(() => _f.Get<ILegacyRecordsMigrationService>().MigrateLegacyRecord("M", "r1", false));
            Assert.Empty(records.GetAllResultsFolderNames("r1"));
        }

        [Fact]
        public void DuplicateAndInvalidNamesAreRefused()
        {
            var calibrations = _f.Get<IRepository<Calibration2D>>();
            calibrations.Save(TestData.Calibration2D("Cal"));
            // CAL differs from Cal only by case and is refused, as is an empty name.
            Assert.Throws<ArgumentException>(() => calibrations.Rename("Cal", "CAL"));
            Assert.Throws<ArgumentException>(() => calibrations.Rename("Cal", ""));
            // An entity loaded as read-only can't be saved back.
            Assert.Throws<InvalidOperationException>(() => calibrations.Save(calibrations.LoadAsReadOnly("Cal")));
            Assert.Throws<ArgumentException>(() => _f.Get<IRealtimeMethod2dRepository>().GetMethodDataFolder(""));
            Assert.Throws<ArgumentException>(() => _f.Get<IOfflineMethod2dRepository>().CreateRecordRepository("M").GetRecordFolder(""));

            // With method M saved and an empty record folder in place, the migration succeeds.
            _f.Get<IRealtimeMethod2dRepository>().Save(TestData.Method2D("M", "Cal"));
            var records = _f.Get<IOfflineMethod2dRepository>().CreateRecordRepository("M");
            var recordName = Path.GetFileName(records.GetNewRecordFolder());
            Directory.CreateDirectory(records.GetRecordFolder(recordName));
            var migration = _f.Get<ILegacyRecordsMigrationService>();
            migration.MigrateLegacyRecord("M", recordName, false);
            // An empty M.method in the offline repository folder makes the same migration throw
            // ArgumentException.
            File.WriteAllText(Path.Combine(_f.Get<IOfflineMethod2dRepository>().RepositoryFolder, "M.method"), "");
            Assert.Throws<ArgumentException>(() => migration.MigrateLegacyRecord("M", recordName, false));
        }
    }
}
