/*
 * Code-behind of a WPF user control that loads its XAML when created.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    public partial class EditConfigurationDialog : UserControl
    {
        public EditConfigurationDialog()
        {
            InitializeComponent();
        }
    }
}
