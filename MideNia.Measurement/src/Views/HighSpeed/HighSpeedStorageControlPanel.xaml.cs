/*
 * WPF user control whose constructor builds its content from the paired XAML.
 */
using System.Windows.Controls;

namespace MideNia.Measurement.Views.HighSpeed
{
    public partial class HighSpeedStorageControlPanel : UserControl
    {
        public HighSpeedStorageControlPanel()
        {
            InitializeComponent();
        }
    }
}
