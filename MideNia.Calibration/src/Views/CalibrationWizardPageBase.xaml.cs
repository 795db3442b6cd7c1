/*
 * Provides the shared base for the calibration wizard pages and three concrete pages that differ
 * only in the view model interface they accept and pass to it.
 */
using System.Windows.Controls;
using MideNia.Calibration.ViewModels;
using MideNia.Common.Wizard;
using Prism.Regions;

namespace MideNia.Calibration.Views
{
    public abstract partial class CalibrationWizardPageBase : UserControl
    {
        protected CalibrationWizardPageBase(IScopedRegionManagerAwareViewModel viewModel)
        {
            InitializeComponent();

            // InitializeComponent must run first so TheStepperWizard exists; the region manager
            // attached to it is given to the view model before the view model becomes the
            // DataContext.
            viewModel.SetScopedRegionManager(RegionManager.GetRegionManager(TheStepperWizard));
            DataContext = viewModel;
        }
    }
    
    public class Calibration2dWizardPage : CalibrationWizardPageBase
    {
        public Calibration2dWizardPage(ICalibration2dWizardPageVm viewModel)
            :base(viewModel)
        {
            // NOTE: Nothing to do here.
        }
    }
    
    public class CalibrationStandard3dWizardPage : CalibrationWizardPageBase
    {
        public CalibrationStandard3dWizardPage(ICalibrationStandard3dWizardPageVm viewModel)
            :base(viewModel)
        {
            // NOTE: Nothing to do here.
        }
    }

    public class CalibrationComposite3dWizardPage : CalibrationWizardPageBase
    {
        public CalibrationComposite3dWizardPage(ICalibrationComposite3dWizardPageVm viewModel)
            : base(viewModel)
        {
            // NOTE: Nothing to do here.
        }
    }

};
