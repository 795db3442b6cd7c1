/*
 * User control code-behind; InitializeComponent builds its content from XAML.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    public partial class Zp500NConfiguration : UserControl
    {
        public Zp500NConfiguration()
        {
            InitializeComponent();
        }
    }
}
