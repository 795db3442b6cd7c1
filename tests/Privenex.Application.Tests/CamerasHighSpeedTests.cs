using GalriNor.Types.Geometry;
using MediatR;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Application.Requests.HighSpeed.Queries;
using Xunit;

namespace Privenex.Application.Tests
{
    public class CamerasHighSpeedTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public CamerasHighSpeedTests(AppFixture fixture) => _f = fixture;

        private IMediator M => _f.Mediator;

        [Fact]
        public async Task RecordersReportThatThisMachineHasNoSuchCamera()
        {
            MeasurementTests.SaveMethod(_f, "hs", "cam0");
            // An unknown method id fails with ArgumentException. A known method whose camera has
            // no such recorder fails with InvalidOperationException instead.
            await Assert.ThrowsAsync<ArgumentException>(() => M.Send(new InitializeHighSpeedRecorder("none", false)));
            // The camera library lists no high-speed or dynamic camera for the method's camera.
            var hs = await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new InitializeHighSpeedRecorder("hs", false)));
            // The message names the method's camera, so the device that lacks the recorder can be
            // told apart from the method.
            Assert.Contains("cam0", hs.Message);
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new InitializeDynamicRecorder("hs", false)));
            // With nothing open, the capability query answers false rather than throwing.
            Assert.False(await M.Send(new HaveOpenCamerasHighSpeedRecordingCapability()));

            // With no recorder group open, every acquisition and read is refused.
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new PrepareHighSpeedAcquisition(1, 1)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new GetHighSpeedMaxFrameCount()));
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new SaveHighSpeedRecord("hs", "r", false, new IntegerRange(0, 1), null)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new StartDynamicAcquisition(10, 1, 1)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new GetDynamicImages(0)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new SaveDynamicRecord("hs", "r", false, new IntegerRange(0, 1), null)));
        }
    }
}
