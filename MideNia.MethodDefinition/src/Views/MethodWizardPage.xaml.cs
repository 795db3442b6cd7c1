/*
 * Base view for the method wizard pages. It loads its XAML, hands the view model the region
 * manager attached to the stepper wizard control, and then uses the view model as data context.
 */
using System.Windows.Controls;
using MideNia.Common.Wizard;
using Prism.Regions;

namespace MideNia.MethodDefinition.Views
{
    /// <summary>
    /// Interaction logic for MethodWizardPage.xaml
    /// </summary>
    public abstract partial class MethodWizardPage : UserControl
    {
        protected MethodWizardPage(IScopedRegionManagerAwareViewModel viewModel)
        {
            this.InitializeComponent();

            // Must follow InitializeComponent, because TheStepperWizard only exists once the XAML
            // is loaded.
            viewModel.SetScopedRegionManager(RegionManager.GetRegionManager(TheStepperWizard));
            
            this.DataContext = viewModel;
        }
    }
}
