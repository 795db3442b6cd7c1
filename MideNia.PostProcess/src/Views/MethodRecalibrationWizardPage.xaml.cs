/*
 * Hosts the method recalibration wizard view and hands the view model the region manager of the
 * stepper wizard element.
 */
using System.Windows.Controls;

using Prism.Regions;

using MideNia.PostProcess.ViewModels;

namespace MideNia.PostProcess.Views
{
    public partial class MethodRecalibrationWizardPage : UserControl
    {
        public MethodRecalibrationWizardPage(IMethodRecalibrationWizardPageVm vm)
        {
            InitializeComponent();

            // This runs after InitializeComponent, so the named stepper element exists, and before
            // DataContext is set.
            vm.SetScopedRegionManager(RegionManager.GetRegionManager(TheStepperWizard));
            DataContext = vm;
        }
    }
}
