using System.Windows.Controls;

namespace MideNia.PostProcess.Dialogs
{
    /// <summary>
    /// Interaction logic for TrimDataDialog.xaml
    /// </summary>
    public partial class TrimDataDialog : UserControl
    {
        public TrimDataDialog()
        {
            InitializeComponent();
        }
    }
}
