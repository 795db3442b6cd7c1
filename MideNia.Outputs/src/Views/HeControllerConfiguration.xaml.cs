/*
 * WPF user control code-behind; construction just initializes components from XAML markup.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    public partial class HeControllerConfiguration : UserControl
    {
        public HeControllerConfiguration()
        {
            InitializeComponent();
        }
    }
}
