/*
 * Dialog content whose code-behind does nothing beyond loading its XAML-defined components.
 */
using System.Windows;
using System.Windows.Controls;


namespace MideNia.Calibration.Views;

public partial class SaveDetailCameraAlignmentCalibrationDialog : UserControl {

    public SaveDetailCameraAlignmentCalibrationDialog() {
        InitializeComponent();
    }

}
