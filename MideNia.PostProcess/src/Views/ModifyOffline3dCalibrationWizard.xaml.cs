/*
 * A calibration wizard view that hands its view model the Prism region manager attached to the
 * stepper element, then makes that view model its DataContext.
 */
using Prism.Regions;
using System.Windows;
using System.Windows.Controls;
using MideNia.PostProcess.ViewModels;

namespace MideNia.PostProcess.Views
{
    /// <summary>
    /// Interaction logic for ModifyOffline3dCalibrationWizard.xaml
    /// </summary>
    public partial class ModifyOffline3dCalibrationWizard : UserControl
    {
        public ModifyOffline3dCalibrationWizard( IModifyOffline3dCalibrationWizardVm vm ) {
            InitializeComponent();

            // TheStepperWizard exists only after InitializeComponent, so the region manager lookup
            // must follow that call.
            vm.SetScopedRegionManager( RegionManager.GetRegionManager( TheStepperWizard ) );

            DataContext = vm;
        }
    }
}
