/*
 * Code-behind for a WPF user control that initializes from its XAML on creation.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    public partial class PrivenexApiConfiguration : UserControl
    {
        public PrivenexApiConfiguration()
        {
            InitializeComponent();
        }
    }
}
