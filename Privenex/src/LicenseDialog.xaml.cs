using System.Windows.Controls;

namespace Privenex
{
    /// <summary>
    /// The view of LicenseDialogViewModel: its title and message.
    /// </summary>
    public partial class LicenseDialog : UserControl
    {
        public LicenseDialog()
        {
            InitializeComponent();
        }
    }
}
