/*
 * Speaks the server's wire protocol directly, without the client library. Over raw TCP, each
 * request is one line of JSON and each reply is one line echoing the request's "tn" transaction
 * number. Subscribed plain notifications follow as lines on the same stream, and background
 * notifications arrive as UDP datagrams. With the web front end enabled, the same port also serves
 * an HTTP page, JSON commands on /cmd and binary frames on /cam/N.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Utility.Messaging.Common;
using Utility.Messaging.Utilities;
using Xunit;

namespace Utility.Messaging.Tests
{
    public class TcpServerTests
    {
        /// <summary>
        /// Works only because each request gets exactly one reply line before anything else is
        /// sent.
        /// </summary>
        private static JObject Ask(StreamWriter writer, StreamReader reader, string json)
        {
            writer.WriteLine(json);
            return JObject.Parse(reader.ReadLine());
        }

        [Fact]
        public void CommandServer_AnswersListAndRequestsWithTheirTransactionNumber_PushesEvents_AndSendsBackgroundNotificationsAsDatagrams()
        {
            using var loopback = new Loopback();
            using var tcp = new TcpClient("127.0.0.1", loopback.Port) { ReceiveTimeout = 5000 };
            // Datagrams go to the client's TCP endpoint port, so the UDP socket binds that same
            // port number; both timeouts turn a missing message into an exception instead of a
            // hang.
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)tcp.Client.LocalEndPoint).Port)) { Client = { ReceiveTimeout = 5000 } };
            var reader = new StreamReader(tcp.GetStream());
            var writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\n" };

            var list = Ask(writer, reader, "{\"name\":\"list\",\"tn\":1}");
            Assert.Equal("messageList", (string)list["name"]);
            Assert.Equal(1, (int)list["tn"]);
            Assert.Contains("ping", list["messageNames"].Values<string>());

            var pong = Ask(writer, reader, "{\"name\":\"ping\",\"tn\":7,\"value\":41}");
            // tn 7 is echoed and 41 becomes 42.
            Assert.Equal(("pong", 7, 42), ((string)pong["name"], (int)pong["tn"], (int)pong["value"]));

            var unknown = Ask(writer, reader, "{\"name\":\"nosuch\",\"tn\":8}");
            // An unresolvable name is reported as an error object with a code; the connection
            // stays open.
            Assert.Equal((int)CommunicationStatusCode.MessageTypeCouldNotBeResolved, (int)unknown["code"]);

            // Code 0 means the subscription succeeded.
            Assert.Equal(0, (int)Ask(writer, reader, "{\"name\":\"subscribe\",\"tn\":9,\"event\":\"tick\"}")["code"]);
            loopback.Events.PublishMessageEvent(new Tick { N = 5 });
            // The pushed Tick arrives as an unsolicited line with no request before it.
            var tick = JObject.Parse(reader.ReadLine());
            Assert.Equal(("tick", 5), ((string)tick["name"], (int)tick["n"]));

            Assert.Equal(0, (int)Ask(writer, reader, "{\"name\":\"subscribe\",\"tn\":10,\"event\":\"frame\"}")["code"]);
            loopback.Events.PublishMessageEvent(new Frame { N = 3 });
            IPEndPoint from = null;
            // The datagram body is the same JSON text as a stream line.
            var frame = JObject.Parse(Encoding.UTF8.GetString(udp.Receive(ref from)));
            Assert.Equal(("frame", 3), ((string)frame["name"], (int)frame["n"]));
        }

        [Fact]
        public async Task WebFrontEnd_ServesPage_CarriesCommandsOnCmd_AndStreamsFramesToCamClients()
        {
            string page = Path.GetTempFileName();
            File.WriteAllText(page, "<html>front end</html>");
            // A one-line page in a temp file makes the HTTP body easy to check exactly.
            using var loopback = new Loopback(o => { o.UseWebSocket = true; o.HttpFilePath = page; });

            using (var http = new TcpClient("127.0.0.1", loopback.Port))
            {
                var stream = http.GetStream();
                stream.Write(Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: x\r\n\r\n"));
                // ReadToEnd returns only when the server closes the connection, so the response
                // must end after the page body.
                string response = new StreamReader(stream).ReadToEnd();
                Assert.StartsWith("HTTP/1.1 200 OK", response);
                Assert.EndsWith("<html>front end</html>", response);
            }

            // One 10-second token bounds every WebSocket connect, send and receive below.
            var ct = new CancellationTokenSource(10000).Token;
            using var cmd = new ClientWebSocket();
            await cmd.ConnectAsync(new Uri($"ws://127.0.0.1:{loopback.Port}/cmd"), ct);
            // /cmd takes the same newline-terminated JSON as raw TCP.
            await cmd.SendAsync(Encoding.UTF8.GetBytes("{\"name\":\"ping\",\"tn\":1,\"value\":1}\n"), WebSocketMessageType.Text, true, ct);
            var reply = JObject.Parse(await ReceiveText(cmd, ct));
            Assert.Equal(("pong", 1, 2), ((string)reply["name"], (int)reply["tn"], (int)reply["value"]));

            using var cam = new ClientWebSocket();
            await cam.ConnectAsync(new Uri($"ws://127.0.0.1:{loopback.Port}/cam/2"), ct);
            // The /cam/2 socket joins distributor 2 asynchronously; sending before it registers
            // would reach no client.
            Loopback.WaitUntil(() => loopback.Server.MessageDistributors.Get(2).Count == 1);
            await loopback.Server.MessageDistributors.Get(2).SendToAllAsync(new byte[] { 1, 2, 3 }, ct);
            var buffer = new byte[16];
            var received = await cam.ReceiveAsync(buffer, ct);
            Assert.Equal((WebSocketMessageType.Binary, 3), (received.MessageType, received.Count));
            // The three bytes arrive as a single binary message.
            Assert.Equal(new byte[] { 1, 2, 3 }, buffer.Take(3));
        }

        private static async Task<string> ReceiveText(WebSocket socket, CancellationToken ct)
        {
            var text = new StringBuilder();
            var buffer = new byte[4096];
            WebSocketReceiveResult result;
            do
            {
                // A text reply may span several WebSocket frames, so chunks are appended until
                // EndOfMessage.
                result = await socket.ReceiveAsync(buffer, ct);
                text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
            } while (!result.EndOfMessage);

            return text.ToString();
        }
    }
}
