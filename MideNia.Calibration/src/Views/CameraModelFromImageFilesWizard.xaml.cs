/*
 * Calibration wizard view that only passes its image-files camera-model view model to
 * CalibrationWizardPage.
 */
using MideNia.Calibration.ViewModels;

namespace MideNia.Calibration.Views
{
    public class CameraModelFromImageFilesWizard : CalibrationWizardPage
    {
        public CameraModelFromImageFilesWizard(ICameraModelFromImageFilesWizardViewModel viewModel) : base(viewModel)
        {
        }
    }
}
