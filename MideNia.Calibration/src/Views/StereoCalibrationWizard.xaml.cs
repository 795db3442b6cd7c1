/*
 * Wizard view that only passes its stereo calibration view model to CalibrationWizardPage.
 */
using MideNia.Calibration.ViewModels;

namespace MideNia.Calibration.Views
{
    public class StereoCalibrationWizard : CalibrationWizardPage
    {
        public StereoCalibrationWizard(IStereoCalibrationWizardViewModel viewModel) : base(viewModel)
        {
        }
    }
}
