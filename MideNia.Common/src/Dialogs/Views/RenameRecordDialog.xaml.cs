namespace MideNia.Common.Dialogs.Views;

/// <summary>
/// Interaction logic for RenameRecordDialog.xaml
/// </summary>
public partial class RenameRecordDialog
{
   public RenameRecordDialog()
   {
      InitializeComponent();

      // Select the whole name on load so typing replaces it.
      Loaded += (s, e) => TextBox.SelectAll();
   }
}
