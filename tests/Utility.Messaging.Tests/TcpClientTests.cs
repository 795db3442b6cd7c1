/*
 * Exercises the TCP message client against a Loopback server: replies, receive timeouts,
 * server-pushed notifications, server-side failures and the message catalogue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Utilities;
using Xunit;

namespace Utility.Messaging.Tests
{
    public class TcpClientTests
    {
        [Fact]
        public async Task MessageClient_GetsReplies_TimesOut_AndPublishesServerNotificationsLocally()
        {
            using var loopback = new Loopback();
            // A 1500 ms receive time is short enough for the final 2500 ms Wait to time out, yet
            // long enough for the quick calls before it.
            using var client = loopback.Connect(receiveTimeoutMs: 1500);
            IClientStreamProcessor processor = client.GetProcessor();

            Assert.Equal(42, (await processor.Send(new Ping { Value = 41 })).Value);
            // A zero-length Wait still completes as a request with no response payload.
            await processor.Send(new Wait { Ms = 0 });

            var received = new TaskCompletionSource<Tick>();
            processor.SubscribeMessageType<Tick>(received.SetResult);
            // The subscription is sent only after the local handler exists, and the Tick is
            // published only after the server has acknowledged it.
            await processor.Send(processor.TryCreateServerEventSubscriptionCommand<Tick>());
            loopback.Events.PublishMessageEvent(new Tick { N = 9 });
            Assert.Equal(9, (await received.Task.WaitAsync(TimeSpan.FromSeconds(5))).N);

            // The server is busy with this one past the client's receive time.
            await Assert.ThrowsAsync<TimeoutException>(() => processor.Send(new Wait { Ms = 2500 }));
        }

        [Fact]
        public async Task ServerFailures_ComeBackAsServerCommunicationExceptions()
        {
            using var loopback = new Loopback();
            using var client = loopback.Connect();
            // A subscription to an event name that no contract declares fails inside the server
            // while it executes the command.
            var unsubscribeUnknown = new SubscribeServerEvent("nosuch");

            // ThrowsAnyAsync accepts subclasses, since only the base type and its code are
            // checked.
            var error = await Assert.ThrowsAnyAsync<CommunicationException>(() => client.GetProcessor().Send(unsubscribeUnknown));
            Assert.Equal(CommunicationStatusCode.FaultExceptionWhenExecuting, error.Code);
            // The same connection still answers afterwards, so a failed command leaves the session
            // usable.
            Assert.Equal(42, (await client.GetProcessor().Send(new Ping { Value = 41 })).Value);
        }

        [Fact]
        public async Task Catalogue_ListsScannedMessages_AndSelfTestPassesAgainstTheServer()
        {
            var resolver = Loopback.CreateFactory().Config.MessageResolver;
            // Ping implements IRequest<Pong> and is classed as a query; Tick is an INotification
            // and is classed as an event.
            Assert.Equal(MessageKind.Query, MessageTypeScanner.GetMessageType(typeof(Ping)));
            Assert.Equal(MessageKind.Event, MessageTypeScanner.GetMessageType(typeof(Tick)));
            Assert.Equal(typeof(Pong), resolver.GetMessageType("pong"));
            Assert.Equal("frame", resolver.GetMessageName(typeof(Frame)));
            // An unknown name throws rather than returning null.
            Assert.Throws<CommunicationException>(() => resolver.GetMessageType("nosuch"));

            using var loopback = new Loopback();
            var listed = MessageLister.ListAllClientMessages(resolver, loopback.Factory).ToList();
            // The name is written after the data members, and each entry ends with a newline, as
            // on the wire.
            Assert.Contains("{\"value\":0,\"name\":\"ping\"}\n", listed);
            // One listed entry for each resolved name.
            Assert.Equal(resolver.MessageNames.Count, listed.Count);

            using var client = loopback.Connect();
            var failures = new List<CommunicationException>();
            // Failures are collected into the list rather than thrown, so an empty list means
            // every check passed.
            await client.TestProtocolCompletenessAsync(loopback.Events, failures);
            Assert.Empty(failures);
        }
    }
}
