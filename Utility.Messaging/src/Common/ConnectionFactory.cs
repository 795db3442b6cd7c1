/*
 * Builds message clients and servers for a chosen transport. The ConnectionType value picks the
 * TCP or serial implementation. The serializer factory, plus the mediator and event aggregator for
 * servers, goes to that implementation's constructor. The timeout values are then assigned through
 * the interface properties before the object is returned. Null dependencies throw before anything
 * is constructed, and so does an unknown ConnectionType value.
 */
using System;
using MediatR;
using Prism.Events;
using JetBrains.Annotations;
using Utility.Messaging.Processors;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;
using Utility.Messaging.Tcp;

namespace Utility.Messaging.Common
{
    [PublicAPI]
    public static class ConnectionFactory
    {
        public const int DefaultServerWriteTimeoutMs = 2000;
        
        public const int DefaultClientWriteTimeoutMs = 2000;
        
        /// <summary>
        /// The client's receive limit defaults to 2200 ms, which is 200 ms above its default write
        /// timeout of 2000 ms.
        /// </summary>
        public const int DefaultClientMaxReceiveTimeMs = 2200;
        
        [NotNull]
        [ItemNotNull]
        public static IMessageClient CreateClient(ConnectionType connectionType, IMessageSerializerFactory messageSerializerFactory,
            int writeTimeoutMs = DefaultClientWriteTimeoutMs, int receiveTimeoutMs = DefaultClientMaxReceiveTimeMs)
        {
            if (messageSerializerFactory == null)
                throw new ArgumentNullException(nameof(messageSerializerFactory));
            IMessageClient client;
            // Any value other than Tcp or Serial, for example (ConnectionType)5, reaches the
            // default branch and throws ArgumentOutOfRangeException.
            switch (connectionType)
            {
                case ConnectionType.Tcp:
                    client = new TcpMessageClient(messageSerializerFactory); break;
                case ConnectionType.Serial:
                    client = new ComMessageClient(messageSerializerFactory); break;
                default: throw new ArgumentOutOfRangeException(nameof(connectionType));
            }
            // Timeouts are not passed to the constructors; they are set afterwards through the
            // IMessageClient setters, so these values replace whatever the concrete client started
            // with.
            client.WriteTimeoutMs = writeTimeoutMs;
            client.MaxReceiveTimeMs = receiveTimeoutMs;
            return client;
        }
        
        [NotNull]
        [ItemNotNull]
        public static IMessageServer CreateServer(ConnectionType connectionType, IMessageSerializerFactory messageSerializerFactory, IMediator serverMediator,
            IEventAggregator eventAggregator, int writeTimeoutMs = DefaultServerWriteTimeoutMs)
        {
            if (messageSerializerFactory == null)
                throw new ArgumentNullException(nameof(messageSerializerFactory));
            if (serverMediator == null)
                throw new ArgumentNullException(nameof(serverMediator));
            if (eventAggregator == null)
                throw new ArgumentNullException(nameof(eventAggregator));
            IMessageServer server;
            switch (connectionType)
            {
                case ConnectionType.Tcp:
                    server = new TcpMessageServer(messageSerializerFactory, serverMediator, eventAggregator); break;
                case ConnectionType.Serial:
                    server = new ComMessageServer(messageSerializerFactory, serverMediator, eventAggregator); break;
                default: throw new ArgumentOutOfRangeException(nameof(connectionType));
            }
            // Servers get only a write timeout here; no receive limit is set for them.
            server.WriteTimeoutMs = writeTimeoutMs;
            return server;
        }
    }
}
