/*
 * Drives the devices into failure: a TCP peer that closes its connection, a Modbus server that
 * goes away, a configuration read from XML without factors, and malformed or missing serial
 * replies through a pseudo-terminal Pty. It also covers a pulse generator mode that does not fit
 * its channel count, wrong configuration types and sizes, a second start or a dispose while
 * running, and missing drivers. Each check asserts the exception type or notification, and where
 * shown, that the device is not left running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using Privenex.Domain.Devices.Configurations;
using Privenex.Infrastructure;
using Utility.Messaging.Protocols.PulseGen;
using Utility.Messaging.Serial;
using Utility.Messaging.Tcp;
using Xunit;

namespace Privenex.Domain.Devices.Tests
{
    /// <summary>What the devices do when the peer leaves, answers badly or the configuration is wrong.</summary>
    public class ErrorPathTests
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own Devices.
        /// </summary>
        readonly Devices _devices = new();

        [Fact]
        public async Task DigitalInput_StopsAndWarns_WhenThePeerClosesTheConnection()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint for the
            // client configuration.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var device = _devices.Input(InputDeviceNames.DigitalInput);
            var notifications = new List<DeviceNotificationEventArgs>();
            device.NotificationOccurred += (_, e) => notifications.Add(e);
            await device.StartAsync(new DigitalInputConfiguration { ConnectionOptions = new TcpClientOptions("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, false) });
            (await listener.AcceptTcpClientAsync()).Dispose();
            // The accepted connection was disposed at once, so the device sees the peer close; it
            // must stop and raise at least one notification, the first of them a warning.
            Devices.WaitUntil(() => !device.IsRunning && notifications.Count > 0);
            Assert.Equal(NotificationType.Warning, notifications[0].NotificationType);
            listener.Stop();
        }

        [Fact]
        public async Task ModbusInput_FailsToRead_WhenTheServerIsGone()
        {
            var port = Devices.FreePort();
            var output = _devices.Output(OutputDeviceNames.ModbusOutput);
            await output.StartAsync(new ModbusOutputConfiguration { ConnectionOptions = new TcpServerOptions(port, false) });
            var input = _devices.Input(InputDeviceNames.ModbusInput);
            // The input connects as a client to the port the Modbus output serves on.
            await input.StartAsync(new ModbusInputConfiguration { ConnectionOptions = new TcpClientOptions("127.0.0.1", port, false) });
            await output.StopAsync();
            // Once the server is stopped, reading throws an IOException or a type derived from it,
            // which is why ThrowsAny is used.
            Assert.ThrowsAny<IOException>(() => input.ReadChannels());
            await input.StopAsync();
        }

        [Fact]
        public void ModbusInputConfiguration_Loads_FromARecordWithoutFactors()
        {
            // The XML gives ValueCount 2 and no factors; DataContractSerializer does not run
            // constructors, yet two factors of 1.0 are expected, one per value.
            var xml = XmlReader.Create(new StringReader("<ModbusInputConfiguration><ValueCount>2</ValueCount></ModbusInputConfiguration>"));
            var configuration = (ModbusInputConfiguration)new DataContractSerializer(typeof(ModbusInputConfiguration)).ReadObject(xml);
            Assert.Equal(new[] { 1.0, 1.0 }, configuration.ValueMultiplicationFactors);
        }

        [Fact]
        public async Task SerialInputs_ForgetTheValue_OnAMalformedReply_AndHeControllerRefusesToStartWithoutAnswer()
        {
            // The Pty ends its lines with "\r", and the queue below answers each request in turn.
            using var pty = new Pty("\r");
            // The first reply parses as 1.5 and the second, "abc", does not.
            var replies = new Queue<string>(new[] { "1.5\r", "abc\r" });
            pty.Answer(_ => replies.Dequeue());
            var epsilon = _devices.Input(InputDeviceNames.Epsilon3590Vhr);
            await epsilon.StartAsync(new Epsilon3590VhrInputConfiguration { ConnectionOptions = new SerialPortOptions(pty.PortName) });
            epsilon.ReadChannels();
            Assert.Equal(1.5, Assert.Single(epsilon.Channels).LastValue);
            epsilon.ReadChannels();
            // After the malformed reply the channel's last value is cleared to null instead of
            // keeping 1.5.
            Assert.Null(Assert.Single(epsilon.Channels).LastValue);
            await epsilon.StopAsync();

            // No answer is registered on this Pty, so the controller gets no reply and its start
            // must time out with a "not responding" message.
            using var silent = new Pty("\n");
            var he = _devices.Input(InputDeviceNames.HeController);
            var error = await Assert.ThrowsAsync<TimeoutException>(() => he.StartAsync(new HeControllerInputConfiguration { ConnectionOptions = new SerialPortOptions(silent.PortName) }));
            Assert.Contains("not responding", error.Message);
            Assert.False(he.IsRunning);
        }

        [Fact]
        public async Task PulseGen_RefusesDifferentialModeOnAnOddChannelCount_AndStops()
        {
            using var pty = new Pty("\n");
            // The identity reply reports three channels, an odd count, so Differential mode is
            // refused and the device does not stay running.
            pty.Answer(line => line == "DEV" ? "DORRIRO PULSEGEN 3 CHANNEL\n" : "VER HW:1 SW:5\n");
            var device = _devices.Output(OutputDeviceNames.PulseGen);
            await Assert.ThrowsAsync<InvalidOperationException>(() => device.StartAsync(new PulseGenOutputConfiguration
            {
                ConnectionOptions = new SerialPortOptions(pty.PortName), OutputMode = PulseGenOutputMode.Differential
            }));
            Assert.False(device.IsRunning);
        }

        [Fact]
        public async Task Devices_RejectWrongConfigurations_AndReportMissingDrivers()
        {
            var digital = _devices.Output(OutputDeviceNames.DigitalOutput);
            // Passing a configuration of another device's type is refused with ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => digital.StartAsync(new DoliConfiguration()));
            await Assert.ThrowsAsync<ArgumentException>(() => _devices.Output(OutputDeviceNames.ModbusOutput).StartAsync(
                new ModbusOutputConfiguration { ValueCount = 2, ValueMultiplicationFactors = new[] { 1.0 } }));
            // DeviceAddress 248 is rejected in the setter itself, before any start.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ModbusInputConfiguration { DeviceAddress = 248 });

            var port = Devices.FreePort();
            await digital.StartAsync(new DigitalOutputConfiguration { ConnectionOptions = new TcpServerOptions(port, false) });
            // A second start and a dispose while running are both refused with
            // InvalidOperationException; StopAsync then shuts the device down.
            await Assert.ThrowsAsync<InvalidOperationException>(() => digital.StartAsync(new DigitalOutputConfiguration { ConnectionOptions = new TcpServerOptions(port, false) }));
            Assert.Throws<InvalidOperationException>(() => digital.Dispose());
            await digital.StopAsync();

            // Missing drivers or hardware are reported as LocalizableException with a readable
            // message.
            var advantech = await Assert.ThrowsAsync<LocalizableException>(() => _devices.Input(InputDeviceNames.AdvantechInput).StartAsync(new AdvantechInputConfiguration { DeviceId = 0 }));
            Assert.Equal("The Advantech driver is not installed.", advantech.Message);
            var mcc = await Assert.ThrowsAsync<LocalizableException>(() => _devices.Output(OutputDeviceNames.Mcc).StartAsync(new MccOutputConfiguration()));
            Assert.Equal("The MCC device has no analog outputs.", mcc.Message);
        }
    }
}
