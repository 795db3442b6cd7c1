/*
 * Code-behind for the scale validation panel; it only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Measurement.Views {
    /// <summary>
    /// Interaction logic for ScaleValidationPanel.xaml
    /// </summary>
    public partial class ScaleValidationPanel : UserControl {
        public ScaleValidationPanel() {
            InitializeComponent();
        }
    }
}
