/*
 * Checks that option commands sent through the mediator change a real-time method opened on the
 * shared domain app, and that a save-as or a computation run keeps those changes. Both tests open
 * the method on the app directly, address every request by the method's name, and close it in a
 * finally block so the next test finds no method open. The first test sets export, input, tare and
 * output options, reads each one back, then saves under a new name and reloads the copy from the
 * repository. The second test records four frames, computes over a chosen range and step, then
 * trims the record's images.
 */
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using GalriNor.Types.Grid;
using MediatR;
using Newtonsoft.Json;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>The measurement options of an open real-time method.</summary>
    public class MeasurementOptionsTests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// The fixture is shared by every test in the class, so the container and the domain app it
        /// holds carry state from one test to the next.
        /// </summary>
        private readonly AppFixture _f;

        public MeasurementOptionsTests(AppFixture fixture) => _f = fixture;

        private IMediator M => _f.Mediator;

        /// <summary>
        /// Serialising both sides lets Assert.Equal compare DTOs by their property values rather
        /// than by reference: two DataExportOptionsDto with equal properties give the same string.
        /// </summary>
        private static string Json(object o) => JsonConvert.SerializeObject(o);

        [Fact]
        public async Task ExportTareInputAndOutputOptionsAreKept_AndTheMethodIsSavedUnderANewName()
        {
            var app = _f.Container.GetInstance<IDomainApp>();
            // The method is stored as "mo", so every request below must name "mo" to reach it.
            app.OpenMethod(MeasurementTests.SaveMethod(_f, "mo", "cam0")); // as OpenMethodHandler does behind its licence check
            try
            {
                var data = new DataExportOptionsDto { Mode = DataExportModeDto.PostponedFlush, DicAreaExportType = DicAreaExportTypeDto.Advanced, ExportSelectionNotAll = true, ExportPath = "/tmp/out", AppendTimestampToSelectionFilename = true };
                await M.Send(new SetDataExportOptions("mo", data));
                // The round trip passes only if the get returns every property the set stored.
                Assert.Equal(Json(data), Json(await M.Send(new GetDataExportOptions("mo"))));
                var video = new VideoExportOptionsDto { IsExportActive = true, ExportFilePath = "/tmp/v.avi", AppendTimestampToFilename = true, Encoder = VideoEncoderDto.MotionJpeg, Codec = "MJPG" };
                await M.Send(new SetVideoExportOptions("mo", video));
                Assert.Equal(Json(video), Json(await M.Send(new GetVideoExportOptions("mo"))));
                // Batch mode stands behind its licence check, which the stand-in refuses.
                await Assert.ThrowsAsync<NotSupportedException>(() => M.Send(new SetBatchComputingModeEnabled("mo", true)));

                // UnitName "N" is read back at the assertion on the input row, and this same DTO
                // is later used to remove the input again.
                var input = new ValueConfigDto { ProbeId = "Modbus Input / 0", ComputedValueType = ComputedValueTypeDto.InputValue, UnitName = "N", CustomDescription = "force" };
                await M.Send(new UpdateUsedInputValues("mo", new[] { input }));
                // The probe already lists every value type it supports: PositionX is deselected, then selected again.
                var positionX = new ValueConfigDto { ProbeId = "P1", ComputedValueType = ComputedValueTypeDto.PositionX };
                // The test only requires that deselecting and then reselecting succeed; afterwards
                // exactly one row for P1 must still exist in the configs below.
                await M.Send(new UpdateComputedValueSelection("mo", positionX, false));
                await M.Send(new UpdateComputedValueSelection("mo", positionX, true));
                // The tare value 1.5 and the flag true are the values asserted on P1's row two
                // lines below.
                await M.Send(new UpdateTareConfig("mo", "P1", ComputedValueTypeDto.PositionX, 1.5, true));
                var values = await M.Send(new GetOutputValuesConfigs("mo"));
                var p1 = values.Values.Single(v => v.ProbeId == "P1");
                Assert.Equal((1.5, true), (p1.TareValue, p1.TareAtStart));
                Assert.Equal("N", values.Values.Single(v => v.IsInputValue).UnitName);
                // These edits change only the returned DTO; they reach the method only when the
                // whole DTO is sent back through UpdateOutputValues.
                p1.Outputs.Add(new OutputConfigDto("Digital Output", "0") { MaxValue = 10 });
                values.IsTriggeredRecordingModeEnabled = true;
                await M.Send(new UpdateOutputValues("mo", values));
                // Removing the input before saving is why the saved method is expected to have no
                // input values and no computed value marked as input.
                await M.Send(new RemoveUsedInputValue("mo", input));

                await M.Send(new SaveOpenMethodAs("mo", "mo2"));
                var saved = _f.Container.GetInstance<IRealtimeMethod2dRepository>().Load("mo2");
                // Each of the three values checked on the reloaded copy comes from a different
                // earlier command: the data export path, the video codec and the
                // triggered-recording flag set on the output DTO.
                Assert.Equal(("/tmp/out", "MJPG", true), (saved.MeasurementConfig.DataExportOptions.ExportPath, saved.MeasurementConfig.VideoExportOptions.Codec, saved.MeasurementConfig.IsTriggeredRecordingModeEnabled));
                Assert.Equal(1.5, saved.ComputedValues.Single(v => v.Id.ProbeId == "P1").TareValue);
                // The tuple expects the single output's decimal MaxValue of 10, no input values,
                // and no computed values marked as input.
                Assert.Equal((10m, 0, 0), (saved.OutputValues.Single().MaxValue, saved.InputValues.Count(), saved.ComputedValues.Count(v => v.Id.IsInput)));
                // A second save-as to "mo2", which now exists, must be refused.
                await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new SaveOpenMethodAs("mo", "mo2")));
            }
            finally
            {
                // Closing in finally keeps a failed assertion from leaving the method open for
                // other tests on the shared app.
                app.CloseMethod();
            }
        }

        [Fact]
        public async Task RecordIsComputedOverItsRangeAndStep_ThenTrimmedToTheComputedFrames()
        {
            // A record of four frames of the method's camera, opened as OpenMethodForPostProcess does behind its licence check.
            var records = _f.Container.GetInstance<IOfflineMethod2dRepository>().CreateRecordRepository("mr");
            // The offline method is tied to this new record folder, which is also where the
            // recorder writes its frames.
            var folder = records.GetNewRecordFolder();
            var offline = MeasurementTests.SaveMethod(_f, "mr", "cam0").ToShallowOfflineMethod(folder);
            // The loop saves frames 0 to 3 with time stamps 0, 0.1, 0.2 and 0.3 s.
            var recorder = new ImagePlayerRecorder(new ImagePlayerRecorderSettings(folder, 10, 0, 0, "*.pgm"), 1);
            for (int i = 0; i < 4; i++)
            {
                // Each image is disposed once its frame is saved.
                using var image = new ImageB(64, 48, true);
                recorder.Save(new[] { new CameraImageB(i, i * 0.1, image) }, i * 0.1);
            }
            // The record must be saved before it can be loaded back by its RecordName.
            records.Save(offline);
            var app = _f.Container.GetInstance<IDomainApp>();
            app.OpenMethod(records.Load(offline.RecordName));
            try
            {
                // With no computation running, a stop request is refused.
                await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new StopOfflineMeasurement()));
                // A range of 0 to 2 with a step of 2 selects frames 0 and 2, which is why exactly
                // the time stamps 0 and 0.2 are expected below.
                await M.Send(new SetComputationRange("mr", new ComputationRangeDto(0, 2)));
                await M.Send(new SetComputationStep("mr", 2));
                var range = await M.Send(new GetComputationRange("mr"));
                Assert.Equal((0, 2, 2), (range.ReferenceIndex, range.EndIndex, await M.Send(new GetComputationStep("mr"))));
                await M.Send(new StartOfflineMeasurement());
                // The loop polls for up to 200 × 20 ms = 4 s and takes a null MethodComputer to
                // mean the computation has finished.
                for (int i = 0; i < 200 && app.MethodComputer != null; i++) await Task.Delay(20);
                // Once the computation has finished, the reported progress is expected to be back
                // at 0.
                Assert.Equal(0, await M.Send(new GetComputationalProgress()));
                Assert.Equal(new[] { 0, 0.2 }, (await M.Send(new GetAllComputedValues("mr"))).Select(v => v.TimeStampSeconds));

                // Trimming keeps only the computed frames, so two of the four .pgm files remain.
                await M.Send(new TrimRecordedImageData("mr", false, new Progress()));
                Assert.Equal(2, Directory.GetFiles(folder, "*.pgm", SearchOption.AllDirectories).Length);
            }
            finally
            {
                app.CloseMethod();
            }
        }
    }
}
