/*
 * Hosts a JSON-text TCP message server on a free loopback port and connects clients to it, so
 * tests can run requests, notifications and subscriptions end to end. The serializer factory
 * resolves message types by scanning this assembly for data contracts. The MediatR mediator built
 * from the same assembly finds Handlers and answers Ping and Wait. Events is the aggregator the
 * server watches, so publishing a Tick or Frame on it pushes that notification to any client that
 * subscribed. A Loopback owns its server until Dispose.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Tcp;
using Xunit;

namespace Utility.Messaging.Tests
{
    /// <summary>
    /// The contract names are the wire names: a Ping with Value 0 travels as
    /// {"value":0,"name":"ping"}.
    /// </summary>
    [DataContract(Name = "ping")]
    public class Ping : IRequest<Pong> { [DataMember(Name = "value")] public int Value { get; set; } }

    [DataContract(Name = "pong")]
    public class Pong { [DataMember(Name = "value")] public int Value { get; set; } }

    [DataContract(Name = "wait")]
    public class Wait : IRequest { [DataMember(Name = "ms")] public int Ms { get; set; } }

    [DataContract(Name = "tick")]
    public class Tick : INotification { [DataMember(Name = "n")] public int N { get; set; } }

    /// <summary>
    /// Unlike Tick, a subscribed Frame reaches a client as a UDP datagram, not as a line on its TCP
    /// stream.
    /// </summary>
    [DataContract(Name = "frame")]
    public class Frame : IBackgroundNotification { [DataMember(Name = "n")] public int N { get; set; } }

    public class Handlers : IRequestHandler<Ping, Pong>, IRequestHandler<Wait>
    {
        /// <summary>
        /// Answers one more than the request, so Value 41 comes back as 42.
        /// </summary>
        public Task<Pong> Handle(Ping request, CancellationToken ct) => Task.FromResult(new Pong { Value = request.Value + 1 });

        /// <summary>
        /// Holds the request for Ms milliseconds, which lets a test outlast a client's receive
        /// timeout; cancellation ends the delay early.
        /// </summary>
        public Task Handle(Wait request, CancellationToken ct) => Task.Delay(request.Ms, ct);
    }

    /// <summary>The JSON text API of this assembly's messages, served over TCP on 127.0.0.1.</summary>
    public sealed class Loopback : IDisposable
    {
        public readonly DefaultMessageSerializerFactory Factory = CreateFactory();
        public readonly IEventAggregator Events = new EventAggregator();
        public readonly TcpMessageServer Server;
        public readonly int Port = FreePort();

        // Every connection blocks pool threads in its read loops, as the program's do.
        static Loopback() => ThreadPool.SetMinThreads(64, 64);

        public Loopback(Action<TcpServerOptions> configure = null)
        {
            // The server is handed the same factory clients use, so both sides agree on message
            // names.
            Server = (TcpMessageServer)ConnectionFactory.CreateServer(ConnectionType.Tcp, Factory, CreateMediator(), Events);
            var options = new TcpServerOptions(Port, useDatagram: true);
            // The callback runs before Start, so it can change options such as WebSocket or page
            // serving.
            configure?.Invoke(options);
            Server.Start(options);
        }

        public static DefaultMessageSerializerFactory CreateFactory() =>
            new(MessageSerializerType.Text, ContractMessageTypeResolver.CreateFromAssemblies(typeof(Ping).Assembly));

        public static IMediator CreateMediator() =>
            new ServiceCollection().AddMediatR(c => c.RegisterServicesFromAssemblyContaining<Ping>()).BuildServiceProvider().GetRequiredService<IMediator>();

        /// <summary>
        /// Binding port 0 makes the OS pick an unused port, which is read back and released for the
        /// server to take.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public IMessageClient Connect(int receiveTimeoutMs = ConnectionFactory.DefaultClientMaxReceiveTimeMs)
        {
            var client = ConnectionFactory.CreateClient(ConnectionType.Tcp, Factory, receiveTimeoutMs: receiveTimeoutMs);
            // Blocks until connected, so the returned client can send at once.
            client.ConnectAsync(new TcpClientOptions("127.0.0.1", Port, useDatagram: true)).Wait();
            return client;
        }

        public static void WaitUntil(Func<bool> condition)
        {
            // Polls up to 100 times, 50 ms apart, about 5 seconds in all; the final Assert turns a
            // condition that never holds into a failure rather than a hang.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        public void Dispose()
        {
            // Waits at most 5 seconds for a clean stop, then disposes either way.
            Server.StopAsync().Wait(5000);
            Server.Dispose();
        }
    }
}
