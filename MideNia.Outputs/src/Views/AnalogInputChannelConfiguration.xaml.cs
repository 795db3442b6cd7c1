/*
 * Code-behind for the analog input channel view; it only loads its markup and has no handlers.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    /// <summary>
    /// Interaction logic for AnalogInputChannelConfiguration.xaml
    /// </summary>
    public partial class AnalogInputChannelConfiguration : UserControl
    {
        public AnalogInputChannelConfiguration()
        {
            InitializeComponent();
        }
    }
}
