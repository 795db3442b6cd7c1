using System;
using MediatR;
using JetBrains.Annotations;

namespace Utility.Messaging.Processors
{
    /// <summary>
    /// Used for to be able to dynamically try unsubscribe/subscribe again.
    /// If an event type is not supported you still cannot subscribe to it.
    /// </summary>
    [PublicAPI]
    public interface IServerEventSubscriber
    {
        /// <exception cref="Exception">When server does not support the specified event.</exception>
        void ReSubscribeServerEvent<TNotification>() where TNotification : INotification;

        /// <summary>
        /// Calling this for an event that is not subscribed is allowed in the contract. Only
        /// subscribing can fail.
        /// </summary>
        void UnSubscribeServerEvent<TNotification>() where TNotification : INotification;

        void ReSubscribeServerEvent([NotNull] Type eventType);

        void UnSubscribeServerEvent([NotNull] Type eventType);
    }
}
