/*
 * Hosts the 2D calibration method step bound to its view model, and closes the grid position
 * selector's info dialogs when the multiple-distances option is checked.
 */
using System.Windows;
using System.Windows.Controls;
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
    /// <summary>
    /// Interaction logic for Calib2dCalibrationMethodStep.xaml
    /// </summary>
    public partial class Calib2dCalibrationMethodStep : UserControl
    {
        public Calib2dCalibrationMethodStep(ICalib2dCalibrationMethodStepVm vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void MultipleDistancesRdBtn_Checked(object sender, RoutedEventArgs e)
        {
            GridPositionSelector.CloseAllInfoDialogs();
        }
    }
}
