/*
 * A user control holding measured values, with all of its content defined by its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.PostProcess.Views
{
    /// <summary>
    /// Interaction logic for MeasuredValuesPanel.xaml
    /// </summary>
    public partial class MeasuredValuesPanel : UserControl
    {
        public MeasuredValuesPanel() {
            InitializeComponent();
        }
    }
}
