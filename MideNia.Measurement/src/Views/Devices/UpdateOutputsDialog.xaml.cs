/*
 * WPF user control code-behind whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace MideNia.Measurement.Views.Devices
{
    public partial class UpdateOutputsDialog : UserControl
    {
        public UpdateOutputsDialog()
        {
            InitializeComponent();
        }
    }
}
