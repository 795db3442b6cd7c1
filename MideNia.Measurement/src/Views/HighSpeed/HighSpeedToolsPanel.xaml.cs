/*
 * Code-behind that only initializes this user control from its XAML markup.
 */
using System.Windows.Controls;

namespace MideNia.Measurement.Views.HighSpeed
{
    public partial class HighSpeedToolsPanel : UserControl
    {
        public HighSpeedToolsPanel()
        {
            InitializeComponent();
        }
    }
}
