/*
 * Loads this user control's XAML-defined layout in its constructor and holds no other logic.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    public partial class PixConnectConfiguration : UserControl
    {
        public PixConnectConfiguration()
        {
            InitializeComponent();
        }
    }
}
