/*
 * Wizard view that only hands its camera-model view model to CalibrationWizardPage.
 */
using MideNia.Calibration.ViewModels;

namespace MideNia.Calibration.Views
{
    public class CameraModelWizard : CalibrationWizardPage
    {
        public CameraModelWizard(ICameraModelWizardViewModel viewModel) : base(viewModel)
        {
        }
    }
}
