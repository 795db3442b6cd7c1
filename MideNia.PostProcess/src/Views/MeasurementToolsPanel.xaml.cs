/*
 * A user control holding measurement tools, whose only code-behind step is loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.PostProcess.Views
{
    /// <summary>
    /// Interaction logic for MeasurementToolsPanel.xaml
    /// </summary>
    public partial class MeasurementToolsPanel : UserControl
    {
        public MeasurementToolsPanel() {
            InitializeComponent();
        }
    }
}
