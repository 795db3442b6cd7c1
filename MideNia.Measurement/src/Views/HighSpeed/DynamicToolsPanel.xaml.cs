/*
 * Code-behind for a WPF user control; constructing it loads the component from XAML.
 */
using System.Windows.Controls;

namespace MideNia.Measurement.Views.HighSpeed
{
    public partial class DynamicToolsPanel : UserControl
    {
        public DynamicToolsPanel()
        {
            InitializeComponent();
        }
    }
}
