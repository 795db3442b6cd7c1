using System.Windows;
using System.Windows.Controls;
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
    /// <summary>
    /// Interaction logic for Calib2dConfigurationStep.xaml.
    /// </summary>
    public partial class Calib2dConfigurationStep
    {
        /// @brief
        /// Constructs a Configuration step with a view model.
        ///@param vm the view model.
        public Calib2dConfigurationStep(ICalib2dConfigurationStepVm vm)
        {
            InitializeComponent();

            DataContext = vm;

            // Focus moves to the calibration name box once the step is shown, so the operator can
            // start typing at once.
            Loaded += (s, e) => CalibrationNameTextBox.Focus();
        }
    }
}
