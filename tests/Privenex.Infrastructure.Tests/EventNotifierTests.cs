using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Requests.Api.Notifications;
using Privenex.Infrastructure.Notifications;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Tcp;
using Utility.Messaging.Utilities;
using Xunit;

namespace Privenex.Infrastructure.Tests
{
    // One class: the tests share the static hub, so they must not run in parallel.
    public class EventNotifierTests
    {
        [Fact]
        public void Publish_ReachesEverySubscriberOfItsType_AndNoUnsubscribedHandler()
        {
            var first = new List<string>();
            var second = new List<string>();
            var otherType = new List<string>();
            Action<GenericErrorNotification> firstHandler = n => first.Add(n.Message);
            Action<GenericErrorNotification> secondHandler = n => second.Add(n.Message);
            Action<UiUpdateErrorNotification> otherHandler = n => otherType.Add(n.Message);
            EventNotifier.Subscribe(firstHandler);
            EventNotifier.Subscribe(secondHandler);
            EventNotifier.Subscribe(otherHandler);

            EventNotifier.Publish(new GenericErrorNotification("a"));
            EventNotifier.Unsubscribe(firstHandler);
            EventNotifier.Publish(new GenericErrorNotification("b"));
            EventNotifier.Unsubscribe(secondHandler);
            EventNotifier.Unsubscribe(otherHandler);

            Assert.Equal(new[] { "a" }, first);
            Assert.Equal(new[] { "a", "b" }, second);
            Assert.Empty(otherType);
        }

        [Fact]
        public void SubscribeUi_RunsOnTheThreadThatInitialized_SubscribeOnThePublisher()
        {
            using var ui = new SingleThreadContext();
            ui.Run(EventNotifier.Initialize);
            var uiThread = new TaskCompletionSource<Thread>();
            var publisherThread = new TaskCompletionSource<Thread>();
            Action<VideoRecordingChangedNotification> onUi = _ => uiThread.TrySetResult(Thread.CurrentThread);
            Action<VideoRecordingChangedNotification> onPublisher = _ => publisherThread.TrySetResult(Thread.CurrentThread);
            EventNotifier.SubscribeUi(onUi);
            EventNotifier.Subscribe(onPublisher);

            EventNotifier.Publish(new VideoRecordingChangedNotification(true));

            Assert.Same(ui.Thread, uiThread.Task.Wait(5000) ? uiThread.Task.Result : null);
            Assert.Same(Thread.CurrentThread, publisherThread.Task.Result);
            EventNotifier.Unsubscribe(onUi);
            EventNotifier.Unsubscribe(onPublisher);
        }

        [Fact]
        public async Task Publish_ReachesTheClientOfAMessagingServerHandedTheEventAggregator()
        {
            // As the Privenex API output device builds its server: the API messages, the hub's aggregator.
            var resolver = ContractMessageTypeResolver.CreateFromAssemblies(Assembly.GetAssembly(typeof(PrivenexStartTest)));
            var factory = new DefaultMessageSerializerFactory(MessageSerializerType.Text, resolver);
            var mediator = new ServiceCollection().AddMediatR(c => c.RegisterServicesFromAssemblyContaining<EventNotifierTests>())
                                                  .BuildServiceProvider().GetRequiredService<IMediator>();
            using var server = ConnectionFactory.CreateServer(ConnectionType.Tcp, factory, mediator, EventNotifier.EventAggregator);
            int port = FreePort();
            server.Start(new TcpServerOptions(port, useDatagram: false));
            try
            {
                using var client = ConnectionFactory.CreateClient(ConnectionType.Tcp, factory);
                await client.ConnectAsync(new TcpClientOptions("127.0.0.1", port, false));
                var processor = client.GetProcessor();
                var received = new TaskCompletionSource<PrivenexRealTimeValues>();
                processor.SubscribeMessageType<PrivenexRealTimeValues>(n => received.TrySetResult(n));
                await processor.Send(processor.TryCreateServerEventSubscriptionCommand<PrivenexRealTimeValues>());

                EventNotifier.Publish(new PrivenexRealTimeValues(new double?[] { 1.5, null }));

                var values = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
                Assert.Equal(new double?[] { 1.5, null }, values.Values);
            }
            finally
            {
                await server.StopAsync();
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A UI-like thread: runs what is posted to it, one at a time.</summary>
        private sealed class SingleThreadContext : SynchronizationContext, IDisposable
        {
            private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new();

            public SingleThreadContext()
            {
                Thread = new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    foreach (var (callback, state) in _queue.GetConsumingEnumerable())
                        callback(state);
                }) { IsBackground = true };
                Thread.Start();
            }

            public Thread Thread { get; }

            public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

            public void Run(Action action)
            {
                var done = new TaskCompletionSource();
                Post(_ => { action(); done.SetResult(); }, null);
                done.Task.Wait();
            }

            public void Dispose() => _queue.CompleteAdding();
        }
    }
}
