using System;
using System.Collections.Generic;
using System.Net.WebSockets;

namespace Utility.Messaging.Tcp.Ws
{
    internal sealed partial class WebSocketMessageDistributor
    {
        /// <summary>
        /// Drops the given sockets from the group and closes them; sockets already gone (e.g.
        /// after Dispose) are skipped, so each socket is closed once.
        /// </summary>
        private void RemoveSocketsSafe(IEnumerable<(Uri RemoteUri, WebSocket WebSocket)> sockets)
        {
            foreach (var entry in sockets)
            {
                bool removed;
                lock (_lockObject)
                {
                    removed = _webSockets.Remove(entry);
                }

                if (!removed)
                    continue;

                Log.Info($"Removed WebSocket client: {entry.RemoteUri}");
                WebSocketStreamAdapter.TryCloseAndDispose(entry.WebSocket);
            }
        }
    }
}
