/*
 * Code-behind for a text edit dialog that focuses its text box once loaded and puts the caret
 * after the existing text.
 */
using System.Windows;
using System.Windows.Threading;

namespace MideNia.Common.Dialogs.Views;

/// <summary>
/// Interaction logic for TextEditDialog.xaml
/// </summary>
public partial class TextEditDialog
{
   public TextEditDialog()
   {
      InitializeComponent();

      Loaded += OnLoaded;
   }

   private void OnLoaded(object sender, RoutedEventArgs e)
   {
      // ContextIdle priority runs the focus after pending higher-priority dispatcher work.
      Dispatcher.BeginInvoke(FocusTextBox, DispatcherPriority.ContextIdle);
   }

   private void FocusTextBox()
   {
      EditTextBox.Focus();
      EditTextBox.CaretIndex = EditTextBox.Text.Length;
   }
}
