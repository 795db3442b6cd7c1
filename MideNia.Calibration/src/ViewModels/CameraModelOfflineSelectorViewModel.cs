/*
 * Offers the available camera models for selection, plus two commands that start creating a new
 * model either from image files or from entered parameters. Both commands carry the image file
 * path given at construction.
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
    public class CameraModelOfflineSelectorViewModel : CameraModelSelectorViewModelBase
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CameraModelOfflineSelectorViewModel));

        public CameraModelOfflineSelectorViewModel(
            IReadOnlyList<CameraModelDto> availableCameraModels,
            ISharedCalibrationWizardData sharedWizardData,
            CameraModelWizardNavigator navigator,
            string imageFilePath
            )
            : base(availableCameraModels)
        {
            // Each command first sets IsCancelWizardDialogSuppressed on the shared wizard data,
            // then starts navigation. The returned task is passed to WithLogger instead of being
            // awaited, so the command returns before the name dialog or the navigation completes.
            CreateNewModelFromImageFilesCommand = new DelegateCommand(() =>
            {
                sharedWizardData.IsCancelWizardDialogSuppressed = true;
                navigator
                    .NavigateToFromImageFilesWizardAsync(imageFilePath: imageFilePath)
                    .WithLogger(Log);
            });

            CreateNewModelFromParametersCommand = new DelegateCommand(() =>
            {
                sharedWizardData.IsCancelWizardDialogSuppressed = true;
                navigator
                    .NavigateToFromParametersWizardAsync(imageFilePath: imageFilePath)
                    .WithLogger(Log);
                
            });
        }
        public ICommand CreateNewModelFromImageFilesCommand { get; }
        public ICommand CreateNewModelFromParametersCommand { get; }
    }
}
