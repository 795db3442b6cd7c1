/*
 * WPF user control; the constructor loads its markup and does nothing more.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    public partial class ModbusConfiguration : UserControl
    {
        public ModbusConfiguration()
        {
            InitializeComponent();
        }
    }
}
