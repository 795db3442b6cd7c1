/*
 * Code-behind for the digital output device view; it only loads its markup and has no handlers.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    /// <summary>
    /// Interaction logic for DigitalOutputDeviceConfiguration.xaml
    /// </summary>
    public partial class DigitalOutputDeviceConfiguration : UserControl
    {
        public DigitalOutputDeviceConfiguration()
        {
            InitializeComponent();
        }
    }
}
