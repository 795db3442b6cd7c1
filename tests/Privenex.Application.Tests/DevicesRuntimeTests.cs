/*
 * Runs device commands end to end through the mediator: an output device saved to run on start,
 * the MercuryRt TCP protocol, the HpVideo serial protocol and the light control. The peers are
 * real: TCP clients on loopback ports picked by FreePort, and a pseudo-terminal pair made by socat
 * for the serial device. Tests that switch a device on switch it off again in a finally block,
 * because every test in the class shares one fixture and its container. The constructor puts a
 * fake light control factory into that container before each test.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using Privenex.Application.Requests.Devices.Commands;
using Privenex.Application.Requests.Devices.Commands.DigitalOutput;
using Privenex.Application.Requests.Devices.Commands.HpVideoOutput;
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Application.Requests.Devices.Commands.MercuryRt;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries;
using Privenex.Application.Requests.Devices.Queries.LightControl;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.LightControl;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>
    /// Devices started from their saved configurations, against peers on 127.0.0.1 or a socat pty
    /// pair, and the light control over the fake light device of 014.
    /// </summary>
    public class DevicesRuntimeTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public DevicesRuntimeTests(AppFixture fixture)
        {
            _f = fixture;
            // The fake factory type is looked up by its full name in the assembly that declares
            // ILightControlDeviceFactory.
            var fakeLights = typeof(ILightControlDeviceFactory).Assembly.GetType("Privenex.Domain.Devices.LightControl.FakeLightControlDeviceFactory");
            // xUnit builds a new class instance for each test, so this registration is repeated
            // before every test and the light tests never reach a real serial light.
            _f.Container.Configure(c => c.For(typeof(ILightControlDeviceFactory)).Use(fakeLights));
        }

        /// <summary>
        /// Binds port 0 so the OS assigns a free port, reads the number, then releases the port so
        /// a device can bind it.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The reader and the writer share one TCP stream. AutoFlush sends each WriteAsync at once,
        /// so a command reaches the server without an explicit Flush.
        /// </summary>
        internal static StreamReader Connect(int port, out StreamWriter writer)
        {
            var tcp = new TcpClient("127.0.0.1", port);
            writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
            Thread.Sleep(300); // the server subscribes the new client to its events
            return new StreamReader(tcp.GetStream());
        }

        /// <summary>
        /// Blocking reads run on a pool thread, one character at a time, until the delimiter or the
        /// end of the stream. The delimiter is dropped, so "OK!" gives "OK". If no answer arrives
        /// within 5 s, WaitAsync throws TimeoutException.
        /// </summary>
        internal static Task<string> ReadUntil(StreamReader reader, char delimiter) => Task.Run(() =>
        {
            var text = "";
            for (int c; (c = reader.Read()) >= 0 && c != delimiter;)
                text += (char)c;
            return text;
        }).WaitAsync(TimeSpan.FromSeconds(5));

        [Fact]
        public async Task StartActiveOutputDevices_StartsTheOutputSavedToRunOnStart_UntilStopOutputDevices()
        {
            var port = FreePort();
            await _f.Mediator.Send(new SaveDigitalOutputConfiguration(new DigitalOutputConfigurationDto
                { RunOnApplicationStart = true, ValueCount = 2, ConnectionOptions = new TcpServerOptionsDto { PortNumber = port } }));

            // Only the digital output is saved with RunOnApplicationStart, and starting it is
            // expected to return an empty collection.
            Assert.Empty(await _f.Mediator.Send(new StartActiveOutputDevices()));
            var running = Assert.Single(await _f.Mediator.Send(new GetRunningOutputDevices()));
            Assert.Equal(OutputDeviceNames.DigitalOutput, running.DeviceName);
            // A successful connect shows that the output's TCP server listens on the saved port;
            // the client is disposed at once.
            using (new TcpClient("127.0.0.1", port)) { }

            await _f.Mediator.Send(new StopOutputDevices());
            Assert.Empty(await _f.Mediator.Send(new GetRunningOutputDevices()));
            // The query is expected to list exactly the port names the OS reports.
            Assert.Equal(SerialPort.GetPortNames(), await _f.Mediator.Send(new GetAvailablePortNames()));
        }

        [Fact]
        public async Task MercuryRtPeerCommandsReachTheirHandlers_AndAreAnsweredInItsProtocol()
        {
            var port = FreePort();
            await _f.Mediator.Send(new SaveMercuryRtConfiguration(new MercuryRtConfigurationDto { ConnectionOptions = new TcpServerOptionsDto { PortNumber = port } }));
            // true starts the MercuryRt server on the saved port; the false call in finally stops
            // it again.
            await _f.Mediator.Send(new ApplyMercuryRtConfiguration(true));
            try
            {
                var reader = Connect(port, out var writer);
                // Commands and answers both end in '!', so each ReadUntil with '!' takes exactly
                // one answer.
                await writer.WriteAsync("LISTPROJECTS!");
                Assert.Equal("OK", await ReadUntil(reader, '!'));
                // Start and value requests reach their handlers, which refuse without an open method.
                await writer.WriteAsync("START AUTO!");
                Assert.Equal("ERROR", await ReadUntil(reader, '!'));
                await writer.WriteAsync("GETVALS!");
                Assert.Equal("ERROR", await ReadUntil(reader, '!'));
            }
            finally
            {
                await _f.Mediator.Send(new ApplyMercuryRtConfiguration(false));
            }
        }

        [Fact]
        public async Task HpVideoPeerAsksForValues_AndTheHandlerAnswersWithTheDevicesValues()
        {
            // socat links a pty pair into this temporary folder: "device" is opened by the
            // application and "peer" by the test.
            var dir = Directory.CreateTempSubdirectory("pty").FullName;
            var socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/device pty,raw,echo=0,link={dir}/peer");
            // socat creates the links after it starts, so the test polls for both for up to 5000
            // ms.
            Assert.True(SpinWait.SpinUntil(() => File.Exists($"{dir}/device") && File.Exists($"{dir}/peer"), 5000));
            // NewLine "\n" makes ReadLine stop at a line feed, and the read timeout turns a
            // missing answer into a TimeoutException.
            using var peer = new SerialPort($"{dir}/peer", 115200) { NewLine = "\n", ReadTimeout = 5000 };
            peer.Open();
            await _f.Mediator.Send(new SaveHpVideoConfiguration(new HpVideoConfigurationDto { ComPort = new ComPortDto { PortName = $"{dir}/device" } }));
            await _f.Mediator.Send(new ApplyHpVideoOutputConfiguration(true));
            try
            {
                peer.Write("V");
                // No measurement has sent values yet, so both channels are undefined.
                Assert.Equal("L-999.00000Q-999.00000", peer.ReadLine());
            }
            finally
            {
                await _f.Mediator.Send(new ApplyHpVideoOutputConfiguration(false));
                // Killing socat removes the pty pair.
                socat.Kill();
            }
        }

        [Fact]
        public async Task LightControl_IsConfiguredConnectedSwitchedAndRestoredOverTheFakeLight()
        {
            var light = await _f.Mediator.Send(new CreateLightControl());
            Assert.Equal(SerialPort.GetPortNames(), light.PortNames);
            light.DeviceName = "Fake Light";
            light.PortName = "ttyFake";
            light.TriggerMode = TriggerModeDto.Falling;
            light.RunOnApplicationStart = true;
            // Index 0 is the slot that every later save, apply and state call refers to; slot 5 is
            // expected to throw IndexOutOfRangeException at the end.
            await _f.Mediator.Send(new SaveLightControlConfiguration(light, 0));
            await _f.Mediator.Send(new ApplyLightControlConfiguration(light, 0, true));

            await _f.Mediator.Send(new SetStateOfLightControl(true));
            // The state is read both without an index and for slot 0, and both reads must report
            // the light as on.
            Assert.Equal((true, true), (await _f.Mediator.Send(new TryToGetStateOfLightControl()), await _f.Mediator.Send(new TryToGetStateOfLightControl(0))));

            // The connected light claims its port; a fake light also answers on this machine's last serial port, if any.
            Assert.Equal(SerialPort.GetPortNames().Any() ? 2 : 1, await _f.Mediator.Send(new DetectAndRestoreLightControlDevices()));
            var restored = await _f.Mediator.Send(new LoadLightControlConfiguration(0));
            Assert.Equal(("Fake Light", "ttyFake", TriggerModeDto.Falling), (restored.DeviceName, restored.PortName, restored.TriggerMode));
            // After detection and restore, slot 0 is expected to report the light as off.
            Assert.False(await _f.Mediator.Send(new TryToGetStateOfLightControl(0)));

            await _f.Mediator.Send(new ApplyLightControlConfiguration(light, 0, false));
            // Once slot 0 is switched off, its state query gives null instead of false.
            Assert.Null(await _f.Mediator.Send(new TryToGetStateOfLightControl(0)));
            await Assert.ThrowsAsync<IndexOutOfRangeException>(() => _f.Mediator.Send(new ApplyLightControlConfiguration(light, 5, true)));
        }
    }
}
