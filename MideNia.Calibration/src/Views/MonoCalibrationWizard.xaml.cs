/*
 * Wizard view that passes its 2D calibration view model to CalibrationWizardPage.
 */
using MideNia.Calibration.ViewModels;

namespace MideNia.Calibration.Views
{
    public class MonoCalibrationWizard : CalibrationWizardPage
    {
        public MonoCalibrationWizard(ICalibration2dWizardPageVm viewModel) : base(viewModel)
        {
        }
    }
}
