/*
 * Only loads the XAML-defined content of this WPF user control on construction.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    public partial class Epsilon3590VhrConfiguration : UserControl
    {
        public Epsilon3590VhrConfiguration()
        {
            InitializeComponent();
        }
    }
}
