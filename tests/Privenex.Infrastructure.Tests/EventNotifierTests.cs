/*
 * Tests the static EventNotifier hub. Publish reaches only subscribers of the published
 * notification type, and Unsubscribe stops further delivery. SubscribeUi handlers run on the
 * thread that called Initialize, while Subscribe handlers run on the publishing thread.
 * SingleThreadContext supplies that UI-like thread by queueing posted callbacks and running them
 * one by one. Each test removes every handler it added, because subscriptions on the shared hub
 * outlive the test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Infrastructure.Notifications;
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

            // Both GenericErrorNotification handlers get "a". Once firstHandler is removed, only
            // secondHandler gets "b", and the UiUpdateErrorNotification handler gets neither.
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
            // Initialize runs on the context's own thread, so that thread is the one SubscribeUi
            // handlers are expected to run on.
            ui.Run(EventNotifier.Initialize);
            var uiThread = new TaskCompletionSource<Thread>();
            var publisherThread = new TaskCompletionSource<Thread>();
            Action<VideoRecordingChangedNotification> onUi = _ => uiThread.TrySetResult(Thread.CurrentThread);
            Action<VideoRecordingChangedNotification> onPublisher = _ => publisherThread.TrySetResult(Thread.CurrentThread);
            EventNotifier.SubscribeUi(onUi);
            EventNotifier.Subscribe(onPublisher);

            EventNotifier.Publish(new VideoRecordingChangedNotification(true));

            // Waits up to 5 s for the posted handler. On timeout, null is compared instead, so the
            // test fails rather than hanging.
            Assert.Same(ui.Thread, uiThread.Task.Wait(5000) ? uiThread.Task.Result : null);
            // Result is read without waiting, because the plain subscriber is expected to have run
            // on this thread before Publish returned.
            Assert.Same(Thread.CurrentThread, publisherThread.Task.Result);
            EventNotifier.Unsubscribe(onUi);
            EventNotifier.Unsubscribe(onPublisher);
        }

        /// <summary>A UI-like thread: runs what is posted to it, one at a time.</summary>
        private sealed class SingleThreadContext : SynchronizationContext, IDisposable
        {
            private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new();

            public SingleThreadContext()
            {
                // The worker installs this context as its own, then runs queued callbacks in order
                // until CompleteAdding ends the consuming loop.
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

            /// <summary>
            /// Posts the action to the worker and blocks the caller until it has run.
            /// </summary>
            public void Run(Action action)
            {
                var done = new TaskCompletionSource();
                Post(_ => { action(); done.SetResult(); }, null);
                done.Task.Wait();
            }

            /// <summary>
            /// Lets the worker finish what is already queued and then exit.
            /// </summary>
            public void Dispose() => _queue.CompleteAdding();
        }
    }
}
