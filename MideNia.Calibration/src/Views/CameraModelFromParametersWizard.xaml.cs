/*
 * Calibration wizard view that only passes its parameters camera-model view model to
 * CalibrationWizardPage.
 */
using MideNia.Calibration.ViewModels;

namespace MideNia.Calibration.Views
{
    public class CameraModelFromParametersWizard : CalibrationWizardPage
    {
        public CameraModelFromParametersWizard(ICameraModelFromParametersWizardViewModel viewModel) : base(viewModel)
        {
        }
    }
}
