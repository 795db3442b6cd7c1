/*
 * Answers mediator calls on the server side locally instead of forwarding them to the client.
 * Subscription commands are resolved from an event name to a payload type and passed to the server
 * event subscriber to subscribe or unsubscribe. List queries return either the resolver's message
 * names or a full listing built with the serializer factory. All other commands and queries throw
 * CommunicationException with MessageTypeNotSupported and a null TN, every notification is
 * rejected, and stream requests throw NotSupportedException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Processors
{
    internal class ServerProcessorMediator : IMediator
    {
        private readonly IMessageSerializerFactory _serializerFactory;
        private readonly IServerEventSubscriber _serverSubscriber;
        /// <summary>
        /// Read through the factory's config on every use rather than being captured in the
        /// constructor.
        /// </summary>
        private IReadOnlyMessageTypeResolver MessageResolver => _serializerFactory.Config.MessageResolver;

        public ServerProcessorMediator(IMessageSerializerFactory serializerFactory, IServerEventSubscriber serverSubscriber)
        {
            _serializerFactory = serializerFactory ?? throw new ArgumentNullException(nameof(serializerFactory));
            _serverSubscriber = serverSubscriber ?? throw new ArgumentNullException(nameof(serverSubscriber));
        }

        // note: all commands must be executed locally as there is no remote handler on the opposite side
        public Task Send(IRequest request, CancellationToken ct)
        {
            if (request is SubscribeServerEvent subscribeServerEventCommand)
                RegisterServerEvent(subscribeServerEventCommand);
            else
                throw new CommunicationException(null, CommunicationStatusCode.MessageTypeNotSupported,
                                                 "Server command '" + request.GetType().Name + "' is not supported");
            return Task.CompletedTask;
        }

        // note: all queries must be executed locally as there is no remote handler on the opposite side
        public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken ct)
        {
            // MessageList cannot be cast to the generic TResponse directly, so it is boxed to
            // object first; a TResponse it does not fit throws InvalidCastException before any
            // Task is created.
            return request is ListMessages listMessagesQuery
                       ? Task.FromResult((TResponse)(object)GetMessageList(listMessagesQuery))
                       : throw new CommunicationException(null, CommunicationStatusCode.MessageTypeNotSupported,
                                                          "Server query '" + request.GetType().Name + "' is not supported");
        }

        /// <summary>
        /// Throws synchronously instead of returning a faulted Task, so callers see the exception
        /// at the call itself.
        /// </summary>
        public Task Publish<TNotification>(TNotification notification, CancellationToken cancellationToken)
            where TNotification : INotification
        {
            throw new CommunicationException(
                null,
                CommunicationStatusCode.MessageTypeNotSupported,
                "Server does not support any notification messages received from the client. Client should not send any."
                + "Received '" + notification.GetType().Name + "' notification.");
        }

        // The other IMediator members of MediatR 12: commands go to Send(IRequest), notifications to Publish; streams and untyped sends are not carried.
        public Task Send<TRequest>(TRequest request, CancellationToken ct = default) where TRequest : IRequest => Send((IRequest)request, ct);
        /// <summary>
        /// Commands yield Unit.Value after local handling; anything else must cast to
        /// IRequest&lt;object&gt;, so only ListMessages queries produce a result.
        /// </summary>
        public async Task<object> Send(object request, CancellationToken ct = default)
        {
            if (request is IRequest command)
            {
                await Send(command, ct).ConfigureAwait(false);
                return Unit.Value;
            }

            // IRequest<out TResponse> is covariant, so any query with a class response is an IRequest<object>.
            return await Send((IRequest<object>)request, ct).ConfigureAwait(false);
        }
        public Task Publish(object notification, CancellationToken ct = default) => Publish((INotification)notification, ct);
        public System.Collections.Generic.IAsyncEnumerable<TResponse> CreateStream<TResponse>(IStreamRequest<TResponse> request, CancellationToken ct = default) => throw new NotSupportedException("Stream requests are not supported.");
        public System.Collections.Generic.IAsyncEnumerable<object> CreateStream(object request, CancellationToken ct = default) => throw new NotSupportedException("Stream requests are not supported.");

        private void RegisterServerEvent(SubscribeServerEvent eventSubscription)
        {
            if (eventSubscription == null) throw new ArgumentNullException(nameof(eventSubscription));

            // The event name arrives as a string over the wire and is mapped back to a CLR type by
            // the same resolver that named it.
            var payloadType = MessageResolver.GetMessageType(eventSubscription.EventName);

            // RemoveRegistration picks unsubscribing; otherwise the subscriber is asked to
            // re-subscribe to the payload type.
            if (eventSubscription.RemoveRegistration)
                _serverSubscriber.UnSubscribeServerEvent(payloadType);
            else
                _serverSubscriber.ReSubscribeServerEvent(payloadType);
        }

        /// <summary>
        /// A full listing is built from the resolver and serializer factory, while the short form
        /// returns just the resolver's message names.
        /// </summary>
        private MessageList GetMessageList(ListMessages listMessages)
        {
            if (listMessages == null) throw new ArgumentNullException(nameof(listMessages));

            // this must run locally
            return listMessages.Full
                       ? new MessageList(MessageLister.ListAllClientMessages(MessageResolver, _serializerFactory))
                       : new MessageList(MessageResolver.MessageNames);
        }
    }
}
