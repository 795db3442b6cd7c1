/*
 * Code-behind for the wireless sync view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace SyncApp.Views.WirelessSync;

public partial class WirelessSyncView : UserControl
{
    public WirelessSyncView()
    {
	    InitializeComponent();
    }
}
