/*
 * User control whose constructor calls InitializeComponent to build the XAML content.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    public partial class MccInputConfiguration : UserControl
    {
        public MccInputConfiguration()
        {
            InitializeComponent();
        }
    }
}
