/*
 * Exercises the 2D method library through the mediator of AppFixture. It covers realtime methods
 * being created, listed, renamed, annotated, deleted, exported to an archive and imported back. It
 * also covers offline methods, checks on records and licensing, reference probes, and the options
 * of an open method. SaveCalibration2D and CreateMethod2D are shared helpers that other test
 * classes call with their own fixture. Each realtime method here is created after its calibration
 * is saved under the name it refers to. The tests share one fixture and so use distinct name
 * prefixes, except the records test, which builds a fixture of its own. The last test opens a
 * method directly on IDomainApp and closes it in finally, so later tests find no method open.
 */
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Measurement;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Infrastructure;
using Privenex.Application.Methods.Dtos;
using WpfCanvas.ProbeServices;
using WpfCanvas.ProbeServices.DefaultServices;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>The realtime method library and method archives, 2D, on the container of <see cref="AppFixture"/>.</summary>
    public class MethodsTests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// Shared by every test in the class, so saved methods and calibrations stay in one data
        /// folder for the whole class.
        /// </summary>
        private readonly AppFixture _f;

        public MethodsTests(AppFixture fixture) => _f = fixture;

        /// <summary>A one-camera calibration as a calibration service hands it on, saved under the given name.</summary>
        internal static Task SaveCalibration2D(AppFixture f, string name) =>
            f.Mediator.Send(new SaveComputedCalibrations2D(name, new IComputedCalibration2D[]
            {
                new ComputedCalibration2D(new MonoCalibration(
                    new SingleCameraModel("cam0", new Size2I(64, 48), new CameraMatrix(100, 100, 32, 24)), new MonoCoordinates()))
            }));

        /// <summary>
        /// Builds a FlatSpecimenThickness method with DistanceToMeasuringPlane 1.5, one camera at
        /// 10 fps with one shutter time, and one AoI covering the whole 64 × 48 image of the
        /// calibration SaveCalibration2D saves.
        /// </summary>
        internal static Task CreateMethod2D(AppFixture f, string name, string calibrationName)
        {
            return f.Mediator.Send(new CreateMethodCommand(
                new Method2dConfigDto { MethodName = name, CalibrationName = calibrationName, PlaneOffsetType = PlaneOffsetTypeDto.FlatSpecimenThickness, DistanceToMeasuringPlane = 1.5m, MethodNotes = "notes" },
                new MethodCameraSetupDto { Fps = 10, ShutterMs = new[] { 1.0 }, AoIs = new[] { new Rectangle2I(0, 0, 64, 48) } }));
        }

        [Fact]
        public async Task RealtimeMethodIsCreatedListedRenamedAnnotatedAndDeleted()
        {
            await SaveCalibration2D(_f, "lib-cal");
            await CreateMethod2D(_f, "lib-m", "lib-cal");

            Assert.Contains("lib-m", await _f.Mediator.Send(new GetAllExistingMethodNames(false)));
            // OfType keeps only realtime file infos, and Single requires exactly one of them to be
            // named lib-m.
            var listed = Assert.Single((await _f.Mediator.Send(new GetAllRealtimeMethodInfos2D(false))).OfType<RealtimeMethodFileInfoDto>(), m => m.Name == "lib-m");
            // The 1.5 given as DistanceToMeasuringPlane under FlatSpecimenThickness is listed as a
            // specimen thickness of 3, twice that value; this assertion pins that conversion.
            Assert.Equal(3m, listed.SpecimenThickness);

            // Notes are changed before the rename, so the info read under the new name shows that
            // the rename keeps them.
            await _f.Mediator.Send(new ChangeMethodNotesInFile("lib-m", "changed", false));
            await _f.Mediator.Send(new RenameMethod("lib-m", "lib-m2", false));
            var info = await _f.Mediator.Send(new GetRealtimeMethodFileInfo2D("lib-m2"));
            Assert.Equal(("lib-m2", "changed"), (info.Name, info.Notes));
            // After the rename the old name is no longer listed.
            Assert.DoesNotContain("lib-m", await _f.Mediator.Send(new GetAllExistingMethodNames(false)));

            await _f.Mediator.Send(new DeleteMethodFile2D("lib-m2"));
            Assert.DoesNotContain("lib-m2", await _f.Mediator.Send(new GetAllExistingMethodNames(false)));
        }

        [Fact]
        public async Task MethodWithATakenNameIsRefused()
        {
            await SaveCalibration2D(_f, "dup-cal");
            await CreateMethod2D(_f, "dup-m", "dup-cal");

            // Creating a second method under a name already in the library throws
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => CreateMethod2D(_f, "dup-m", "dup-cal"));
        }
    

        [Fact]
        public async Task ArchiveReportsTheClashThenImportsTheDeletedMethodBackAndItsCalibrationCanBeSwapped()
        {
            await SaveCalibration2D(_f, "arc-cal");
            await CreateMethod2D(_f, "arc-m", "arc-cal");
            var archive = Path.Combine(_f.DataFolder, "arc-m.zip");
            // The archive is written into the fixture's data folder.
            await _f.Mediator.Send(new ExportMethod("arc-m", new string[0], new string[0], archive, false, new Progress()));

            // Conflicts are reported as file names, so while arc-m exists at least one of them
            // starts with "arc-m.".
            Assert.Contains(await _f.Mediator.Send(new GetImportMethodConflicts(archive)), name => name.StartsWith("arc-m."));
            await _f.Mediator.Send(new DeleteMethodFile2D("arc-m"));
            // Once the method is deleted, the archive reports no clash for it, and the import
            // below restores it under its old name.
            Assert.DoesNotContain(await _f.Mediator.Send(new GetImportMethodConflicts(archive)), name => name.StartsWith("arc-m."));
            await _f.Mediator.Send(new ImportMethod(archive, new Progress()));
            Assert.Contains("arc-m", await _f.Mediator.Send(new GetAllExistingMethodNames(false)));

            await SaveCalibration2D(_f, "arc-cal2");
            await _f.Mediator.Send(new SwapCalibrationInMethod("arc-m", "arc-cal2", false));
            Assert.Equal("arc-cal2", (await _f.Mediator.Send(new GetRealtimeMethodFileInfo2D("arc-m"))).CalibrationName);
            // Swapping to a calibration name that was never saved throws FileNotFoundException.
            await Assert.ThrowsAsync<FileNotFoundException>(() => _f.Mediator.Send(new SwapCalibrationInMethod("arc-m", "none", false)));
        }

        [Fact]
        public async Task OfflineMethodIsCreatedListedClearedAndReverted()
        {
            // The offline method takes its calibrations inline with the create command, so nothing
            // is saved under "off-cal" first.
            var calibration = new ComputedCalibration2D(new MonoCalibration(
                new SingleCameraModel("cam0", new Size2I(64, 48), new CameraMatrix(100, 100, 32, 24)), new MonoCoordinates()));
            await _f.Mediator.Send(new CreateOfflineMethodCommand(
                new Method2dConfigDto { MethodName = "off-m", CalibrationName = "off-cal", PlaneOffsetType = PlaneOffsetTypeDto.DistanceToMeasuringPlane, DistanceToMeasuringPlane = 2m },
                new ImageSetupDto { AoIs = new[] { new Rectangle2I(0, 0, 64, 48) } }, new IComputedCalibration[] { calibration }));

            Assert.Contains(await _f.Mediator.Send(new GetAllPostProcessableMethodInfos(false)), m => m.Name == "off-m");
            await _f.Mediator.Send(new ClearMethod("off-m", false, true));
            // After ClearMethod the method is still listed as post-processable.
            Assert.Contains(await _f.Mediator.Send(new GetAllPostProcessableMethodInfos(false)), m => m.Name == "off-m");

            await _f.Mediator.Send(new RevertMethod("off-m", false));
            // RevertMethod, unlike ClearMethod, removes the offline method from the listing.
            Assert.DoesNotContain(await _f.Mediator.Send(new GetAllPostProcessableMethodInfos(false)), m => m.Name == "off-m");
            await _f.Mediator.Send(new DeleteTemporaryRecordedData());
        }

        [Fact]
        public async Task AMethodWithoutRecordsIsReportedUntilEachMethodHasARecord()
        {
            // A data folder of its own, so the other tests' methods do not count.
            using var f = new AppFixture();
            // This fixture is disposed by the using declaration at the end of the test.
            var method = MeasurementTests.SaveMethod(f, "rec-a", "cam0");
            Assert.True(await f.Mediator.Send(new IsAnyMethodWithoutRecords(false)));

            var records = f.Container.GetInstance<IOfflineMethod2dRepository>().CreateRecordRepository("rec-a");
            // Saving one shallow offline copy of the method into a new record folder gives rec-a
            // its first record, which turns the answer to false.
            records.Save(method.ToShallowOfflineMethod(records.GetNewRecordFolder()));
            Assert.False(await f.Mediator.Send(new IsAnyMethodWithoutRecords(false)));

            MeasurementTests.SaveMethod(f, "rec-b", "cam0");
            // One new method without a record is enough to make the answer true again.
            Assert.True(await f.Mediator.Send(new IsAnyMethodWithoutRecords(false)));
        }

        [Fact]
        public async Task OpeningARealtimeMethodIsRefusedByTheLicenceAndLeavesNoMethodOpen()
        {
            await SaveCalibration2D(_f, "open-cal");
            await CreateMethod2D(_f, "open-m", "open-cal");

            // Real-time measurement is licensed: the licence stand-in grants no camera group, so opening stops there.
            await Assert.ThrowsAsync<NotSupportedException>(() => _f.Mediator.Send(new OpenMethodCommand("open-m", false)));
            // After the refused open no method is open, and the CloseMethodCommand that follows
            // must not throw.
            Assert.False(await _f.Mediator.Send(new IsMethodOpen()));
            await _f.Mediator.Send(new CloseMethodCommand("open-m"));
        }

        [Fact]
        public void ATransLineProbeTakenFromItsDtoKeepsItsEdgeAlignment()
        {
            var dto = _f.Container.GetInstance<IReferenceProbeDtoFactory>().Create<ReferenceTransLineProbeDto>(false);
            // The line runs 20 units along x, from (5, 5) to (25, 5), in the z = 0 plane.
            dto.Line = new Line3D(new Point3D(5, 5, 0), new Point3D(25, 5, 0));

            // The layout service is the one the canvas module (MideNia.Common.Canvas) registers.
            var probe = ReferenceProbesAssembler.CreateReferenceProbeFromDto(dto, false, "mm", new IProbeLayoutService[] { new TransLineLayoutService() });
            // The round trip from DTO to probe and back to DTO must come back with
            // AlignDetectedEdges set.
            Assert.True(((ReferenceTransLineProbeDto)ReferenceProbesAssembler.ReferenceProbeToDto(probe)).AlignDetectedEdges);
        }

        [Fact]
        public async Task OpenMethodTakesAndDropsAProbeAndKeepsItsRecordingAndAmbientOptions()
        {
            // IDomainApp holds the open method that the requests below act on.
            var app = _f.Container.GetInstance<IDomainApp>();
            // The method is opened as OpenMethod does behind its licence check.
            var method = MeasurementTests.SaveMethod(_f, "edit-m", "cam0");
            app.OpenMethod(method);
            var changed = new List<ReferenceProbesAddedOrRemovedNotification>();
            // The delegate is kept in a variable so that the very instance subscribed here is the
            // one unsubscribed in finally.
            Action<ReferenceProbesAddedOrRemovedNotification> onChanged = changed.Add;
            EventNotifier.Subscribe(onChanged);
            try
            {
                // P1 is taken from the method SaveMethod built, and P2 copies its value types and
                // options, so the two differ only in id and point.
                var p1 = (ReferencePointProbeDto)await _f.Mediator.Send(new GetReferenceProbe("edit-m", "P1"));
                await _f.Mediator.Send(new AddReferenceProbe("edit-m", new ReferencePointProbeDto("P2", p1.ComputedValueTypes, p1.ComputationOptions) { Point = new Point3D(5, 5, 0) }));
                // Points are listed in the order they were added: P1 first, then P2.
                Assert.Equal(new[] { "P1", "P2" }, (await _f.Mediator.Send(new GetMethodReferenceProbes("edit-m"))).Points.Select(p => p.Id));
                await _f.Mediator.Send(new DeleteReferenceProbe("edit-m", "P2"));
                Assert.Equal("P1", Assert.Single((await _f.Mediator.Send(new GetMethodReferenceProbes("edit-m"))).Points).Id);
                // Adding and deleting a probe must raise at least one
                // ReferenceProbesAddedOrRemovedNotification.
                Assert.NotEmpty(changed);

                await _f.Mediator.Send(new SetRecordingConfig(new RecordingConfigDto { RecordingMode = RecordingModeDto.Temporary, RecordingFps = 5 }));
                var config = await _f.Mediator.Send(new GetRecordingConfig());
                Assert.Equal((RecordingModeDto.Temporary, 5.0), (config.RecordingMode, config.RecordingFps));
                // The setting reaches the MeasurementConfig of the very method object that was
                // opened.
                Assert.Equal(RecordingMode.Temporary, method.MeasurementConfig.RecordingMode);

                await _f.Mediator.Send(new SetAmbientDetectionOptions(new AmbientDetectionOptionsDto { DetectByAmbientLighting = true, AmbientDetectionShutterMs = 2 }));
                var ambient = await _f.Mediator.Send(new GetAmbientDetectionOptions());
                Assert.Equal((true, 2.0), (ambient.DetectByAmbientLighting, ambient.AmbientDetectionShutterMs));
            }
            finally
            {
                EventNotifier.Unsubscribe(onChanged);
                // Closing in finally keeps a failed assertion from leaving a method open for the
                // other tests on the shared fixture.
                app.CloseMethod();
            }
            // With no method open, recording settings are refused.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _f.Mediator.Send(new SetRecordingConfig(new RecordingConfigDto())));
        }
    }
}
