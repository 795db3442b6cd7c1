/*
 * Drives a two-step wizard that picks one camera, then produces a camera model and saves it when
 * the wizard finishes. The shared data object holds both step view models, the navigation
 * parameters and flags that persist across navigation. On finish, the view model reads the model
 * id from the navigation parameters, takes the computed model from the second step and sends a
 * save command through the mediator.
 */
using System;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Commands;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Services;
using MideNia.Common.Wizard;
using Privenex.WpfUtils;
using MaterialDesignThemes.Wpf;
using MediatR;
using Nito.AsyncEx;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels
{
    public class SharedCameraModelWizardData : ISharedWizardData
    {
        public ISingleCameraSelectionStepVm CameraSelectionStep { get; set; }
        public ICameraModelStepVm CameraModelStep { get; set; }
        public bool IsSynchronizationWarningSuppressed { get; set; }
        public bool IsCancelWizardDialogSuppressed { get; set; }

        /// <summary>
        /// Created once and never replaced, so every holder of this object waits on the same lock.
        /// </summary>
        public AsyncLock NavigationSequenceAsyncLock { get; } = new AsyncLock();

        /// <summary>
        /// Navigation parameters for the camera modal window.
        /// </summary>
        public Prism.Regions.NavigationParameters NavigationParameters { get; set; }

        /// <summary>
        /// Only the synchronization-warning flag is reset; the cancel-dialog flag and navigation
        /// parameters are kept. The second step is cleaned up through IWizardStepVm, so a non-null
        /// step must implement that interface.
        /// </summary>
        public void CleanupSteps()
        {
            IsSynchronizationWarningSuppressed = false;
            CameraSelectionStep?.Cleanup();
            ((IWizardStepVm)CameraModelStep)?.Cleanup();
        }
    }

    public class CameraModelWizardViewModel : StepperWizardViewModel<SharedCameraModelWizardData>, ICameraModelWizardViewModel
    {
        /// <summary>
        /// OrderNumber 1 and 2 put camera selection before the model step.
        /// </summary>
        public CameraModelWizardViewModel(IMediator mediator,
            IDialogService dialogService,
            IApiCommandAvailabilityService apiCommandAvailabilityService,
            StepperWizardSharedDataLocator dataLocator
            ) : base(mediator, dialogService, apiCommandAvailabilityService,
            new[]
            {
                new WizardStepInfo(Strings.CameraSelection, "SingleCameraSelectionStep")
                    {IconKind = PackIconKind.Camera, OrderNumber = 1},
                new WizardStepInfo(MideNia.Common.Resources.Strings.CameraModel, "CameraModelStep")
                    {IconKind = (PackIconKind)1365, OrderNumber = 2},
            },
            dataLocator)
        {
        }

        /// <summary>
        /// Missing steps or parameters throw rather than return false. GetCameraModel runs outside
        /// the try block, so its failures propagate instead of reaching the dialog.
        /// </summary>
        protected override async Task<bool> OnTryFinishAsync()
        {
            if (SharedData.CameraSelectionStep == null) { throw new InvalidOperationException("Logic error - CameraSelectionStep is not set."); }
            if (SharedData.CameraModelStep == null) { throw new InvalidOperationException("Logic error - CameraModelStep is not set."); }

            if (SharedData.NavigationParameters is null)
                throw new ArgumentNullException("CameraModelNavigationParameter are expected to be defined.");

            var cameraModelName = SharedData.NavigationParameters.GetCameraModelParameters().CameraModelId;

            var computedCameraModel = SharedData.CameraModelStep.GetCameraModel();
            try
            {
                await Mediator.Send(new SaveComputedCameraModel(
                    cameraModelName,
                    computedCameraModel
                    ));

                return true;
            }
            catch (Exception ex)
            {
                // A failed save is shown to the user and reported as false, not rethrown.
                await Log.DialogTaskExceptionAsync(ex, DialogService, Strings.SaveCameraModelFailed);
                return false;
            }
        }
    }
}
