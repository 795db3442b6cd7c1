/*
 * Wraps RecalibCameraPoseDefinitionVm as the camera pose page of the method recalibration wizard.
 * The constructor puts the child into SharedData.PoseDefinitionStep, where the adjustment step's
 * full mode picks it up. It also relays the child's detection status messages into this page's
 * ErrorMessage. The child is initialized from shared wizard data only on the first activation, and
 * any running pose detection is cancelled on deactivation. Discard confirmation, validation and
 * cleanup are handed to the child.
 */
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Wizard;
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.PostProcess.ViewModels.Steps
{
    public class MethodRecalibrationCameraPoseStepVm :
        StepperWizardPageViewModel<SharedMethodRecalibrationWizardData>,
        IMethodRecalibrationCameraPoseStepVm
    {
        public MethodRecalibrationCameraPoseStepVm(StepperWizardSharedDataLocator dataLocator,
                                                   IDialogService dialogService,
                                                   IMediator mediator,
                                                   RecalibCameraPoseDefinitionVm cameraPoseDefinitionViewModel) : base(dataLocator, dialogService, mediator)
        {
            CameraPoseDefinitionViewModel = cameraPoseDefinitionViewModel ?? throw new ArgumentNullException(nameof(cameraPoseDefinitionViewModel));
            // Each detection status change overwrites ErrorMessage with the message carried by the
            // event.
            CameraPoseDefinitionViewModel.DetectionStatusChanged += (s, e) => ErrorMessage = e.ErrorMessage;

            // SharedData is read here in the constructor, so it has to be available as soon as the
            // base constructor has run.
            SharedData.PoseDefinitionStep = cameraPoseDefinitionViewModel;
        }

        public RecalibCameraPoseDefinitionVm CameraPoseDefinitionViewModel { get; }

        /// <summary>
        /// Discard confirmation is needed only when the child reports it.
        /// </summary>
        protected override bool ConfirmDiscard => CameraPoseDefinitionViewModel.ConfirmDiscard;

        protected override bool IsResetAoiRequired => false;

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

        protected override async Task OnActivateAsync(bool initialize)
        {
            // Later activations skip initialization, so pose work done earlier in the wizard is
            // kept.
            if (initialize == false)
            {
                return;
            }

            await CameraPoseDefinitionViewModel.Initialize(SharedData.CalibrationName,
                                                           SharedData.MethodName,
                                                           SharedData.RecordName,
                                                           SharedData.FrameIndex,
                                                           SharedData.AoIs,
                                                           SharedData.CameraRotation).ConfigureAwait(true);
        }

        protected override async Task OnDeactivateAsync(bool commit)
        {
            // Cancels on every deactivation, whether or not the page is being committed.
            await CameraPoseDefinitionViewModel.CancelCameraPoseDetectionIfRunning().ConfigureAwait(true);
        }

        protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            // In RecalibAdjustmentStepVM, the current camera selection is not stored in any specific field but is maintained directly
            // by UI/Measurands controls. As such, the recalibration step is unable to find this information.
            // Therefore, we do not pass any requested camera ids, even though they optionally can be specified
            // to speed up broker queries.

            return Task.FromResult<IReadOnlyList<string>>(new List<string>());
        }

        protected override string GetValidationErrors()
        {
            return CameraPoseDefinitionViewModel.GetValidationErrors();
        }

        public override void Cleanup()
        {
            CameraPoseDefinitionViewModel.Cleanup();
        }
    }
}
