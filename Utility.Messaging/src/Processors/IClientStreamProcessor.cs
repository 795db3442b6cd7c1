using System;
using MediatR;
using Prism.Events;
using JetBrains.Annotations;
using Utility.Messaging.Common;

namespace Utility.Messaging.Processors
{
    /// <summary>
    /// A client processor is also a mediator and an event aggregator, so requests and server events
    /// use the same APIs as local ones.
    /// </summary>
    [PublicAPI]
    public interface IClientStreamProcessor : IMediator, IEventAggregator
    {
        [NotNull]
        Utils.Logger.ILogger RawMessagesLog { get; set; }

        /// <exception cref="NotSupportedException">If server does not support event.</exception>
        /// <exception cref="NotSupportedException">If a corresponding request type for the event type is not registered.</exception>
        [NotNull]
        SubscribeServerEvent TryCreateServerEventSubscriptionCommand<TPayload>() where TPayload : INotification;

        /// <summary>
        /// Returns whether an event is supported and corresponding request for registration were crearted.
        /// </summary>
        [NotNull]
        SubscribeServerEvent TryCreateServerEventSubscriptionCommand(Type payloadType);
        
        /// <summary>
        /// Checked against what the server reported, before sending.
        /// </summary>
        bool IsMessageSupported<TMessage>();

        bool IsMessageSupported(Type messageType);
    }
}
