/*
 * Event data carrying a connection's client options; the constructor rejects null options with
 * ArgumentNullException.
 */
using System;

namespace Utility.Messaging.Common
{
    public class ConnectionEventArgs : EventArgs
    {
        public IClientOptions ClientOptions { get; }

        public ConnectionEventArgs(IClientOptions options)
        {
            ClientOptions = options ?? throw new ArgumentNullException(nameof(options));
        }
    }
}
