/*
 * Loads the merge-calibration dialog's markup only; no data context is set in this code.
 */
using System.Windows.Controls;

namespace MideNia.Calibration.Views
{
    /// <summary>
    /// Interaction logic for MergeCalibrationDialog.xaml
    /// </summary>
    public partial class MergeCalibrationDialog : UserControl
    {
        public MergeCalibrationDialog()
        {
            InitializeComponent();
        }
    }
}
