/*
 * Drives the live camera-pose step of the composite 3D calibration. Activation always activates
 * the camera and device controls. On the first activation it also initializes the pose child with
 * the model step's results and the configuration step's models, settings and selected pairs. While
 * active, each UI timer tick refreshes the child's images. A refresh failure publishes a
 * notification and pauses refreshing until the message queue is dismissed or the step is
 * reactivated. Deactivation cancels any running pose detection before the child controls are
 * deactivated, and the timer and notification hooks are added and removed in finally blocks so
 * they stay paired even when activation or deactivation throws.
 */
namespace MideNia.Calibration.ViewModels.Steps
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Privenex.Application.Requests.Calibration.Dtos;
    using Privenex.Infrastructure;
    using Privenex.Infrastructure.Notifications;
    using MideNia.Common.Camera.ViewModels;
    using MideNia.Common.Controls.ViewModel;
    using MideNia.Common.Devices;
    using MideNia.Common.Resources;
    using MideNia.Common.Wizard;
    using MediatR;
    using Utils.Wpf.Ui.Dialogs;

    public class Calib3dCameraPoseDefinitionStepVm : StepperWizardPageViewModel<Shared3dCompositeCalibrationWizardData>, ICalib3dCameraPoseDefinitionStepVm
    {
        /// <summary>
        /// Set when an image refresh fails; cleared on activation and on
        /// MessageQueueDismissedNotification, and while set every tick returns early.
        /// </summary>
        private bool _loopErrorOccurred;

        public Calib3dCameraPoseDefinitionStepVm(StepperWizardSharedDataLocator dataLocator, IDialogService dialogService, IMediator mediator, IDeviceControlViewModel deviceControlViewModel,
            ICameraControlViewModel cameraControlViewModel, CalibRealtimeCameraPoseDefinitionVm cameraPoseDefinitionViewModel, IUiUpdateTimer uiTimer)
            : base(dataLocator, dialogService, mediator)
        {
            DeviceControlViewModel = deviceControlViewModel ?? throw new System.ArgumentNullException(nameof(deviceControlViewModel));
            // This step requires synchronization to be enabled, so the device control exposes the
            // synchronization control.
            DeviceControlViewModel.IsSynchronizationControlAvailable = true;
            CameraControlViewModel = cameraControlViewModel ?? throw new System.ArgumentNullException(nameof(cameraControlViewModel));
            CameraPoseDefinitionViewModel = cameraPoseDefinitionViewModel ?? throw new System.ArgumentNullException(nameof(cameraPoseDefinitionViewModel));
            UiTimer = uiTimer ?? throw new System.ArgumentNullException(nameof(uiTimer));

            CameraControlViewModel.IsAoiSelectionVisible = false;
            CameraControlViewModel.IsIndependentShutterAvailable = true;

            // Each detection status change overwrites ErrorMessage with the event's message, so
            // only the latest one is shown.
            CameraPoseDefinitionViewModel.DetectionStatusChanged += (s, e) => { ErrorMessage = e.ErrorMessage; };
            // The pose child, not this page, is registered; the adjustment step reads it and
            // throws InvalidOperationException if it is missing.
            SharedData.PoseDefinitionStep = cameraPoseDefinitionViewModel;
        }

        /// <summary>
        /// Gets the ui timer.
        /// </summary>
        private IUiUpdateTimer UiTimer { get; }

        /// <summary>
        /// Gets the camera device control vm.
        /// </summary>
        public IDeviceControlViewModel DeviceControlViewModel { get; }

        /// <summary>
        /// Gets the camera control vm.
        /// </summary>
        public ICameraControlViewModel CameraControlViewModel { get; }

        /// <summary>
        /// Gets the child view models.
        /// </summary>
        private IReadOnlyList<IActivatableViewModel> ActivatableViewModels => new IActivatableViewModel[] { CameraControlViewModel, DeviceControlViewModel };

        public CalibRealtimeCameraPoseDefinitionVm CameraPoseDefinitionViewModel { get; }

        /// <inheritdoc />
        protected override bool ConfirmDiscard => CameraPoseDefinitionViewModel.ConfirmDiscard;

        /// <inheritdoc />
        protected override bool IsResetAoiRequired => true;

        /// <inheritdoc />
        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus =>
            RequiredSynchronizationStatus.RequiresEnabled;

        /// <inheritdoc />
        protected override async Task OnActivateAsync(bool initialize)
        {
            try
            {
                // Children are activated on every activation, while the initialization below runs
                // only when initialize is true.
                await ActivatableViewModels.ActivateAllAsync().ConfigureAwait(true);

                if (initialize)
                {
                    if (SharedData.ConfigurationStep == null)
                    {
                        throw new System.ArgumentNullException(nameof(SharedData.ConfigurationStep));
                    }

                    // Null-conditional reads: without a registered model step, null cameras and
                    // calibrations go to Initialize.
                    var availableCameras = SharedData.ModelDefinitionStep?.AvailableCameras;
                    var computedCalibrations = SharedData.ModelDefinitionStep?.ComputedCalibrations;
                    var cameraModels = SharedData.ConfigurationStep.GetAssociatedCameraModels();
                    var calibrationSettings = SharedData.ConfigurationStep.GetCalibrationSettings();
                    if (calibrationSettings == null)
                    {
                        throw new System.InvalidOperationException("Calibration settings should be already initialized.");
                    }

                    var pairInfo = GetSelectedPairInfo();
                    CameraControlViewModel.SetAvailableCameras(pairInfo);
                    // The thermal range control is shown when at least one selected pair contains
                    // a non-trackable camera.
                    CameraControlViewModel.IsThermalRangeAdjustmentVisible = pairInfo.Any(info => info.IsCameraNonTrackable); // visible for thermal cameras only
                    await CameraPoseDefinitionViewModel.Initialize(availableCameras, computedCalibrations, cameraModels, calibrationSettings, pairInfo).ConfigureAwait(true);
                }
            }
            finally
            {
                // Hooks are added in finally, so a failed activation still leaves the tick handler
                // and dismissal subscription in place for OnDeactivateAsync to remove.
                WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(UiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
                EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
                _loopErrorOccurred = false;
            }
        }

        /// <inheritdoc />
        protected override async Task OnDeactivateAsync(bool commit)
        {
            try
            {
                // Detection is cancelled first so it does not keep running against camera controls
                // that are being deactivated.
                await CameraPoseDefinitionViewModel.CancelCameraPoseDetectionIfRunning().ConfigureAwait(true);
                await ActivatableViewModels.DeactivateAllAsync().ConfigureAwait(true);
            }
            finally
            {
                WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(UiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
                EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
            }
        }

        /// <inheritdoc />
        protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            var pairs = GetSelectedPairInfo();
            if (pairs.Count == 0)
            {
                throw new System.InvalidOperationException("At least one camera pair must be selected.");
            }

            // Camera ids are merged and deduplicated: pairs with ids A,B and A,C give A,B,C.
            return Task.FromResult((IReadOnlyList<string>)pairs.SelectMany(o => o.GetCameraIds()).Distinct().ToList());
        }

        private IReadOnlyList<StereoCameraInfoDto> GetSelectedPairInfo()
        {
            if (SharedData.ConfigurationStep == null)
            {
                throw new System.ArgumentNullException(nameof(SharedData.ConfigurationStep));
            }

            if (SharedData.ConfigurationStep.SelectedPairInfo == null)
            {
                throw new System.InvalidOperationException("CameraIds must be specified at this point.");
            }

            // Cast throws InvalidCastException if any selected pair is not a StereoCameraInfoDto;
            // ToArray takes a snapshot of the selection.
            return SharedData.ConfigurationStep.SelectedPairInfo.Cast<StereoCameraInfoDto>().ToArray();
        }

        /// <inheritdoc />
        protected override string GetValidationErrors()
        {
            return CameraPoseDefinitionViewModel.GetValidationErrors();
        }

        private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification notification)
        {
            _loopErrorOccurred = false;
        }

        /// <inheritdoc />
        public override void Cleanup()
        {
            CameraPoseDefinitionViewModel.Cleanup();
            CameraControlViewModel.Cleanup();
        }

        /// <summary>
        /// async void timer handler, so every exception from the refresh is caught here rather than
        /// escaping.
        /// </summary>
        private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs e)
        {
            // auto update images
            if (!IsReady || _loopErrorOccurred || CameraPoseDefinitionViewModel.ImageCanvas == null)
            {
                return;
            }

            // The deferral is held until the refresh completes or fails.
            using (e.GetDeferral())
            {
                try
                {
                    await CameraPoseDefinitionViewModel.RefreshShownImages().ConfigureAwait(true);
                }
                catch (System.Exception exception)
                {
                    EventNotifier.Publish(new UiUpdateErrorNotification($"{Strings.UpdateImagesFailed} {exception.Message}"));
                    Log.Error("Failed to update images.", exception);
                    // Stops further refresh attempts, so the failure is reported once instead of
                    // on every tick.
                    _loopErrorOccurred = true;
                }
            }
        }
    }
}
