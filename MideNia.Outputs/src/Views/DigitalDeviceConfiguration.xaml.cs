/*
 * User control code-behind that just loads its XAML layout in the constructor.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    public partial class DigitalDeviceConfiguration : UserControl
    {
        public DigitalDeviceConfiguration()
        {
            InitializeComponent();
        }
    }
}
