/*
 * Code-behind for the swap calibration dialog; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace MideNia.MethodDefinition.Views
{
    /// <summary>
    /// Interaction logic for SwapCalibrationDialog.xaml
    /// </summary>
    public partial class SwapCalibrationDialog : UserControl
    {
        public SwapCalibrationDialog()
        {
            this.InitializeComponent();
        }
    }
}
