/*
 * Gives each MediatR INotification message type its own Prism PubSubEvent<T>. The generic
 * overloads name T at compile time. The Type-based overloads build PubSubEvent<messageType>
 * through reflection in GetDynamicEvent and call Subscribe, Publish or Unsubscribe through dynamic
 * binding. Both paths ask GetEvent for the same event type, so a message published one way reaches
 * handlers subscribed the other way.
 */
using System;
using System.Reflection;
using MediatR;
using Prism.Events;
using Utility.Messaging.Processors;

namespace Utility.Messaging.Utilities
{
    /// <summary>
    /// Extends Prism event aggregator with methods to subscribe/publish/unsubscribe dynamic message types.
    /// </summary>
    public static class EventAggregatorExtensions
    {
        #region PublishSubscribe Extensions

        /// <summary>
        /// With keepAlive true, Prism holds a strong reference to the handler. With the default
        /// false, it holds a weak one, so a handler whose target has been collected stops receiving
        /// messages.
        /// </summary>
        public static SubscriptionToken SubscribeMessageType<T>(this IEventAggregator eventAggregator, Action<T> eventHandler, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepAlive = false) where T : INotification
        {
            if (eventAggregator == null)
                throw new ArgumentNullException(nameof(eventAggregator));

            if (eventHandler == null)
                throw new ArgumentNullException(nameof(eventHandler));

            return eventAggregator.GetEvent<PubSubEvent<T>>().Subscribe(eventHandler, threadOption, keepAlive);
        }

        public static void PublishMessageEvent<T>(this IEventAggregator eventAggregator, T messageEvent) where T : INotification
        {
            if (eventAggregator == null)
                throw new ArgumentNullException(nameof(eventAggregator));

            if (messageEvent == null)
                throw new ArgumentNullException(nameof(messageEvent));

            eventAggregator.GetEvent<PubSubEvent<T>>().Publish(messageEvent);
        }

        public static void UnsubscribeMessageType<T>(this IEventAggregator eventAggregator, Action<T> eventHandler) where T : INotification
        {
            if (eventAggregator == null)
                throw new ArgumentNullException(nameof(eventAggregator));

            eventAggregator.GetEvent<PubSubEvent<T>>().Unsubscribe(eventHandler);
        }


        public static SubscriptionToken SubscribeMessageType(this IEventAggregator eventAggregator, Type messageType, Action<INotification> eventHandler, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepAlive = false)
        {
            dynamic eventToPublishAndSubscribe = GetDynamicEvent(eventAggregator, messageType);

            // The event is typed object, so dynamic defers resolving Subscribe until run time,
            // when the concrete PubSubEvent<messageType> is known.
            return eventToPublishAndSubscribe.Subscribe(eventHandler, threadOption, keepAlive);
        }

        /// <summary>
        /// Works like the INotification overload but takes IBackgroundNotification handlers and
        /// defaults to the background thread, so the handler runs off the publisher's thread.
        /// </summary>
        public static SubscriptionToken SubscribeMessageType(this IEventAggregator eventAggregator, Type messageType, Action<IBackgroundNotification> eventHandler, ThreadOption threadOption = ThreadOption.BackgroundThread, bool keepAlive = false)
        {
            dynamic eventToPublishAndSubscribe = GetDynamicEvent(eventAggregator, messageType);

            return eventToPublishAndSubscribe.Subscribe(eventHandler, threadOption, keepAlive);
        }

        public static void PublishMessageEvent(this IEventAggregator eventAggregator, INotification messageEvent)
        {
            if (eventAggregator == null)
                throw new ArgumentNullException(nameof(eventAggregator));

            if (messageEvent == null)
                throw new ArgumentNullException(nameof(messageEvent));

            var messageEventType = messageEvent.GetType();

            dynamic eventToPublish = GetDynamicEvent(eventAggregator, messageEventType);

            // Casting to dynamic makes the binder use the message's runtime type, so the call
            // matches Publish(T) on PubSubEvent<messageType>; the static type INotification alone
            // would not match.
            eventToPublish.Publish((dynamic)messageEvent);
        }

        public static void UnsubscribeMessageType(this IEventAggregator eventAggregator, Type messageType, Action<INotification> eventHandler)
        {
            dynamic eventToUnsubscribe = GetDynamicEvent(eventAggregator, messageType);

            eventToUnsubscribe.Unsubscribe(eventHandler);
        }

        public static void UnsubscribeMessageType(this IEventAggregator eventAggregator, Type messageType, Action<IBackgroundNotification> eventHandler)
        {
            dynamic eventToUnsubscribe = GetDynamicEvent(eventAggregator, messageType);

            eventToUnsubscribe.Unsubscribe(eventHandler);
        }

        private static object GetDynamicEvent(IEventAggregator eventAggregator, Type messageType)
        {
            if (eventAggregator == null)
                throw new ArgumentNullException(nameof(eventAggregator));

            if (messageType == null)
                throw new ArgumentNullException(nameof(messageType));

            // Enforces the same rule as the where T : INotification constraint on the generic
            // overloads. For example, typeof(string) throws here before any event type is built.
            if (!typeof(INotification).GetTypeInfo().IsAssignableFrom(messageType.GetTypeInfo()))
                throw new ArgumentException("Cannot register message type " + messageType.Name + " as it is not a supported message type INotification.");

            var eventType = typeof(PubSubEvent<>).MakeGenericType(messageType);

            // Calls the generic GetEvent<TEventType>() with TEventType set to
            // PubSubEvent<messageType>, which is what the generic overloads do directly with
            // GetEvent<PubSubEvent<T>>().
            object eventToSubscribe = typeof(IEventAggregator)

                .GetTypeInfo().GetDeclaredMethod(nameof(IEventAggregator.GetEvent))
                .MakeGenericMethod(eventType).Invoke(eventAggregator, parameters: null);

            if (eventToSubscribe == null)
                throw new InvalidOperationException("Failed to call the GetMethod() on EventAggregator for " + eventType.Name + " message type.");

            return eventToSubscribe;
        }
        #endregion
    }
}
