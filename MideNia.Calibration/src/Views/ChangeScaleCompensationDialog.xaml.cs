/*
 * Loads the scale-compensation dialog's markup and nothing else; no data context is set in this
 * code.
 */
using System.Windows.Controls;

namespace MideNia.Calibration.Views
{
    /// <summary>
    /// Interaction logic for ChangeScaleCompensationDialog.xaml
    /// </summary>
    public partial class ChangeScaleCompensationDialog : UserControl
    {
        public ChangeScaleCompensationDialog()
        {
            InitializeComponent();
        }
    }
}
