/*
 * Code-behind for the master control panel; typed text failing NumericValidator.IsNumber is marked
 * handled and dropped.
 */
using System.Windows.Controls;
using System.Windows.Input;
using SyncApp.WpfUtils;

namespace SyncApp.Views.WirelessSync;

public partial class WirelessSyncMasterControlPanelView : UserControl
{
    public WirelessSyncMasterControlPanelView()
    {
	    InitializeComponent();
    }

    private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
	    e.Handled = !NumericValidator.IsNumber(e.Text);
    }
}
