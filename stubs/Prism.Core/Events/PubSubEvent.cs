// Stand-in for Prism.Core (events), which no registry here serves: subscriptions held by token, delivered on the thread the subscriber asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public sealed class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        private readonly Guid token = Guid.NewGuid();
        private Action<SubscriptionToken> unsubscribeAction;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction)
        {
            this.unsubscribeAction = unsubscribeAction;
        }

        public bool Equals(SubscriptionToken other) => other != null && token == other.token;
        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);
        public override int GetHashCode() => token.GetHashCode();

        public void Dispose()
        {
            unsubscribeAction?.Invoke(this);
            unsubscribeAction = null;
        }
    }

    public abstract class EventBase
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public SynchronizationContext SynchronizationContext { get; set; }

        protected sealed class Subscription
        {
            public SubscriptionToken Token;
            public Delegate Action;
            public Delegate Filter;
            public ThreadOption ThreadOption;
        }

        protected SubscriptionToken InternalSubscribe(Delegate action, Delegate filter, ThreadOption threadOption)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var token = new SubscriptionToken(Unsubscribe);
            lock (subscriptions)
                subscriptions.Add(new Subscription { Token = token, Action = action, Filter = filter, ThreadOption = threadOption });
            return token;
        }

        /// <summary>Calls invoke with each subscriber whose filter passes, on the thread it asked for.</summary>
        protected void InternalPublish(Func<Delegate, bool> passes, Action<Delegate> invoke)
        {
            Subscription[] current;
            lock (subscriptions) current = subscriptions.ToArray();

            foreach (var subscription in current)
            {
                if (subscription.Filter != null && !passes(subscription.Filter))
                    continue;

                Delegate action = subscription.Action;
                switch (subscription.ThreadOption)
                {
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => invoke(action));
                        break;
                    // A UIThread subscriber with no captured SynchronizationContext is called on
                    // the publishing thread in this stub. Prism instead throws
                    // InvalidOperationException when such a subscription is made, because its
                    // aggregator was not created on the UI thread.
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => invoke(action), null);
                        break;
                    default:
                        invoke(action);
                        break;
                }
            }
        }

        protected void RemoveWhere(Func<Delegate, bool> match)
        {
            lock (subscriptions)
            {
                var found = subscriptions.FirstOrDefault(s => match(s.Action));
                if (found != null) subscriptions.Remove(found);
            }
        }

        protected bool ContainsWhere(Func<Delegate, bool> match)
        {
            lock (subscriptions) return subscriptions.Any(s => match(s.Action));
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (subscriptions) subscriptions.RemoveAll(s => s.Token.Equals(token));
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (subscriptions) return subscriptions.Any(s => s.Token.Equals(token));
        }
    }

    /// <summary>Subscribers are held strongly whatever keepSubscriberReferenceAlive says, until they unsubscribe.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) => Subscribe(action, threadOption, false);

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) => Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
            => InternalSubscribe(action, filter, threadOption);

        public virtual void Publish(TPayload payload)
            => InternalPublish(f => ((Predicate<TPayload>)f)(payload), a => ((Action<TPayload>)a)(payload));

        public virtual void Unsubscribe(Action<TPayload> subscriber) => RemoveWhere(a => Equals(a, subscriber));

        public virtual bool Contains(Action<TPayload> subscriber) => ContainsWhere(a => Equals(a, subscriber));
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
            => InternalSubscribe(action, null, threadOption);

        public virtual void Publish() => InternalPublish(f => true, a => ((Action)a)());

        public virtual void Unsubscribe(Action subscriber) => RemoveWhere(a => Equals(a, subscriber));
    }
}
