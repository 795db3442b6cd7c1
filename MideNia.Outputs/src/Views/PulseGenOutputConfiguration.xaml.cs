/*
 * WPF user control whose constructor loads the paired XAML and nothing else.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    public partial class PulseGenOutputConfiguration : UserControl
    {
        public PulseGenOutputConfiguration()
        {
            InitializeComponent();
        }
    }
}
