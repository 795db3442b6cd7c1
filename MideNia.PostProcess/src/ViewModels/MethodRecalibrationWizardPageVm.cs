/*
 * Drives a two-step wizard that recalibrates a 3D method: a camera pose step followed by an
 * adjustment step, which share state through SharedMethodRecalibrationWizardData. When the
 * navigation parameters mark a coordinate-system modification, the wizard starts directly at the
 * adjustment step. Finishing saves the scaled sensor-pair calibrations, then the stereo estimates,
 * areas of interest and template side for the method and record. Navigating back reopens the
 * method for 3D post-processing.
 */
using System;
using System.Threading.Tasks;

using Prism.Regions;

using MaterialDesignThemes.Wpf;

using MediatR;

using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

using Privenex.Application.Requests.PostProcessMeasurement.Commands;

using Privenex.WpfUtils;
using MideNia.Common.Resources;
using MideNia.Common.Wizard;
using MideNia.Common.Services;
using MideNia.Common.Workflow;
using MideNia.PostProcess.Views.Steps;

using Strings = MideNia.PostProcess.Resources.Strings;

namespace MideNia.PostProcess.ViewModels
{
    /// <summary>
    /// ViewModel for the MethodRecalibrationWizardPage class.
    /// </summary>
    public class MethodRecalibrationWizardPageVm : StepperWizardViewModel<SharedMethodRecalibrationWizardData>, IMethodRecalibrationWizardPageVm
    {
        private readonly IUiWorkflowManager _uiWorkflowManager;

        /// <summary>
        /// This must match the position of the adjustment entry in the step array passed to the
        /// base constructor, where the pose step is at 0 and the adjustment step at 1.
        /// </summary>
        private const int AdjustmentPageIndex = 1; // Index of the adjustment page in the wizard PageInfos.

        public MethodRecalibrationWizardPageVm(IMediator mediator,
                                               IDialogService dialogService,
                                               IApiCommandAvailabilityService apiCommandAvailabilityService,
                                               StepperWizardSharedDataLocator dataLocator,
                                               IUiWorkflowManager uiWorkflowManager)
            : base(mediator, dialogService, apiCommandAvailabilityService,
                   new WizardStepInfo[]
                   {
                       new WizardStepInfo(Strings.CameraPose, nameof(MethodRecalibrationCameraPoseStep))
                       {
                           IconKind = PackIconKind.CameraAccount,
                           OrderNumber = 1
                       },
                       new WizardStepInfo(Calibration.Resources.Strings.Adjustment, nameof(MethodRecalibrationAdjustmentStep))
                       {
                           IconKind = PackIconKind.CameraFlip,
                           OrderNumber = 2
                       }
                   },
                   dataLocator)
        {
            _uiWorkflowManager = uiWorkflowManager ?? throw new ArgumentNullException(nameof(uiWorkflowManager));
        }

        protected override int GetEntryStepIndex()
        {
            // Coordinate-system modifications skip the camera pose step; all other runs use the
            // base entry step.
            if (SharedData.IsModificationOfCoordinateSystem)
            {
                return AdjustmentPageIndex;
            }
            return base.GetEntryStepIndex();
        }

        protected override async Task<bool> OnTryFinishAsync()
        {
            // The pose step is required unless the coordinate system is being modified, and the
            // adjustment step with its stereo camera accessor is always required. This exception
            // is thrown before the try block, so it is not turned into the failure dialog.
            if ((!SharedData.IsModificationOfCoordinateSystem && SharedData.PoseDefinitionStep is null) ||
                SharedData.AdjustmentStep is null || SharedData.AdjustmentStep.StereoCameraAccessor is null)
            {
                throw new InvalidOperationException("All important steps must have been completed before.");
            }

            try
            {
                // The save requests run one after another, and if a later one fails, the
                // calibrations stored by the first are not undone here.
                var sensorPairCalibrations = await SharedData.AdjustmentStep.GetScaledCalibrationAsync()
                                                             .ConfigureAwait(true);
                await Mediator.Send(new SaveMethodLocalCalibrations3D(SharedData.MethodName, sensorPairCalibrations))
                              .ConfigureAwait(true);

                // Persist stereo estimates as offline approximations.
                var stereoEstimates = SharedData.AdjustmentStep.GetUsedStereoEstimates();

                var aois = SharedData.AdjustmentStep.StereoCameraAccessor.GetImageAoIs(true);
                int templateSide = SharedData.AdjustmentStep.CorrespondenceFinderOptions.TemplateSide;

                await Mediator.Send(new UpdateOfflineMethodStereoEstimates(SharedData.MethodName, SharedData.RecordName, stereoEstimates, aois, templateSide));
                
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while saving is shown in a dialog and reported as false instead of
                // propagating.
                await Log.DialogTaskExceptionAsync(ex, DialogService, Strings.SaveRecalibrationFailed)
                         .ConfigureAwait(true);

                return false;
            }
        }

        protected override async Task OnNavigateBackAsync(bool wizardCancelling)
        {
            // This runs whether or not the wizard is being cancelled, and returns to the same
            // method and record.
            await _uiWorkflowManager.OpenMethodForPostProcessAsync(SharedData.MethodName, SharedData.RecordName, is3dMethod: true)
                                    .ConfigureAwait(true);
        }
    }
}
