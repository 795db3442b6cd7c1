/*
 * Code-behind for the wireless sync slave control panel; it only loads its XAML.
 */
using System.Windows.Controls;
using SyncApp.WpfUtils;

namespace SyncApp.Views.WirelessSync;

public partial class WirelessSyncSlaveControlPanelView : UserControl
{
    public WirelessSyncSlaveControlPanelView()
    {
	    InitializeComponent();
    }
}
