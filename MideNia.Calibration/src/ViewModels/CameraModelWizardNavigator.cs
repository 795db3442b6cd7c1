/*
 * Opens the camera model wizards in the "MainContent" region through Prism region navigation. Each
 * public entry point resolves a camera model name first. A name passed in is used as given;
 * otherwise the existing names are fetched through the mediator and the user is asked for a new
 * one in a dialog. If that dialog is dismissed negatively, no navigation happens. Otherwise the
 * name is packed into navigation parameters for the chosen page, together with either the camera
 * id or the image file path.
 */
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Infrastructure;
using Privenex.WpfUtils;
using MediatR;
using Prism.Regions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels
{
    public class CameraModelWizardNavigator
    {
        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly IRegionManager _regionManager;

        public CameraModelWizardNavigator(
            IMediator mediator,
            IDialogService dialogService,
            IRegionManager regionManager
        )
        {
            _mediator = mediator;
            _dialogService = dialogService;
            _regionManager = regionManager;
        }

        /// <summary>
        /// Both arguments are optional, so a call with none of them always goes through the name
        /// dialog.
        /// </summary>
        public async Task NavigateToWizardAsync(
            string? selectedCameraId = null,
            string? cameraModelName = null
        )
        {
            await NavigateToWizardInternalAsync(
                MainContentNames.CameraModelWizard,
                selectedCameraId,
                cameraModelName
            );
        }

        /// <summary>
        /// The two offline entry points differ only in the target page name; both pass the image
        /// file path on unchanged, null included.
        /// </summary>
        public async Task NavigateToFromImageFilesWizardAsync(
            string? cameraModelName = null,
            string? imageFilePath = null)
        {
            await NavigateToOfflineWizardInternalAsync(
                MainContentNames.CameraModelFromImageFilesWizard,
                cameraModelName,
                imageFilePath
            );
        }

        public async Task NavigateToFromParametersWizardAsync(
            string? cameraModelName = null,
            string? imageFilePath = null)
        {
            await NavigateToOfflineWizardInternalAsync(
                MainContentNames.CameraModelFromParametersWizard,
                cameraModelName,
                imageFilePath
            );
        }

        private async Task NavigateToWizardInternalAsync(
            string pageName,
            string? selectedCameraId,
            string? cameraModelName)
        {
            var cameraModelNameResolved = await EnsureCameraModelNameAsync(cameraModelName);
            // An empty or whitespace result means the name dialog was dismissed, so the method
            // returns without navigating.
            if (string.IsNullOrWhiteSpace(cameraModelNameResolved))
            {
                return;
            }

            var parameters = NavigationPropertyNames.CreateCameraModelParameters(
                cameraModelNameResolved,
                selectedCameraId
            );
            _regionManager.RequestNavigate("MainContent", pageName, parameters);
        }

        private async Task NavigateToOfflineWizardInternalAsync(
            string pageName,
            string? cameraModelName,
            string? imageFilePath)
        {
            var cameraModelNameResolved = await EnsureCameraModelNameAsync(cameraModelName);
            if (string.IsNullOrWhiteSpace(cameraModelNameResolved))
            {
                return;
            }

            var parameters = NavigationPropertyNames.CreateCameraModelOfflineParameters(
                cameraModelNameResolved,
                imageFilePath
            );
            _regionManager.RequestNavigate("MainContent", pageName, parameters);
        }

        /// <summary>
        /// A non-blank name skips both the repository query and the dialog. Otherwise the existing
        /// names go to the dialog so it can reject duplicates, and a negative dialog result maps to
        /// string.Empty, which both callers treat as cancel. Example: passing "  " counts as blank,
        /// so the dialog is shown.
        /// </summary>
        private async Task<string?> EnsureCameraModelNameAsync(string? cameraModelName)
        {
            if (!string.IsNullOrWhiteSpace(cameraModelName))
            {
                return cameraModelName;
            }

            var getNamesOfCameraModelsQuery = new GetCameraModelsFromRepository();
            var existingCameraModelNames = await _mediator
                .Send(getNamesOfCameraModelsQuery)
                .ConfigureAwait(true);
            var dialogVm = new CreateNewCameraModelNameDialogViewModel(existingCameraModelNames.ToArray());
            var result = await _dialogService.ShowCustomDialog(dialogVm).ConfigureAwait(true);

            return result.IsNegative() ? string.Empty : dialogVm.CameraModelName;
        }
    }
}
