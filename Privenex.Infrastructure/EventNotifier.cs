using System;
using System.Threading;
using Prism.Events;

namespace Privenex.Infrastructure
{
    /// <summary>
    /// The program's notification hub. Every notification type has its own Prism event on one
    /// aggregator, which messaging servers are handed too, so their clients hear what is published
    /// here.
    /// </summary>
    public static class EventNotifier
    {
        private static IEventAggregator _eventAggregator;
        private static SynchronizationContext _uiContext;

        public static IEventAggregator EventAggregator =>
            LazyInitializer.EnsureInitialized(ref _eventAggregator, () => new EventAggregator());

        /// <summary>
        /// Takes the calling thread's synchronization context as the one that
        /// <see cref="SubscribeUi{T}"/> handlers run on. The program calls it on the UI thread.
        /// </summary>
        public static void Initialize()
        {
            _uiContext = SynchronizationContext.Current;
        }

        public static void Publish<T>(T notification)
        {
            GetEvent<T>().Publish(notification);
        }

        /// <summary>
        /// The handler runs on the publishing thread and stays subscribed until unsubscribed.
        /// </summary>
        public static void Subscribe<T>(Action<T> handler)
        {
            GetEvent<T>().Subscribe(handler, ThreadOption.PublisherThread, true);
        }

        /// <summary>
        /// The handler runs on the thread that called <see cref="Initialize"/>.
        /// </summary>
        public static void SubscribeUi<T>(Action<T> handler)
        {
            GetEvent<T>().Subscribe(handler, ThreadOption.UIThread, true);
        }

        public static void Unsubscribe<T>(Action<T> handler)
        {
            GetEvent<T>().Unsubscribe(handler);
        }

        private static PubSubEvent<T> GetEvent<T>()
        {
            var notificationEvent = EventAggregator.GetEvent<PubSubEvent<T>>();
            if (_uiContext != null)
            {
                notificationEvent.SynchronizationContext = _uiContext;
            }

            return notificationEvent;
        }
    }
}
