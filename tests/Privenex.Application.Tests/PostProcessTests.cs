/*
 * Exercises post-processing of recorded measurements through the mediator, against the one
 * AppFixture that the whole class shares. One test builds a three-frame record and then computes,
 * exports, saves computed data and results, renames and deletes it. A second imports PGM files
 * into an empty record, computes over a frame range and trims the files to that range. A third
 * checks how an import source path that ends in a separator is handled. The tests open the record
 * directly on IDomainApp and take a null MethodComputer as the sign that offline computation has
 * ended. Each test closes the method in a finally block, so the shared app has nothing open when
 * the next test starts.
 */
using CameraLibrary.Common.ImageSource;
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using MediatR;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Utils.Common.Extensions;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>
    /// xUnit builds one AppFixture and shares it across this class, so stored data outlives each
    /// test; each test uses its own method name ("pp", "pi", "ps") so their records do not collide.
    /// </summary>
    public class PostProcessTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public PostProcessTests(AppFixture fixture) => _f = fixture;

        private IMediator M => _f.Mediator;

        /// <summary>A record of three frames of the method's camera, saved as a measurement with recording saves it.</summary>
        private string SaveRecord(string methodName)
        {
            // The record repository is keyed by method name, so the method is saved first with
            // camera "cam0", and its records are created under that name.
            var method = MeasurementTests.SaveMethod(_f, methodName, "cam0");
            var records = _f.Container.GetInstance<IOfflineMethod2dRepository>().CreateRecordRepository(methodName);
            var folder = records.GetNewRecordFolder();
            var recorder = new ImagePlayerRecorder(new ImagePlayerRecorderSettings(folder, 10, 0, 0, "*.pgm"), 1);
            for (int i = 0; i < 3; i++)
            {
                using var image = new ImageB(64, 48, true);
                // The single bright dot moves one pixel right per frame (x = 10, 11, 12 at y =
                // 10), so there is motion for the probe to follow across the three frames.
                image[10 + i, 10] = 255;
                // Frame i gets index i and timestamp i * 0.1 s (0, 0.1, 0.2), which is why the
                // last exported row starts with 0.2.
                recorder.Save(new[] { new CameraImageB(i, i * 0.1, image) }, i * 0.1);
            }
            // The offline method points at the folder that holds the frames; saving it lets the
            // record be loaded again by the name returned here.
            var offline = method.ToShallowOfflineMethod(folder);
            records.Save(offline);
            return offline.RecordName;
        }

        [Fact]
        public async Task RecordIsComputedExportedRenamedAndDeleted()
        {
            var record = SaveRecord("pp");
            // Saving frames through the recorder is what makes the repository report recorded data
            // for this record.
            Assert.True(_f.Container.GetInstance<IOfflineMethod2dRepository>().CreateRecordRepository("pp").HasRecordedData(record));
            // With no method open yet, starting offline measurement is refused with
            // NotSupportedException.
            await Assert.ThrowsAsync<NotSupportedException>(() => M.Send(new StartOfflineMeasurement()));

            // The record is opened as OpenMethodForPostProcess does behind its licence check.
            var app = _f.Container.GetInstance<IDomainApp>();
            app.OpenMethod(_f.Container.GetInstance<IOfflineMethod2dRepository>().CreateRecordRepository("pp").Load(record));
            try
            {
                Assert.Contains(record, (await M.Send(new GetAllMethodRecords("pp", false))).Select(r => r.Name));
                await M.Send(new StartOfflineMeasurement());
                // Polls up to 200 times at 20 ms (about 4 s) until the computer is cleared; the
                // next assert fails if computation is still running after that.
                for (int i = 0; i < 200 && app.MethodComputer != null; i++) await Task.Delay(20);
                Assert.Null(app.MethodComputer);

                // Each run gets a fresh, uniquely named temp folder, so files from an earlier run
                // cannot satisfy the file checks.
                var export = Directory.CreateTempSubdirectory("privenex-export-").FullName;
                await M.Send(new ExportRecordedData("pp", export));
                // The probe's table: a header and a line for each of the three recorded frames, the
                // last with the point followed 2 px along the moving dot.
                var rows = File.ReadAllLines(Path.Combine(export, "PointProbe-P1.tsv"));
                // Four lines: one header plus one for each of the three frames at times 0, 0.1 and
                // 0.2.
                Assert.Equal(4, rows.Length);
                // Only the first five tab-separated fields are compared: the timestamp 0.2
                // followed by four coordinates.
                Assert.Equal("0.2\t22\t20\t22\t20", string.Join("\t", rows[3].Split('\t').Take(5)));
                // The computed probes queried at frame index 2 give the same X of 22 as the
                // exported last row.
                Assert.Equal(22, (await M.Send(new GetCurrentComputedProbes("pp", 2))).Points.Single().TrackedPoint?.X);

                // Computed data is saved into a new folder of the record; listing and removing it is licensed.
                await M.Send(new SaveComputedData("pp"));
                var recordFolder = _f.Container.GetInstance<IOfflineMethod2dRepository>().GetRecordFolder("pp", record);
                // Single() requires exactly one ComputedData* subfolder in the record folder, and
                // it must contain the pp.sigmaPoints file.
                Assert.True(File.Exists(Path.Combine(Directory.GetDirectories(recordFolder, "ComputedData*").Single(), "pp.sigmaPoints")));
                await M.Send(new OpenLastSavedComputedDataFile("pp", record, false));
                await Assert.ThrowsAsync<NotSupportedException>(() => M.Send(new DeleteSavedComputedData("pp", record, "ComputedData", false)));

                // Results follow their own lifecycle: saved as "res", reported as latest, renamed
                // to "res2", then deleted, leaving no results for the method.
                await M.Send(new SaveResults("pp", "res"));
                Assert.Equal(new[] { "res" }, await M.Send(new GetAllMethodResultsOfRecord("pp", false)));
                Assert.Equal("res", await M.Send(new GetLatestResultsName("pp", record, false)));
                await M.Send(new RenameResults("pp", record, "res", "res2", false));
                Assert.Equal(new[] { "res2" }, await M.Send(new GetAllMethodResultsOfRecord("pp", false)));
                await M.Send(new DeleteSavedResults("pp", record, "res2", false));
                Assert.Empty(await M.Send(new GetAllMethodResultsOfRecord("pp", false)));

                // Renaming the open record reopens it under the new name.
                await M.Send(new RenameRecord("pp", record, "renamed", false));
                // Only the new name is listed, so the rename replaced the record rather than
                // copying it.
                Assert.Equal(new[] { "renamed" }, (await M.Send(new GetAllMethodRecords("pp", false))).Select(r => r.Name));
            }
            finally
            {
                // Closing here, even after a failure, keeps the shared app from carrying this open
                // method into other tests.
                app.CloseMethod();
            }
            // The record is deleted by its new name, and only after the method holding it is
            // closed.
            await M.Send(new DeleteRecord("pp", "renamed", false));
            Assert.False(_f.Container.GetInstance<IOfflineMethod2dRepository>().CreateRecordRepository("pp").Contains("renamed"));
        }

        [Fact]
        public async Task PgmImagesAreImportedIntoARecord_WhichIsComputedOverARangeAndTrimmed()
        {
            var records = _f.Container.GetInstance<IOfflineMethod2dRepository>().CreateRecordRepository("pi");
            // The reference record is saved with an empty new folder and no frames, which is the
            // state the import expects.
            var offline = MeasurementTests.SaveMethod(_f, "pi", "cam0").ToShallowOfflineMethod(records.GetNewRecordFolder());
            records.Save(offline);
            var source = Directory.CreateTempSubdirectory("privenex-import-").FullName;
            // Five PGM files with the dot at x = 10 to 14 give frames 0 to 4 for the later range
            // and trim.
            for (int i = 0; i < 5; i++)
            {
                using var image = new ImageB(64, 48, true);
                image[10 + i, 10] = 255;
                ImageFile.WritePgm(Path.Combine(source, $"img{i}.pgm"), image);
            }
            // The image mask is detected from the source folder's files and passed on to the
            // import parameters.
            var mask = await M.Send(new DetectImageMaskForDirectory(source));
            // Natural sort order keeps img0 to img4 in numeric order; one offset of (0, 0) is
            // given for the one camera, and the full AOI is recorded.
            var images = new ImportImageParameters(mask.ImageMask, new[] { source }, false, FileSortOrder.Natural, new[] { new Point2I(0, 0) }, RecordAoiMode.Full);

            // The reference record holds no recorded data yet, so the images are imported into it.
            await M.Send(new ImportRecord("pi", offline.RecordName, images, new Progress(), 10, false));
            // Importing into a record name that does not exist is refused with
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new ImportRecord("pi", "none", images, new Progress(), 10, false)));

            // The record is opened as OpenMethodForPostProcess does behind its licence check.
            var app = _f.Container.GetInstance<IDomainApp>();
            app.OpenMethod(records.Load(offline.RecordName));
            try
            {
                // The range 1 to 3 covers three of the five frames, which is why exactly three
                // computed values are expected below.
                await M.Send(new SetComputationRange("pi", new ComputationRangeDto(1, 3)));
                await M.Send(new StartOfflineMeasurement());
                for (int i = 0; i < 200 && app.MethodComputer != null; i++) await Task.Delay(20);
                Assert.Equal(3, (await M.Send(new GetAllComputedValues("pi"))).Count);

                await M.Send(new TrimRecordedImageData("pi", false, new Progress()));
                var folder = Path.Combine(records.GetRecordFolder(offline.RecordName), "cam0");
                // Trimming removes img0 and img4, the frames outside the range, and keeps the
                // others under their original names; Order() makes the check independent of the
                // order GetFiles returns.
                Assert.Equal(new[] { "img1.pgm", "img2.pgm", "img3.pgm" }, Directory.GetFiles(folder).Select(Path.GetFileName).Order());
                // Reopened, the record plays the three frames kept.
                app.CloseMethod();
                // Closing and reloading from the repository makes the frame count come from the
                // trimmed files on disk rather than from the state that was already open.
                app.OpenMethod(records.Load(offline.RecordName));
                Assert.Equal(3, (await M.Send(new GetRecordedImagesInfo("pi"))).ImageCount);
            }
            finally
            {
                app.CloseMethod();
            }
        }

        [Fact]
        public async Task ImagesOfAFolderGivenWithATrailingSeparatorAreImportedUnderTheirOwnNames()
        {
            var records = _f.Container.GetInstance<IOfflineMethod2dRepository>().CreateRecordRepository("ps");
            var offline = MeasurementTests.SaveMethod(_f, "ps", "cam0").ToShallowOfflineMethod(records.GetNewRecordFolder());
            records.Save(offline);
            var source = Directory.CreateTempSubdirectory("privenex-import-").FullName;
            // One blank image is enough here, since only the name of the imported file is checked.
            using (var image = new ImageB(64, 48, true))
            {
                ImageFile.WritePgm(Path.Combine(source, "img0.pgm"), image);
            }
            var mask = await M.Send(new DetectImageMaskForDirectory(source));
            // The source folder is given with a trailing separator, a form for which
            // Path.GetFileName of the folder path returns an empty string.
            var images = new ImportImageParameters(mask.ImageMask, new[] { source + Path.DirectorySeparatorChar }, false, FileSortOrder.Natural, new[] { new Point2I(0, 0) }, RecordAoiMode.Full);

            await M.Send(new ImportRecord("ps", offline.RecordName, images, new Progress(), 10, false));
            // The imported file must land in the record's cam0 folder under its own name,
            // img0.pgm.
            Assert.Equal(new[] { "img0.pgm" }, Directory.GetFiles(Path.Combine(records.GetRecordFolder(offline.RecordName), "cam0")).Select(Path.GetFileName));
        }
    }
}
