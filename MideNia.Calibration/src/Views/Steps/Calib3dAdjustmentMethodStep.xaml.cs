using System.Windows;
using System.Windows.Controls;
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
    /// @file
    /// Contains the Calib3dAdjustmentMethodStep class.
    /// @ingroup Views_calibration_step

    /// @class
    /// Represents the Calib3dAdjustmentMethodStep.
    /// @ingroup Views_calibration_step
    public partial class Calib3dAdjustmentMethodStep : UserControl
    {
        /// @brief
        /// Constructs an AdjustmentMethodStep with a view model.
        ///@param vm the view model.
        public Calib3dAdjustmentMethodStep(ICalib3dAdjustmentMethodStepVm vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        /// <summary>
        /// Choosing the default coordinate system closes any info dialogs the grid position
        /// selector still has open.
        /// </summary>
        private void UseDefaultCsRdBtn_OnChecked(object sender, RoutedEventArgs e)
        {
            GridPositionSelector.CloseAllInfoDialogs();
        }
    }
}
