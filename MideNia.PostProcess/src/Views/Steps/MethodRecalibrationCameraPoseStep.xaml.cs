/*
 * Step view for the recalibration camera pose page; the injected view model becomes its
 * DataContext after the XAML is loaded.
 */
using System.Windows.Controls;

using MideNia.PostProcess.ViewModels.Steps;

namespace MideNia.PostProcess.Views.Steps
{
    public partial class MethodRecalibrationCameraPoseStep : UserControl
    {
        public MethodRecalibrationCameraPoseStep(IMethodRecalibrationCameraPoseStepVm vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
