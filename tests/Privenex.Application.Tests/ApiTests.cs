/*
 * Starts the application's remote-control API server on a free TCP port for each test, connects a
 * text-serialising TCP client built from the same contract assembly, and checks what the server's
 * handlers send back. InitializeAsync saves and applies an API configuration before the client
 * connects, and DisposeAsync disposes the client before it applies a stopped configuration.
 * Requests sent through Remote cross the connection to the server. The fixture's Mediator acts
 * locally on the same application, so a test can set state on one side and read it on the other.
 */
using System.Collections.Concurrent;
using MediatR;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Requests.Api.Dtos;
using Privenex.Application.Requests.Api.Notifications;
using Privenex.Application.Requests.Api.Queries;
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Application.Requests.Devices.Commands.PrivenexApi;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.LightControl;
using Privenex.Domain.Devices.LightControl;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Repositories;
using Prism.Events;
using Utility.Messaging.Common;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Tcp;
using Utility.Messaging.Utilities;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>
    /// The remote-control API end to end: the API server started from its saved configuration, a
    /// client as ApiClient.UI makes it, and the replies of the real handlers through the pipeline.
    /// </summary>
    public class ApiTests : IClassFixture<AppFixture>, IAsyncLifetime
    {
        /// <summary>
        /// Shared by every test of this class, so anything a test changes in its container, dialogs
        /// or data folder is seen by the next test.
        /// </summary>
        private readonly AppFixture _f;
        /// <summary>
        /// Read once per test object, and xUnit builds one object per test, so each test's server
        /// and client use their own port.
        /// </summary>
        private readonly int _port = DevicesRuntimeTests.FreePort();
        /// <summary>
        /// Set in InitializeAsync and disposed in DisposeAsync.
        /// </summary>
        private IMessageClient _client;

        public ApiTests(AppFixture fixture)
        {
            _f = fixture;
            // The light-control factory type is looked up by its full name in the assembly of
            // ILightControlDeviceFactory.
            var fakeLights = typeof(ILightControlDeviceFactory).Assembly.GetType("Privenex.Domain.Devices.LightControl.FakeLightControlDeviceFactory");
            // The container is configured again in each test's constructor, and each time it maps
            // to the same type. The light test relies on this mapping to create and connect a
            // light device.
            _f.Container.Configure(c => c.For(typeof(ILightControlDeviceFactory)).Use(fakeLights));
        }

        public async Task InitializeAsync()
        {
            // The configuration has to be saved before it is applied, because the apply request
            // takes only a flag.
            await _f.Mediator.Send(new SavePrivenexApiConfiguration(new PrivenexApiConfigurationDto { ConnectionOptions = new TcpServerOptionsDto { PortNumber = _port } }));
            await _f.Mediator.Send(new ApplyPrivenexApiConfiguration(true));
            // The client resolves message names from the same contract assembly as the server, so
            // every request and reply type is known on both sides.
            var resolver = ContractMessageTypeResolver.CreateFromAssemblies(typeof(PrivenexStartTest).Assembly);
            _client = ConnectionFactory.CreateClient(ConnectionType.Tcp, new DefaultMessageSerializerFactory(MessageSerializerType.Text, resolver));
            // Connects only after the server has been started by the apply request above.
            await _client.ConnectAsync(new TcpClientOptions("127.0.0.1", _port, false));
        }

        public async Task DisposeAsync()
        {
            // The client is disposed first, and only then is the server stopped.
            _client.Dispose();
            await _f.Mediator.Send(new ApplyPrivenexApiConfiguration(false));
        }

        /// <summary>
        /// The client's processor is used as an IMediator, so Send serialises the request, waits
        /// for the server's reply and returns it typed.
        /// </summary>
        private IMediator Remote => _client.GetProcessor();

        [Fact]
        public async Task ClientQueriesAndCommandsAreAnsweredByTheHandlers()
        {
            var version = await Remote.Send(new PrivenexGetApiVersion());
            // The server reports API version 1.4.
            Assert.Equal((1, 4), (version.MajorVersion, version.MinorVersion));
            var status = await Remote.Send(new PrivenexGetStatus());
            // No method is open and no measurement runs until a test opens one.
            Assert.Equal((false, false), (status.IsMethodOpen, status.IsMeasurementRunning));
            Assert.Empty((await Remote.Send(new PrivenexListMethods { ListType = MethodListType.Realtime })).MethodNames);

            // Handler refusals come back as the server's error replies.
            Assert.Contains("Method must be open", (await Assert.ThrowsAnyAsync<CommunicationException>(() => Remote.Send(new PrivenexStartTest()))).Message);
            Assert.Contains("open cameras", (await Assert.ThrowsAnyAsync<CommunicationException>(() => Remote.Send(new PrivenexStopTest()))).Message);
            Assert.Contains("Method not open", (await Assert.ThrowsAnyAsync<CommunicationException>(() => Remote.Send(new PrivenexGetValues()))).Message);
            Assert.Contains("HighSpeedRecorderGroup", (await Assert.ThrowsAnyAsync<CommunicationException>(() => Remote.Send(new PrivenexTriggerHighSpeedAcquisition()))).Message);
            Assert.Contains("must be connected", (await Assert.ThrowsAnyAsync<CommunicationException>(() => Remote.Send(new PrivenexSetLight(true)))).Message);

            // The light device is created and connected through the local mediator, so the remote
            // SetLight, refused above, now succeeds.
            var light = await _f.Mediator.Send(new CreateLightControl());
            await _f.Mediator.Send(new ApplyLightControlConfiguration(light, 0, true));
            await Remote.Send(new PrivenexSetLight(true));
            // Reading the state locally shows that the remote command reached the same device.
            Assert.True(await _f.Mediator.Send(new TryToGetStateOfLightControl()));
        }

        [Fact]
        public async Task EveryContractMessageIsCreatedEmpty_AndAQuerySentAsAnObjectIsAnswered()
        {
            // As ApiClient.UI lists the loaded contract, creates the selected message empty, logs it and sends it.
            var resolver = ContractMessageTypeResolver.CreateFromAssemblies(typeof(PrivenexStartTest).Assembly);
            var factory = new DefaultMessageSerializerFactory(MessageSerializerType.Text, resolver);
            // Each contract name in the resolver yields one listed client message.
            Assert.Equal(resolver.MessageNames.Count(), MessageLister.ListAllClientMessages(resolver, factory).Count());
            // The message is created empty from its contract name and sent as a plain object, so
            // the reply comes back untyped and is checked with IsType.
            var version = await Remote.Send(MessageLister.CreateEmptyMessageInstanceFromName(resolver, "privenexGetApiVersion"));
            Assert.Equal(1, Assert.IsType<PrivenexApiVersion>(version).MajorVersion);
        }

        [Fact]
        public async Task OnAnOpenMethodTheClientReadsItsInfoAndMovesItsLineProbe()
        {
            var method = MeasurementTests.SaveMethod(_f, "apiMethod", "cam0");
            // The saved method's probe P1 is swapped for line probe L1 from (1,1,0) to (5,1,0).
            // The later position and length requests act on L1.
            method.DeleteProbe("P1");
            method.AddProbe(new LineProbe("L1", false, "mm", 4, new Line3D(new Point3D(1, 1, 0), new Point3D(5, 1, 0))));
            var records = _f.Container.GetInstance<IOfflineMethod2dRepository>().CreateRecordRepository("apiMethod");
            // One shallow offline record is saved, so ListRecords has exactly one record name to
            // report.
            var record = method.ToShallowOfflineMethod(records.GetNewRecordFolder());
            records.Save(record);
            var app = _f.Container.GetInstance<IDomainApp>();
            app.OpenMethod(method); // as OpenMethodHandler does behind its licence check
            // The method is closed in finally, so a failing assertion does not leave it open for
            // the other tests that share the fixture.
            try
            {
                Assert.True((await Remote.Send(new PrivenexGetStatus())).IsMethodOpen);
                Assert.Contains("apiMethod", (await Remote.Send(new PrivenexListMethods { ListType = MethodListType.Realtime })).MethodNames);
                Assert.Equal("apiMethod", (await Remote.Send(new PrivenexGetMethodInfo())).MethodId);
                Assert.Equal(new[] { record.RecordName }, (await Remote.Send(new PrivenexListRecords { MethodName = "apiMethod" })).RecordNames);

                var moved = new Line3D(new Point3D(2, 3, 0), new Point3D(6, 3, 0));
                await Remote.Send(new PrivenexSetLineProbePosition(moved));
                // The two lines are compared by their text form.
                Assert.Equal(moved.ToString(), (await Remote.Send(new PrivenexGetLineProbePosition())).Position.ToString());
                // A line a million millimetres away is refused with a message that names it as
                // outside.
                Assert.Contains("outside", (await Assert.ThrowsAnyAsync<CommunicationException>(() =>
                    Remote.Send(new PrivenexSetLineProbePosition(new Line3D(new Point3D(1e6, 0, 0), new Point3D(2e6, 0, 0)))))).Message);
                await Remote.Send(new PrivenexSetLength("L1", 3));
                // L1 is the only probe, so its L0 reflects the length of 3 just sent.
                Assert.Equal(3m, (await Remote.Send(new PrivenexGetMethodInfo())).ProbeInfos.Single().L0);
                // Setting a width on the line probe is refused.
                Assert.Contains("cannot take", (await Assert.ThrowsAnyAsync<CommunicationException>(() => Remote.Send(new PrivenexSetWidth("L1", 2)))).Message);
                // Without a licence no cameras are opened, so the test cannot start.
                Assert.Contains("cameras", (await Assert.ThrowsAnyAsync<CommunicationException>(() => Remote.Send(new PrivenexStartTest()))).Message);

                // Switching to the method already open with these settings keeps it open.
                await Remote.Send(new PrivenexSwitchMethod("apiMethod"));
                // The new distance comes back as AxisDistance through GetMethodInfo.
                await Remote.Send(new PrivenexChangeDistanceToMeasuringPlane(2));
                Assert.Equal(2m, (await Remote.Send(new PrivenexGetMethodInfo())).AxisDistance);
            }
            finally
            {
                app.CloseMethod();
            }

            // Opening its record for post-process is refused by the licence stand-in.
            Assert.Contains("license", (await Assert.ThrowsAnyAsync<CommunicationException>(() => Remote.Send(new PrivenexSwitchRecord("apiMethod", record.RecordName)))).Message);
        }

        [Fact]
        public async Task ASubscribedNotificationReachesTheClient_AndADialogOpenRefusesRequests()
        {
            // The notification handler runs on a background thread. The blocking collection lets
            // the test thread wait for it with a timeout.
            var started = new BlockingCollection<INotification>();
            var processor = _client.GetProcessor();
            // Registers a local handler for the notification type.
            processor.SubscribeMessageType(typeof(PrivenexTestStarted), started.Add, ThreadOption.BackgroundThread, true);
            // Asks the server to forward the event. Without this request the server does not send
            // the event to this client.
            await Remote.Send((IRequest)processor.TryCreateServerEventSubscriptionCommand(typeof(PrivenexTestStarted)));

            // As the measurement start reports it.
            _f.Container.GetInstance<IRealtimeMeasurementNotificationService>().NotifyStarted();
            // Waits at most 5000 ms for the notification to arrive.
            Assert.True(started.TryTake(out var notification, 5000));
            Assert.IsType<PrivenexTestStarted>(notification);

            _f.Dialogs.IsDialogOpen = true;
            try
            {
                // While the shared dialog service reports an open dialog, the server refuses even
                // a status query with UserInteractionRequiredFault.
                var fault = await Assert.ThrowsAnyAsync<CommunicationException>(() => Remote.Send(new PrivenexGetStatus()));
                Assert.Equal(CommunicationStatusCode.UserInteractionRequiredFault, fault.Code);
            }
            finally
            {
                // Reset in finally, because the dialog service belongs to the shared fixture.
                _f.Dialogs.IsDialogOpen = false;
            }
        }
    }
}
