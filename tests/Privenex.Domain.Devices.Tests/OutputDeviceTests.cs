/*
 * Starts each output device against a local peer and checks the exact text or bytes it emits after
 * Devices.Send pushes one value through RealTimeValuesSender. Devices that serve TCP are reached
 * through Connect, and ReadUntil reads up to a protocol delimiter within five seconds. Serial
 * devices talk to a Pty. A serial server is stopped with StopSerialServer, which closes the peer
 * while StopAsync is pending. Requests that go up to the application, such as Mercury RT's start
 * and HP Video's values query, are answered by the mediator handlers in Peers.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Configurations;
using Utility.Messaging.Serial;
using Utility.Messaging.Tcp;
using Xunit;

namespace Privenex.Domain.Devices.Tests
{
    /// <summary>Each output device sends what RealTimeValuesSender passes it, in its own protocol.</summary>
    public class OutputDeviceTests
    {
        readonly Devices _devices = new();

        /// <summary>
        /// The reader and the writer share one TcpClient stream, so the test reads and writes over
        /// the same connection.
        /// </summary>
        static StreamReader Connect(int port, out StreamWriter writer)
        {
            var tcp = new TcpClient("127.0.0.1", port);
            writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
            Thread.Sleep(300); // the server subscribes the new client to its events
            return new StreamReader(tcp.GetStream());
        }

        /// <summary>
        /// Reads one character at a time until the delimiter or end of stream and drops the
        /// delimiter, so "OK!" gives "OK". WaitAsync throws after five seconds if neither comes.
        /// </summary>
        static Task<string> ReadUntil(StreamReader reader, char delimiter) => Task.Run(() =>
        {
            var text = "";
            for (int c; (c = reader.Read()) >= 0 && c != delimiter;)
                text += (char)c;
            return text;
        }).WaitAsync(TimeSpan.FromSeconds(5));

        /// <summary>A serial server stops once its port closes, so the peer goes first.</summary>
        static void StopSerialServer(IOutputDevice device, Pty pty)
        {
            // Disposing the Pty kills socat and closes the peer, which lets the pending stop end;
            // a stop that hasn't ended within 15 s fails the test.
            var stopping = device.StopAsync();
            pty.Dispose();
            Assert.True(stopping.Wait(15000));
        }

        [Fact]
        public async Task DigitalOutput_SendsValuesUpToTheLastEnabledChannel_AsAGenericTextLine()
        {
            var device = _devices.Output(OutputDeviceNames.DigitalOutput);
            var port = Devices.FreePort();
            // ValueCount 3 gives channels 0 to 2, and only channel 1 is sent below.
            await device.StartAsync(new DigitalOutputConfiguration { ConnectionOptions = new TcpServerOptions(port, false), ValueCount = 3 });
            try
            {
                var reader = Connect(port, out _);
                _devices.Send(OutputDeviceNames.DigitalOutput, 1.5, "1");
                // Channel 0 has no value and comes out empty, and nothing follows channel 1, the
                // last one with a value, so the line is "|1.5".
                Assert.Equal("|1.5", await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(5)));
            }
            finally
            {
                await device.StopAsync();
            }
        }

        [Fact]
        public async Task MercuryRt_SendsValuesOnlyAfterTheClientStartedWithNotifications()
        {
            var device = _devices.Output(OutputDeviceNames.MercuryRt);
            var port = Devices.FreePort();
            await device.StartAsync(new MercuryRtConfiguration { ConnectionOptions = new TcpServerOptions(port, false) });
            try
            {
                var reader = Connect(port, out var writer);
                // This value is sent before START AUTO, so nothing is written for it and the first
                // reply read must be OK.
                _devices.Send(OutputDeviceNames.MercuryRt, 1.5, "0");
                // START AUTO reaches MercuryRtStartHandler through the mediator, which turns value
                // notifications on.
                await writer.WriteAsync("START AUTO!");
                Assert.Equal("OK", await ReadUntil(reader, '!'));
                // With notifications on, 2.5 comes out as "2.5" ended by '!'.
                _devices.Send(OutputDeviceNames.MercuryRt, 2.5, "0");
                Assert.Equal("2.5", await ReadUntil(reader, '!'));
            }
            finally
            {
                await device.StopAsync();
            }
        }

        [Fact]
        public async Task Doli_SendsScaledValuesInBinaryFramesOverTheSerialPort()
        {
            var pty = new Pty();
            var device = _devices.Output(OutputDeviceNames.DoliOutput);
            await device.StartAsync(new DoliConfiguration { ComPort = { PortName = pty.PortName } });
            try
            {
                Thread.Sleep(300); // the server subscribes to the values
                _devices.Send(OutputDeviceNames.DoliOutput, 1.5, "A");
                // A frame can arrive over several reads, so reading goes on until at least four
                // bytes are in and the last is 0x03.
                var frame = new byte[64];
                var count = 0;
                while (count < 4 || frame[count - 1] != 0x03)
                    count += pty.Peer.Read(frame, count, frame.Length - count);
                // start, control byte (values A), 1.5 x 10000 as int, CRC, end
                Assert.Equal(new byte[] { 0x10, 0x02, 0x03, 0x98, 0x3A, 0x00, 0x00, 0xEA, 0xAF, 0x10, 0x03 }, frame.Take(count));
            }
            finally
            {
                StopSerialServer(device, pty);
            }
        }

        [Fact]
        public async Task HpVideo_AnswersTheValuesCommand_WithTheValuesLastSent()
        {
            var pty = new Pty("\n");
            var device = _devices.Output(OutputDeviceNames.HpVideo);
            await device.StartAsync(new HpVideoConfiguration { ComPort = new SerialPortOptions(pty.PortName) });
            try
            {
                // Channel L gets 1.25, and the sender stays alive until the end of the try block.
                using var sender = _devices.Send(OutputDeviceNames.HpVideo, 1.25, "L");
                // V reaches HpVideoValuesHandler through the mediator, which answers with the
                // device's last values; Q, which was not sent, reads -999.00000.
                pty.Peer.Write("V");
                Assert.Equal("L   1.25000Q-999.00000", pty.Peer.ReadLine());
            }
            finally
            {
                StopSerialServer(device, pty);
            }
        }

        [Fact]
        public async Task PulseGen_DetectsTheUnit_AndIssuesPulsesForTheValueIncrements()
        {
            using var pty = new Pty("\n");
            var received = new System.Collections.Concurrent.BlockingCollection<string>();
            pty.Answer(line =>
            {
                received.Add(line);
                // DEV and VER answer the identification queries; every other command is
                // acknowledged with its first word and <ok>.
                return line switch { "DEV" => "DORRIRO PULSEGEN 2 CHANNEL\n", "VER" => "VER HW:1 SW:4\n", _ => line.Split(' ')[0] + " <ok>\n" };
            });
            var device = _devices.Output(OutputDeviceNames.PulseGen);
            await device.StartAsync(new PulseGenOutputConfiguration { ConnectionOptions = new SerialPortOptions(pty.PortName) });
            try
            {
                // The unit's identification gives the device two channels, named 0 and 1.
                Assert.Equal(new[] { "0", "1" }, device.Channels.Select(c => c.Name));
                // With IncrementSize 0.001 set in Send, 0.005 on channel 1 is 0.005 / 0.001 = 5
                // pulses, with 0 for channel 0, giving POS 0|5.
                _devices.Send(OutputDeviceNames.PulseGen, 0.005, "1");
                // The consuming enumerable skips the setup commands and waits for the first POS
                // command.
                Assert.Equal("POS 0|5", received.GetConsumingEnumerable().First(l => l.StartsWith("POS")));
            }
            finally
            {
                await device.StopAsync();
            }
        }
    }
}
