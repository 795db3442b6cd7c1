/*
 * Code-behind for the Synchron view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace SyncApp.Views.Synchron;

public partial class SynchronView : UserControl
{
    public SynchronView()
    {
	    InitializeComponent();
    }
}
