/*
 * Dialog view for trimming data that only loads its XAML.
 */
using System.Windows.Controls;

namespace MideNia.PostProcess.Views
{
    public partial class TrimDataDialog : UserControl
    {
        public TrimDataDialog()
        {
            this.InitializeComponent();
        }
    }
}
