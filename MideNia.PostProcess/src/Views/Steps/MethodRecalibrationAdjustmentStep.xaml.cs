/*
 * Step view for the recalibration adjustment page; the injected view model becomes its DataContext
 * after the XAML is loaded.
 */
using System.Windows.Controls;

using MideNia.PostProcess.ViewModels.Steps;

namespace MideNia.PostProcess.Views.Steps
{
    public partial class MethodRecalibrationAdjustmentStep : UserControl
    {
        public MethodRecalibrationAdjustmentStep(IMethodRecalibrationAdjustmentStepVm vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
