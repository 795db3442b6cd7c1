/*
 * Runs the serial transport end to end over two linked pseudo-terminals made by socat, each
 * exposed as a symlink in a temp directory. A server on one end answers a Ping. It then pushes a
 * subscribed Tick to a client on the other end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Prism.Events;
using Utility.Messaging.Common;
using Utility.Messaging.Serial;
using Utility.Messaging.Utilities;
using Xunit;

namespace Utility.Messaging.Tests
{
    public class SerialTests
    {
        [Fact]
        public async Task SerialServerAndClient_TalkOverALinkedPseudoTerminalPair()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string serverPort = Path.Combine(dir, "server"), clientPort = Path.Combine(dir, "client");
            // raw and echo=0 pass the bytes through unchanged and keep the terminal from echoing
            // the client's writes back to it.
            using var socat = Process.Start("socat", $"pty,raw,echo=0,link={serverPort} pty,raw,echo=0,link={clientPort}");
            try
            {
                // socat creates the links only after it starts, so opening the ports before they
                // exist would fail.
                Loopback.WaitUntil(() => File.Exists(serverPort) && File.Exists(clientPort));
                var events = new EventAggregator();
                using var server = ConnectionFactory.CreateServer(ConnectionType.Serial, Loopback.CreateFactory(), Loopback.CreateMediator(), events);
                server.Start(new SerialPortOptions(serverPort));
                using var client = ConnectionFactory.CreateClient(ConnectionType.Serial, Loopback.CreateFactory());
                await client.ConnectAsync(new SerialPortOptions(clientPort));
                var processor = client.GetProcessor();

                // The handler adds one, so 7 comes back as 8.
                Assert.Equal(8, (await processor.Send(new Ping { Value = 7 })).Value);

                var received = new TaskCompletionSource<Tick>();
                // The local handler is registered before subscribing, so the pushed Tick cannot
                // arrive unobserved.
                processor.SubscribeMessageType<Tick>(received.SetResult);
                await processor.Send(processor.TryCreateServerEventSubscriptionCommand<Tick>());
                events.PublishMessageEvent(new Tick { N = 4 });
                Assert.Equal(4, (await received.Task.WaitAsync(TimeSpan.FromSeconds(5))).N);
            }
            finally
            {
                // The using-declared server and client are disposed at the end of the try block,
                // before socat is killed here; the kill runs even when an assertion fails.
                socat.Kill();
            }
        }
    }
}
