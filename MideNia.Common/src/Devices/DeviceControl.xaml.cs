/*
 * Code-behind that only loads the device control's XAML layout.
 */
using System.Windows.Controls;

namespace MideNia.Common.Devices
{
    public partial class DeviceControl : UserControl
    {
        public DeviceControl()
        {
            this.InitializeComponent();
        }
    }
}
