namespace MideNia.Common.Dialogs.Views;

/// <summary>
/// Interaction logic for RenameResultsDialog.xaml
/// </summary>
public partial class RenameResultsDialog
{
   public RenameResultsDialog()
   {
      InitializeComponent();

      // Select the whole name on load so typing replaces it.
      Loaded += (s, e) => TextBox.SelectAll();
   }
}
