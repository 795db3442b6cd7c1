// Stand-in for MaterialDesignThemes.Wpf, which no registry here serves: a host that shows one dialog over its content and completes the caller's task when the dialog closes.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    /// <summary>
    /// Unlike MaterialDesignThemes, whose closing arguments also carry the dialog session, these
    /// hold only the close parameter and the cancel flag, so a handler cannot update or close the
    /// dialog through a session.
    /// </summary>
    public class DialogClosingEventArgs : EventArgs
    {
        public DialogClosingEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        public object Parameter { get; }

        public bool IsCancelled { get; private set; }

        /// <summary>
        /// Keeps the dialog open.
        /// </summary>
        public void Cancel() => IsCancelled = true;
    }

    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand();

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        private TaskCompletionSource<object> _session;
        private DialogClosingEventHandler _closingHandler;
        private object _closeParameter;

        public DialogHost()
        {
            // The dialog is drawn centred straight over the host's content, with no dimmed overlay
            // or popup as MaterialDesignThemes shows.
            Template = LayerTemplate.Create(typeof(DialogHost), nameof(DialogContent), nameof(IsOpen), HorizontalAlignment.Center);
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (s, e) => Close(e.Parameter), (s, e) => e.CanExecute = IsOpen));
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        /// <summary>
        /// Opens content as the dialog; the task gives the parameter the dialog was closed with (null when it was closed by
        /// setting IsOpen to false).
        /// </summary>
        internal Task<object> Show(object content, DialogClosingEventHandler closingHandler)
        {
            if (IsOpen)
                throw new InvalidOperationException("DialogHost is already open.");

            _session = new TaskCompletionSource<object>();
            _closingHandler = closingHandler;
            _closeParameter = null;
            DialogContent = content;
            IsOpen = true;
            return _session.Task;
        }

        private void Close(object parameter)
        {
            var args = new DialogClosingEventArgs(parameter);
            _closingHandler?.Invoke(this, args);
            if (args.IsCancelled)
                return;

            _closeParameter = parameter;
            IsOpen = false;
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (DialogHost)d;
            if ((bool)e.NewValue || host._session == null)
                return;

            var session = host._session;
            host._session = null;
            host._closingHandler = null;
            host.DialogContent = null;
            session.TrySetResult(host._closeParameter);
        }
    }

    public static class DialogHostEx
    {
        public static Task<object> ShowDialog(this DialogHost dialogHost, object content)
            => ShowDialog(dialogHost, content, null);

        public static Task<object> ShowDialog(this DialogHost dialogHost, object content, DialogClosingEventHandler closingEventHandler)
        {
            if (dialogHost == null) throw new ArgumentNullException(nameof(dialogHost));
            return dialogHost.Show(content, closingEventHandler);
        }
    }
}
