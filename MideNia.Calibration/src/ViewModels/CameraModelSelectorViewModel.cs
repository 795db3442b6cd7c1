/*
 * Camera model picker tied to a known camera id; its single command starts the camera model wizard
 * for that camera.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Wizard;
using Privenex.WpfUtils.Tasks;
using Prism.Commands;
using System.Collections.Generic;
using System.Windows.Input;
using Utils.Logger;

namespace MideNia.Calibration.ViewModels
{
    public class CameraModelSelectorViewModel : CameraModelSelectorViewModelBase
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CameraModelSelectorViewModel));

        public CameraModelSelectorViewModel(
            string associatedCameraId,
            IReadOnlyList<CameraModelDto> availableCameraModels,
            ISharedCalibrationWizardData sharedWizardData,
            CameraModelWizardNavigator navigator)
            : base(availableCameraModels)
        {
            // Sets the cancel-wizard suppression flag on the shared data before navigating, and
            // hands the unawaited navigation task to WithLogger so the command itself does not
            // wait.
            CreateNewModelCommand = new DelegateCommand(() =>
            {
                sharedWizardData.IsCancelWizardDialogSuppressed = true;
                navigator
                    .NavigateToWizardAsync(associatedCameraId)
                    .WithLogger(Log);
            });
        }

        public ICommand CreateNewModelCommand { get; }
    }
}
