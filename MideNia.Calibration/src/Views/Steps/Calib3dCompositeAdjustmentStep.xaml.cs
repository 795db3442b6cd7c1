using System.Windows.Controls;
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
    /// <summary>
    /// Interaction logic for Calib3dCompositeAdjustmentStep.xaml.
    /// </summary>
    public partial class Calib3dCompositeAdjustmentStep
    {
        /// <summary>
        /// Constructs a Calib3dCompositeAdjustmentStep with a view model.
        /// </summary>
        public Calib3dCompositeAdjustmentStep(ICalib3dCompositeAdjustmentStepVm vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
