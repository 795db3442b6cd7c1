/*
 * Drives each input device against a local peer that plays the instrument: a TCP listener, a
 * Modbus output device from the same container, or a pseudo-terminal from Pty. Each test gets the
 * device by name from its Devices helper, starts it with a configuration that points at the peer,
 * and then makes the peer send or answer. Devices that receive values on their own are polled with
 * WaitUntil. Devices that answer requests are read at once with ReadChannels. The controller test
 * instead checks the commands the device sends, in order.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Domain.Devices.Configurations;
using Privenex.Infrastructure;
using Utility.Messaging.Serial;
using Utility.Messaging.Tcp;
using Xunit;

namespace Privenex.Domain.Devices.Tests
{
    /// <summary>Each input device turns its peer's messages into channel values.</summary>
    public class InputDeviceTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test resolves its devices from
        /// its own container.
        /// </summary>
        readonly Devices _devices = new();

        /// <summary>
        /// Reads the last value of the channel at a zero-based position in the device's channel
        /// order. Null means no value is held, as after StopAsync in the first test.
        /// </summary>
        static double? Value(IInputDevice device, int channel) => device.Channels.ElementAt(channel).LastValue;

        [Fact]
        public async Task DigitalInput_TakesTheValuesOfEachGenericTextLine()
        {
            // Port 0 lets the OS choose a free port; the test is the server and the digital input
            // connects to it as a client.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var device = _devices.Input(InputDeviceNames.DigitalInput);
            // ValueCount 2 gives channels 0 and 1, one for each value in the line sent below.
            await device.StartAsync(new DigitalInputConfiguration
            {
                ConnectionOptions = new TcpClientOptions("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, false), ValueCount = 2
            });
            using var peer = await listener.AcceptTcpClientAsync();
            // Values are separated by '|' and the line ends with CRLF, so 1.5 goes to channel 0
            // and -2 to channel 1.
            await new StreamWriter(peer.GetStream()) { AutoFlush = true }.WriteAsync("1.5|-2\r\n");
            // Channel 1 takes the line's last value, so once it reads -2, channel 0 is checked
            // without another wait.
            Devices.WaitUntil(() => Value(device, 1) == -2);
            Assert.Equal(1.5, Value(device, 0));
            await device.StopAsync();
            // Stopping the device clears its channel values back to null.
            Assert.Null(Value(device, 0));
            listener.Stop();
        }

        [Fact]
        public async Task ModbusInput_ReadsTheRegistersTheModbusOutputServes()
        {
            // The output is the Modbus server on a free port and the input connects to it as a
            // client, so neither end needs outside hardware.
            var port = Devices.FreePort();
            var output = _devices.Output(OutputDeviceNames.ModbusOutput);
            await output.StartAsync(new ModbusOutputConfiguration
            {
                ConnectionOptions = new TcpServerOptions(port, false), ValueCount = 2, DataType = ModbusDataType.Float32, ValueMultiplicationFactors = new[] { 1.0, 10.0 }
            });
            var input = _devices.Input(InputDeviceNames.ModbusInput);
            await input.StartAsync(new ModbusInputConfiguration
            {
                ConnectionOptions = new TcpClientOptions("127.0.0.1", port, false), ValueCount = 2, DataType = ModbusDataType.Float32, ValueMultiplicationFactors = new[] { 1.0, 0.5 }
            });
            try
            {
                // Worked example: 1.5 on channel 1 is scaled by the output's factor 10 to 15, then
                // by the input's 0.5 to 7.5; channel 0 is sent nothing and reads 0.
                _devices.Send(OutputDeviceNames.ModbusOutput, 1.5, "1");
                // ReadChannels reads the registers synchronously, so the values can be checked
                // right after it returns.
                input.ReadChannels();
                Assert.Equal(new double?[] { 0, 7.5 }, input.Channels.Select(c => c.LastValue));
            }
            finally
            {
                // The input, which is the client, is stopped before the output that serves it.
                await input.StopAsync();
                await output.StopAsync();
            }
        }

        [Fact]
        public async Task Zp500N_TakesTheForceReadingsTheGaugeSends()
        {
            using var pty = new Pty();
            var device = _devices.Input(InputDeviceNames.Zp500N);
            await device.StartAsync(new Zp500NInputConfiguration { ConnectionOptions = new SerialPortOptions(pty.PortName) });
            // The reading is written without a line ending.
            pty.Peer.Write("123.45");
            Devices.WaitUntil(() => Value(device, 0) == 123.45);
            await device.StopAsync();
        }

        [Fact]
        public async Task PixConnect_ReadsTheMainTemperatureOnEachRead()
        {
            // The peer splits the device's requests on carriage returns.
            using var pty = new Pty("\r");
            // Only the ?T request gets a reply; any other line is read and left unanswered.
            pty.Answer(line => line == "?T" ? "!T=25.5°C\r" : null);
            var device = _devices.Input(InputDeviceNames.PixConnect);
            await device.StartAsync(new PixConnectInputConfiguration { ConnectionOptions = new SerialPortOptions(pty.PortName) });
            // The read sends ?T and takes 25.5 from the reply into channel 0.
            device.ReadChannels();
            Assert.Equal(25.5, Value(device, 0));
            await device.StopAsync();
        }

        [Fact]
        public async Task HeController_StartsTheTest_AndStopsAllWhenARealtimeMeasurementStops()
        {
            // The controller's commands end with a newline; every command is recorded and
            // acknowledged with OK.
            using var pty = new Pty("\n");
            // Take blocks until the next command arrives, so the asserts below also check the
            // order of the commands.
            var received = new BlockingCollection<string>();
            pty.Answer(line =>
            {
                received.Add(line);
                return "OK\n";
            });
            // The controller interface is resolved from the same container that the HeController
            // input device, started next, comes from.
            var device = _devices.Container.GetInstance<IHeControllerDevice>();
            await _devices.Input(InputDeviceNames.HeController).StartAsync(new HeControllerInputConfiguration { ConnectionOptions = new SerialPortOptions(pty.PortName) });
            Assert.Equal("SA", received.Take()); // the start checks that the controller answers
            Assert.True(device.IsReady);

            await device.StartTest();
            Assert.Equal("ST", received.Take());
            // 3.5 goes out as 00035: the value times ten, padded to five digits.
            device.NotifyPointCenterDistanceMm(3.5);
            Assert.Equal("PD|00035", received.Take());
            // A notification that a realtime measurement stopped makes the controller send SA
            // again.
            EventNotifier.Publish(new MeasurementNotification(false, MeasurementStatusType.Stopped, true));
            Assert.Equal("SA", received.Take());
            await _devices.Input(InputDeviceNames.HeController).StopAsync();
        }
    }
}
