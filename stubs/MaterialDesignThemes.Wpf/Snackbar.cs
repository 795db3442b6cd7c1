// Stand-in for MaterialDesignThemes.Wpf, which no registry here serves: a message bar that shows queued messages one after another, each with a dismiss button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    public class SnackbarMessageQueue
    {
        private readonly Queue<Message> _pending = new Queue<Message>();

        internal event Action MessageQueued;

        /// <summary>
        /// When true, a message equal to one already waiting is dropped.
        /// </summary>
        public bool DiscardDuplicates { get; set; } = true;

        public void Enqueue(object content, object actionContent, Action actionHandler)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));

            lock (_pending)
            {
                if (DiscardDuplicates && _pending.Any(m => Equals(m.Content, content)))
                    return;
                _pending.Enqueue(new Message(content, actionContent, actionHandler));
            }

            MessageQueued?.Invoke();
        }

        /// <summary>
        /// The long form (SyncApp): neverConsiderToBeDuplicate queues the message even when an equal one waits; each
        /// message shows until dismissed here, so promote and durationOverride change nothing.
        /// </summary>
        public void Enqueue(object content, object actionContent, Action<object> actionHandler, object actionArgument,
            bool promote, bool neverConsiderToBeDuplicate, TimeSpan? durationOverride = null)
        {
            bool discardDuplicates = DiscardDuplicates;
            DiscardDuplicates &= !neverConsiderToBeDuplicate;
            try { Enqueue(content, actionContent, actionHandler == null ? null : () => actionHandler(actionArgument)); }
            finally { DiscardDuplicates = discardDuplicates; }
        }

        internal Message TryDequeue()
        {
            lock (_pending)
                return _pending.Count > 0 ? _pending.Dequeue() : null;
        }

        internal sealed record Message(object Content, object ActionContent, Action ActionHandler);
    }

    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => new SnackbarMessageQueue();
    }

    public class Snackbar : ContentControl
    {
        /// <summary>
        /// Every message shows for this fixed three seconds; MaterialDesignThemes takes the
        /// duration from the SnackbarMessageQueue constructor or a per-message override.
        /// </summary>
        private static readonly TimeSpan ShowDuration = TimeSpan.FromSeconds(3);

        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar), new PropertyMetadata(null, OnMessageQueueChanged));

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(Snackbar), new PropertyMetadata(false, OnIsActiveChanged));

        public static readonly RoutedEvent IsActiveChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(IsActiveChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(Snackbar));

        private readonly DispatcherTimer _timer;

        public Snackbar()
        {
            _timer = new DispatcherTimer { Interval = ShowDuration };
            _timer.Tick += (s, e) => ShowNext();
        }

        public event RoutedPropertyChangedEventHandler<bool> IsActiveChanged
        {
            add => AddHandler(IsActiveChangedEvent, value);
            remove => RemoveHandler(IsActiveChangedEvent, value);
        }

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var snackbar = (Snackbar)d;
            if (e.OldValue is SnackbarMessageQueue oldQueue)
                oldQueue.MessageQueued -= snackbar.OnMessageQueued;
            if (e.NewValue is SnackbarMessageQueue newQueue)
                newQueue.MessageQueued += snackbar.OnMessageQueued;
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((Snackbar)d).RaiseEvent(new RoutedPropertyChangedEventArgs<bool>((bool)e.OldValue, (bool)e.NewValue) { RoutedEvent = IsActiveChangedEvent });

        private void OnMessageQueued()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(OnMessageQueued));
                return;
            }

            if (!IsActive)
                ShowNext();
        }

        private void ShowNext()
        {
            _timer.Stop();
            var message = MessageQueue?.TryDequeue();
            if (message == null)
            {
                Content = null;
                IsActive = false;
                return;
            }

            // The button is created even when ActionContent is null, so an empty button shows,
            // whereas MaterialDesignThemes hides the action button when there is no action
            // content.
            var action = new Button { Content = message.ActionContent };
            action.Click += (s, e) =>
            {
                message.ActionHandler?.Invoke();
                ShowNext();
            };
            var panel = new DockPanel();
            DockPanel.SetDock(action, Dock.Right);
            panel.Children.Add(action);
            panel.Children.Add(new ContentPresenter { Content = message.Content });
            Content = panel;
            IsActive = true;
            _timer.Start();
        }
    }
}
