/*
 * Starts the API output device twice on the same free port. First it runs in plain TCP mode, where
 * a line of JSON naming "list" is answered with one line listing the API messages. Then it runs
 * with UseWebSocket set, where an HTTP GET of the root path returns the API page. Each run is
 * stopped in a finally block so the port is free for the next start.
 */
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Configurations;
using Utility.Messaging.Tcp;
using Xunit;

namespace Privenex.Domain.Devices.Tests
{
    public class ApiServerTests
    {
        [Fact]
        public async Task PrivenexApi_ListsTheApiMessagesToATcpClient_AndServesItsPageOverWebSocketPort()
        {
            var devices = new Devices();
            var api = devices.Output(OutputDeviceNames.PrivenexApi);
            // One free port is used for both runs, so the first stop must release it before the
            // second start.
            var port = Devices.FreePort();
            await api.StartAsync(new PrivenexApiConfiguration { ConnectionOptions = new TcpServerOptions(port, false) });
            try
            {
                using var tcp = new TcpClient("127.0.0.1", port);
                // AutoFlush and a CRLF line ending make each request go out at once as a single
                // terminated line.
                var writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                await writer.WriteLineAsync("{\"name\":\"list\",\"tn\":1}");
                // The reply is read as one line, so the whole message list must arrive on a single
                // line.
                var list = await new StreamReader(tcp.GetStream()).ReadLineAsync();
                Assert.Contains("\"messageList\"", list);
                Assert.Contains("\"privenexStartTest\"", list);
            }
            finally
            {
                await api.StopAsync();
            }

            await api.StartAsync(new PrivenexApiConfiguration { ConnectionOptions = new TcpServerOptions(port, false) { UseWebSocket = true } });
            try
            {
                // In WebSocket mode the same port also answers plain HTTP, and the root page is
                // checked by its title.
                var page = await new HttpClient().GetStringAsync($"http://127.0.0.1:{port}/");
                Assert.Contains("<title>Privenex API</title>", page);
            }
            finally
            {
                await api.StopAsync();
            }
        }
    }
}
