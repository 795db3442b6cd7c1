namespace MideNia.Common.Dialogs.Views;

/// <summary>
/// Interaction logic for ImportProbesRealtimeDialog.xaml
/// </summary>
public partial class ImportProbesRealtimeDialog
{
   public ImportProbesRealtimeDialog()
   {
      InitializeComponent();
   }
}
