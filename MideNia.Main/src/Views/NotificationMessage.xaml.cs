/*
 * Snackbar message control that carries a text and an icon kind as dependency properties for its
 * XAML to bind; Menu fills both before queuing it.
 */
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;

namespace MideNia.Main.Views
{
    /// <summary>
    /// Interaction logic for NotificationMessage.xaml
    /// </summary>
    public partial class NotificationMessage : UserControl
    {
        public NotificationMessage()
        {
            InitializeComponent();
            // Refresh is the icon shown when a caller sets only Message.
            IconKind = PackIconKind.Refresh;
        }

        public static readonly DependencyProperty IconKindProperty = DependencyProperty.Register(
           "IconKind", typeof(PackIconKind), typeof(NotificationMessage));

        public PackIconKind IconKind
        {
            get => (PackIconKind)GetValue(IconKindProperty);
            set => SetValue(IconKindProperty, value);
        }

        /// <summary>
        /// Registered without metadata, so Message is null until it is assigned.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
           "Message", typeof(string), typeof(NotificationMessage));

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }
    }
}
