// Stand-in for Ninja.WebSockets, which no registry here serves: reads the HTTP request head and answers the WebSocket upgrade, handing the stream on to System.Net.WebSockets.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Ninja.WebSockets
{
    public class WebSocketServerOptions
    {
        public TimeSpan KeepAliveInterval { get; set; } = TimeSpan.FromSeconds(60);
    }

    public class WebSocketHttpContext
    {
        public WebSocketHttpContext(bool isWebSocketRequest, string httpHeader, string path, Stream stream)
        {
            IsWebSocketRequest = isWebSocketRequest;
            HttpHeader = httpHeader;
            Path = path;
            Stream = stream;
        }

        public bool IsWebSocketRequest { get; }

        /// <summary>The request head as read, up to the empty line.</summary>
        public string HttpHeader { get; }

        /// <summary>The path of a GET request, null for any other request.</summary>
        public string Path { get; }

        public Stream Stream { get; }
    }

    public class WebSocketServerFactory
    {
        private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        /// <summary>Reads byte by byte up to the empty line, so no byte after the head is taken from the stream.</summary>
        public async Task<WebSocketHttpContext> ReadHttpHeaderFromStreamAsync(Stream stream, CancellationToken token = default)
        {
            var head = new StringBuilder();
            var one = new byte[1];
            while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                if (await stream.ReadAsync(one, 0, 1, token).ConfigureAwait(false) == 0)
                    break;
                head.Append((char)one[0]);
                if (head.Length > 16 * 1024)
                    throw new InvalidDataException("HTTP header too long.");
            }

            string header = head.ToString();
            Match get = Regex.Match(header, @"^GET (\S*) HTTP/1\.1", RegexOptions.IgnoreCase);
            bool isUpgrade = Regex.IsMatch(header, @"^Upgrade:\s*websocket", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return new WebSocketHttpContext(get.Success && isUpgrade, header, get.Success ? get.Groups[1].Value : null, stream);
        }

        public async Task<WebSocket> AcceptWebSocketAsync(WebSocketHttpContext context, WebSocketServerOptions options, CancellationToken token = default)
        {
            Match key = Regex.Match(context.HttpHeader, @"^Sec-WebSocket-Key:\s*(\S+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (!key.Success)
                throw new InvalidDataException("Sec-WebSocket-Key missing from the WebSocket upgrade request.");

            string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key.Groups[1].Value + WebSocketGuid)));
            // The answer names no subprotocol, and the request's Sec-WebSocket-Version is never
            // checked, unlike Ninja.WebSockets, which checks the version and can answer with the
            // subprotocol set in its server options.
            string response = "HTTP/1.1 101 Switching Protocols\r\nConnection: Upgrade\r\nUpgrade: websocket\r\n" +
                              $"Sec-WebSocket-Accept: {accept}\r\n\r\n";
            byte[] bytes = Encoding.ASCII.GetBytes(response);
            await context.Stream.WriteAsync(bytes, 0, bytes.Length, token).ConfigureAwait(false);
            await context.Stream.FlushAsync(token).ConfigureAwait(false);

            return WebSocket.CreateFromStream(context.Stream, isServer: true, null, options.KeepAliveInterval);
        }
    }
}
