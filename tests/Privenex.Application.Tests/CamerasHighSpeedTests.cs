/*
 * Tests how the high-speed and dynamic recorder commands act when a method's cameras are missing
 * or fail to open, sending requests through the mediator of a shared AppFixture. The first test
 * saves a method for camera cam0 and checks the following. Initialization throws. The capability
 * query answers false. Every acquisition, read or save request is refused while no recorder group
 * is open. The second test resolves the two initialization handlers with RecorderGroups as their
 * group factory, whose second camera throws on Open. It then checks that the handler leaves the
 * first camera closed. Both factory interfaces hand out the same First recorder, so its IsOpen is
 * what the assertions read.
 */
using CameraLibrary.Common.Dynamic;
using CameraLibrary.Common.HighSpeed;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using MediatR;
using Privenex.Application.HighSpeed.Commands;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Domain.Cameras;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using StructureMap;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>
    /// All tests of the class share one AppFixture and its data folder, so each test saves its
    /// method under a different name ("hs", "hs2").
    /// </summary>
    public class CamerasHighSpeedTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public CamerasHighSpeedTests(AppFixture fixture) => _f = fixture;

        private IMediator M => _f.Mediator;

        [Fact]
        public async Task RecordersReportThatThisMachineHasNoSuchCamera()
        {
            MeasurementTests.SaveMethod(_f, "hs", "cam0");
            // An unknown method name is rejected with ArgumentException, unlike the
            // InvalidOperationException below for a known method whose camera the library does not
            // list.
            await Assert.ThrowsAsync<ArgumentException>(() => M.Send(new InitializeHighSpeedRecorder("none", false)));
            // The camera library lists no high-speed or dynamic camera for the method's camera.
            var hs = await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new InitializeHighSpeedRecorder("hs", false)));
            // The message has to name the camera id that was looked for.
            Assert.Contains("cam0", hs.Message);
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new InitializeDynamicRecorder("hs", false)));
            // With no recorder opened, the capability query answers false instead of throwing.
            Assert.False(await M.Send(new HaveOpenCamerasHighSpeedRecordingCapability()));

            // With no recorder group open, every acquisition and read is refused.
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new PrepareHighSpeedAcquisition(1, 1)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new GetHighSpeedMaxFrameCount()));
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new SaveHighSpeedRecord("hs", "r", false, new IntegerRange(0, 1), null)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new StartDynamicAcquisition(10, 1, 1)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new GetDynamicImages(0)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => M.Send(new SaveDynamicRecord("hs", "r", false, new IntegerRange(0, 1), null)));
        }

        [Fact]
        public async Task WhenTheSecondCameraFailsToOpenTheFirstIsClosedAgain()
        {
            var method = MeasurementTests.SaveMethod(_f, "hs2", "cam0");
            var aoi = new Rectangle2I(0, 0, 64, 48);
            // Two shutter times and two AoIs make a two-camera setup, matching the two recorders
            // each RecorderGroups group holds. The 10 fps lies inside the recorders' 1 to 100
            // range.
            _f.Container.GetInstance<IRealtimeMethod2dRepository>().Save(new RealtimeMethod(method.MethodConfig,
                new CameraSetup(10, null, new[] { 1.0, 1.0 }, false, false, false, false, null, new[] { aoi, aoi })));

            var groups = new RecorderGroups();
            // With passes groups as the factory argument for this one resolution only, so the
            // container's own factory registration stays in place for other tests.
            var hs = _f.Container.With<IHighSpeedRecorderGroupFactory>(groups).GetInstance<InitializeHighSpeedRecorderHandler>();
            // The handler is called directly with a default cancellation token, and the
            // IOException thrown by the second recorder's Open reaches the caller unchanged.
            await Assert.ThrowsAsync<IOException>(() => hs.Handle(new InitializeHighSpeedRecorder("hs2", false), default));
            // First was opened before the second recorder failed, so false here shows the handler
            // closed it again.
            Assert.False(groups.First.IsOpen);

            // A fresh group gives a First that the high-speed run has not touched.
            groups = new RecorderGroups();
            var dynamic = _f.Container.With<IDynamicRecorderGroupFactory>(groups).GetInstance<InitializeDynamicRecorderHandler>();
            await Assert.ThrowsAsync<IOException>(() => dynamic.Handle(new InitializeDynamicRecorder("hs2", false), default));
            Assert.False(groups.First.IsOpen);
        }

        /// <summary>Groups of two cameras, of which the second cannot be opened.</summary>
        private sealed class RecorderGroups : IHighSpeedRecorderGroupFactory, IDynamicRecorderGroupFactory
        {
            /// <summary>
            /// Every Create call returns this same instance as its first recorder and ignores
            /// cameraIds, so the test can inspect the recorder the handler opened.
            /// </summary>
            public Recorder First { get; } = new Recorder();

            /// <summary>
            /// The failing recorder comes second, so the test passes only if the first is opened
            /// and then closed again.
            /// </summary>
            HighSpeedRecorderGroup IHighSpeedRecorderGroupFactory.Create(IReadOnlyList<string> cameraIds) => new(new[] { First, new Recorder { Fails = true } });

            DynamicRecorderGroup IDynamicRecorderGroupFactory.Create(IReadOnlyList<string> cameraIds) => new(new[] { First, new Recorder { Fails = true } });
        }

        /// <summary>
        /// Serves both recorder interfaces. Only Open, Close and IsOpen do work; every acquisition
        /// member throws NotSupportedException, as the failure path must not reach them.
        /// </summary>
        private sealed class Recorder : IHighSpeedRecorder, IDynamicRecorder
        {
            public bool Fails { get; init; }
            public bool IsOpen { get; private set; }
            public double FpsMin => 1;
            public double FpsMax => 100;
            public int MaxFrameCount => 0;
            public double ImageSizeMb => 0;
            public int ImageCount => 0;
            /// <summary>
            /// When Fails is set, the throw expression runs before the assignment, so IsOpen stays
            /// false; otherwise it becomes true.
            /// </summary>
            public void Open(Rectangle2I aoi, double fps, double shutterMs, double? gain) => IsOpen = Fails ? throw new IOException("The camera is not connected.") : true;
            public void Close() => IsOpen = false;
            public void SetBufferSizeMb(int sizeMb) => throw new NotSupportedException();
            public void Start(double fps, int preTriggerFrameCount, int postTriggerFrameCount) => throw new NotSupportedException();
            public void Trigger() => throw new NotSupportedException();
            public void Stop() => throw new NotSupportedException();
            public CameraImageB GetImage(int index) => throw new NotSupportedException();
            public void Dispose() { }
        }
    }
}
