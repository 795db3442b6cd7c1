namespace MideNia.Common.Dialogs.Views;

/// <summary>
/// Interaction logic for ImportProbesOfflineDialog.xaml
/// </summary>
public partial class ImportProbesOfflineDialog
{
   public ImportProbesOfflineDialog()
   {
      InitializeComponent();
   }
}
