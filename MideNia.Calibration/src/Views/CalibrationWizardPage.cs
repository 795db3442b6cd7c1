/*
 * Runs InitializeComponent first so that TheStepperWizard exists, hands its region manager to the
 * view model, and then makes that view model the data context.
 */
using System.Windows.Controls;
using MideNia.Common.Wizard;
using Prism.Regions;

namespace MideNia.Calibration.Views
{
    public abstract partial class CalibrationWizardPage : UserControl
    {
        protected CalibrationWizardPage(IScopedRegionManagerAwareViewModel viewModel)
        {
            InitializeComponent();
            viewModel.SetScopedRegionManager(RegionManager.GetRegionManager(TheStepperWizard));
            DataContext = viewModel;
        }
    }
}
