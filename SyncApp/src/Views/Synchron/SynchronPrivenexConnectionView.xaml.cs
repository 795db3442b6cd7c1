/*
 * Code-behind for the Synchron connection view; typed text failing NumericValidator.IsNumber is
 * marked handled and never entered.
 */
using System.Windows.Controls;
using System.Windows.Input;
using SyncApp.WpfUtils;

namespace SyncApp.Views.Synchron;

public partial class SynchronPrivenexConnectionView : UserControl
{
    public SynchronPrivenexConnectionView()
    {
	    InitializeComponent();
    }

    private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
	    e.Handled = !NumericValidator.IsNumber(e.Text);
    }
}
