/*
 * Hosts the WirelessSync Privenex connection view and limits typed text to digits, commas and
 * periods.
 */
using System.Windows.Controls;
using System.Windows.Input;
using SyncApp.WpfUtils;

namespace SyncApp.Views.WirelessSync
{
    /// <summary>
    /// Interaction logic for WirelessSyncPrivenexConnectionView.xaml
    /// </summary>
    public partial class WirelessSyncPrivenexConnectionView : UserControl
    {
        public WirelessSyncPrivenexConnectionView()
        {
            InitializeComponent();
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops rejected characters before they reach the text box,
            // so typing "-" is ignored.
            e.Handled = !e.Text.IsNumber();
        }
    }
}
