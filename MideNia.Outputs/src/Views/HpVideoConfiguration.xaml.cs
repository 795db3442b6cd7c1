/*
 * Constructs this WPF user control by loading its XAML markup, nothing else.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    public partial class HpVideoConfiguration : UserControl
    {
        public HpVideoConfiguration()
        {
            InitializeComponent();
        }
    }
}
