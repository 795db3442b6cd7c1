/*
 * Builds the 2D wizard page, giving its view model the region manager scoped to the embedded
 * stepper wizard before making the view model its DataContext.
 */
using MideNia.PostProcess.ViewModels;
using Prism.Regions;
using System.Windows.Controls;

namespace MideNia.PostProcess.Views
{
    /// <summary>
    /// Interaction logic for OfflineMethod2dWizardPage.xaml
    /// </summary>
    public partial class OfflineMethod2dWizardPage : UserControl
    {
        #region public Methods
        public OfflineMethod2dWizardPage(IOfflineMethod2dWizardPageVmLegacy vm)
        {
            InitializeComponent();
            vm.SetScopedRegionManager(RegionManager.GetRegionManager(TheStepperWizard)); 
            DataContext = vm;
        }
        #endregion public Methods
    }
}
