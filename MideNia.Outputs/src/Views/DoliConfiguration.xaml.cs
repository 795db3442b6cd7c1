/*
 * WPF user control; its constructor only runs InitializeComponent to load its XAML.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    public partial class DoliConfiguration : UserControl
    {
        public DoliConfiguration()
        {
            InitializeComponent();
        }
    }
}
