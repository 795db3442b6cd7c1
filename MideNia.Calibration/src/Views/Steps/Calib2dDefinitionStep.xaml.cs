using System.Windows.Controls;
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
    /// @file
    /// @brief
    /// Contains the Calib2dDefinitionStep class.
    /// @ingroup Views_calibration_step

    /// @class Calib2dDefinitionStep
    /// @brief
    /// Represents the Calib2dDefinitionStep.
    /// @ingroup Views_calibration_step
    public partial class Calib2dDefinitionStep : UserControl
    {
        /// @brief
        /// Constructs a Calib2d definition step with a view model.
        ///@param vm the view model.
        public Calib2dDefinitionStep(ICalib2dDefinitionStepVm vm)
        {
            // The view model is the only state this step holds.
            InitializeComponent();

            DataContext = vm;
        }
    }
}
