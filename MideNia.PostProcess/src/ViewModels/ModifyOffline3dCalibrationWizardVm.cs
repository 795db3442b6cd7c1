/*
 * Runs a two-step wizard that changes a method's offline 3D calibration for one recording: stereo
 * pose first, then coordinate system. The shared data object holds both step view models and the
 * navigation parameters that every step reads. On finish, the wizard sends two MediatR commands in
 * order: one saves the computed calibrations and the next updates the stereo estimates. Any
 * failure in either is reported in a dialog. Leaving the wizard, whether by cancelling or going
 * back, reopens the same method for 3D post-processing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using MideNia.Calibration.Resources;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Services;
using MideNia.Common.Wizard;
using MideNia.Common.Workflow;
using MideNia.PostProcess.ViewModels.Steps;
using Privenex.WpfUtils;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using MaterialDesignThemes.Wpf;
using MediatR;
using Nito.AsyncEx;
using Prism.Regions;
using Utils.Wpf.Ui.Dialogs;

using MideNia.PostProcess.Views.Steps;
namespace MideNia.PostProcess.ViewModels {

    using R = Resources.Strings;

    /// <summary>
    /// Holds state shared by both steps; the steps assign themselves to StereoPoseStep and
    /// CoordinateSystemStep through their interfaces.
    /// </summary>
    public class SharedModifyOffline3dCalibrationWizardData : ISharedWizardData {
        public IModifyStereoPoseOfflineViewModel? StereoPoseStep { get; set; }

        public IModifyCoordinateSystemOfflineViewModel? CoordinateSystemStep { get; set; }

        public bool IsSynchronizationWarningSuppressed { get; set; }

        public bool IsCancelWizardDialogSuppressed { get; set; }

        public NavigationParameters? NavigationParameters { get; set; }

        /// <summary>
        /// Each of these properties re-reads the wizard parameters from NavigationParameters on
        /// every access, so NavigationParameters must be assigned before any of them is read, or an
        /// ArgumentNullException is thrown.
        /// </summary>
        public string MethodName =>
            NavigationParameters is null
                ? throw new ArgumentNullException("ModifyOfflineCalibrationWizardNavigationParameter are expected to be defined.")
                : NavigationPropertyNames.GetModifyOfflineCalibrationWizardParameters(NavigationParameters).MethodName;

        public string RecordName =>
            NavigationParameters is null
                ? throw new ArgumentNullException("ModifyOfflineCalibrationWizardNavigationParameter are expected to be defined.")
                : NavigationPropertyNames.GetModifyOfflineCalibrationWizardParameters(NavigationParameters).RecordName;

        public int FrameIndex =>
            NavigationParameters is null
                ? throw new ArgumentNullException("ModifyOfflineCalibrationWizardNavigationParameter are expected to be defined.")
                : NavigationPropertyNames.GetModifyOfflineCalibrationWizardParameters(NavigationParameters).FrameIndex;

        public IReadOnlyList<Rectangle2I> AoIs =>
            NavigationParameters is null
                ? throw new ArgumentNullException("ModifyOfflineCalibrationWizardNavigationParameter are expected to be defined.")
                : NavigationPropertyNames.GetModifyOfflineCalibrationWizardParameters(NavigationParameters).AoIs;

        public CorrespondenceFinderOptionsDto CorrespondenceFinderOptions =>
            NavigationParameters is null
                ? throw new ArgumentNullException("ModifyOfflineCalibrationWizardNavigationParameter are expected to be defined.")
                : NavigationPropertyNames.GetModifyOfflineCalibrationWizardParameters(NavigationParameters).CorrespondenceFinderOptions;

        public ImageCanvasRotationDto CameraRotation =>
            NavigationParameters is null
                ? throw new ArgumentNullException("ModifyOfflineCalibrationWizardNavigationParameter are expected to be defined.")
                : NavigationPropertyNames.GetModifyOfflineCalibrationWizardParameters(NavigationParameters).CameraRotation;

        public decimal? DistanceToMeasuringPlane =>
            NavigationParameters is null
                ? throw new ArgumentNullException("ModifyOfflineCalibrationWizardNavigationParameter are expected to be defined.")
                : NavigationPropertyNames.GetModifyOfflineCalibrationWizardParameters(NavigationParameters).DistanceToMeasuringPlane;

        /// <summary>
        /// Clears the synchronization warning suppression and lets each assigned step clean up;
        /// IsCancelWizardDialogSuppressed and NavigationParameters are left unchanged.
        /// </summary>
        public void CleanupSteps() {
            IsSynchronizationWarningSuppressed = false;

            StereoPoseStep?.Cleanup();
            CoordinateSystemStep?.Cleanup();
        }

        /// <summary>
        /// Created once with the instance and never replaced, so every caller awaiting it contends
        /// on the same lock.
        /// </summary>
        public AsyncLock NavigationSequenceAsyncLock { get; } = new();
    }

    /// <summary>
    /// The step list fixes the order: stereo pose (OrderNumber 1), then coordinate system
    /// (OrderNumber 2). Each step is identified by the name of its view type.
    /// </summary>
    public class ModifyOffline3dCalibrationWizardVm(
        IMediator mediator,
        IDialogService dialogService,
        IApiCommandAvailabilityService apiCommandAvailabilityService,
        StepperWizardSharedDataLocator dataLocator,
        IUiWorkflowManager uiWorkflowManager)
        : StepperWizardViewModel<SharedModifyOffline3dCalibrationWizardData>(
            mediator,
            dialogService,
            apiCommandAvailabilityService,
            [
                new WizardStepInfo(Strings.StereoPose, nameof(ModifyStereoPoseOfflineStep)) {
                    IconKind = PackIconKind.ImageMultipleOutline,
                    OrderNumber = 1
                },
                new WizardStepInfo(Strings.CoordinateSystem, nameof(ModifyCoordinateSystemOfflineStep)) {
                    IconKind = PackIconKind.AxisArrow,
                    OrderNumber = 2
                }
            ],
            dataLocator), IModifyOffline3dCalibrationWizardVm {
        private readonly IUiWorkflowManager _uiWorkflowManager = uiWorkflowManager ?? throw new ArgumentNullException(nameof(uiWorkflowManager));

        protected override async Task<bool> OnTryFinishAsync() {
            // Precondition: both steps must exist, and the coordinate-system step must have
            // produced calibrations and a camera accessor. This throws before the try block, so
            // the error is not turned into a dialog and false.
            if (SharedData.StereoPoseStep is null || SharedData.CoordinateSystemStep?.ComputedCalibrations is null || SharedData.CoordinateSystemStep?.StereoCameraAccessor is null) {
                throw new InvalidOperationException("All steps must have been completed before.");
            }

            try {
                var modifyOfflineMethodCalibrationCommand = new SaveMethodOfflineCalibrations3D(
                    SharedData.MethodName,
                    SharedData.RecordName,
                    SharedData.CoordinateSystemStep.ComputedCalibrations
                );

                // The calibrations are saved before the estimates are sent; if this save throws,
                // the estimates command is skipped and the method returns false.
                await Mediator.Send(modifyOfflineMethodCalibrationCommand).ConfigureAwait(true);

                IReadOnlyList<IStereoEstimates> stereoEstimates = SharedData.CoordinateSystemStep.GetStereoEstimates();
                // The AoIs sent with the estimates come from the camera accessor, not from the
                // AoIs in the navigation parameters.
                List<Rectangle2I> aois = SharedData.CoordinateSystemStep.StereoCameraAccessor.GetImageAoIs(true);
                int templateSide = SharedData.CoordinateSystemStep.CorrespondenceFinderOptions.TemplateSide;

                var updateOfflineMethodStereoEstimatesCommand = new UpdateOfflineMethodStereoEstimates(
                    SharedData.MethodName,
                    SharedData.RecordName,
                    stereoEstimates,
                    aois,
                    templateSide);

                // If this second command fails after the first succeeded, the saved calibrations
                // stay saved, while the dialog still reports a failed save.
                await Mediator.Send(updateOfflineMethodStereoEstimatesCommand);

                return true;
            } catch (Exception exception) {
                // Shows the exception under the SaveModifiedCalibrationFailed message; returning
                // false tells the base wizard that finishing did not succeed.
                await Log.DialogTaskExceptionAsync(exception, DialogService, R.SaveModifiedCalibrationFailed).ConfigureAwait(true);

                return false;
            }
        }

        // The wizardCancelling flag is not read here, so cancelling and normal back navigation
        // both return to the method in post-processing with the same method and record names.
        protected override async Task OnNavigateBackAsync(bool wizardCancelling) {
            await _uiWorkflowManager.OpenMethodForPostProcessAsync(SharedData.MethodName, SharedData.RecordName, is3dMethod: true).ConfigureAwait(true);
        }
    }
}
