/*
 * Wizard step that shows one of four calibration-definition view models, chosen by the calibration
 * type picked in the configuration step, and passes activation, validation and cleanup on to it.
 * On a first activation it gathers camera models and initializes the chosen view model with them.
 * The models are either loaded from the calibration being modified or built per selected camera
 * from repository selections and the models computed in the camera-model step. While active, it
 * listens for the child's error changes, message-dismissal notifications and a UI timer whose
 * ticks push the latest camera images to the child's canvas. A failed image update pauses these
 * ticks until the error message is dismissed. SelectOperationalMode must run before activation,
 * because every later member reads SelectedDefinitionVm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Wizard;
using GalriNor.Types;
using GalriNor.Types.Utilities;
using MediatR;
using Utils.Wpf.Ui.Dialogs;
using System.Threading.Tasks;
using MideNia.Common.Resources;

namespace MideNia.Calibration.ViewModels.Steps
{
    public sealed class Calib2dDefinitionStepVm : StepperWizardPageViewModel<SharedCalibrationWizardData>, ICalib2dDefinitionStepVm
    {
        /// <summary>
        /// Candidate definition view models; only the one picked by SelectOperationalMode is
        /// initialized, activated and cleaned up.
        /// </summary>
        private readonly CalibGridDefinitionVm _gridDefinitionVm;
        private readonly CalibPerspectiveDefinitionVm _perspectiveDefinitionVm;
        private readonly CalibScaleAndOrientationDefinitionVm _scaleAndOrientationDefinitionVm;
        private readonly CalibScaleOnlyDefinitionVm _scaleOnlyDefinitionVm;
        private readonly IUiUpdateTimer _uiTimer;

        public Calib2dDefinitionStepVm(
            CalibGridDefinitionVm gridDefinitionVm,
            CalibPerspectiveDefinitionVm perspectiveDefinitionVm,
            CalibScaleAndOrientationDefinitionVm scaleAndOrientationDefinitionVm,
            CalibScaleOnlyDefinitionVm scaleOnlyDefinitionVm,
            StepperWizardSharedDataLocator dataLocator,
            IDialogService dialogService,
            IMediator mediator,
            IUiUpdateTimer uiTimer) : base(dataLocator, dialogService, mediator)
        {
            _gridDefinitionVm = gridDefinitionVm ?? throw new ArgumentNullException(nameof(gridDefinitionVm));
            _perspectiveDefinitionVm = perspectiveDefinitionVm ?? throw new ArgumentNullException(nameof(perspectiveDefinitionVm));
            _scaleAndOrientationDefinitionVm = scaleAndOrientationDefinitionVm ?? throw new ArgumentNullException(nameof(scaleAndOrientationDefinitionVm));
            _scaleOnlyDefinitionVm = scaleOnlyDefinitionVm ?? throw new ArgumentNullException(nameof(scaleOnlyDefinitionVm));
            _uiTimer = uiTimer ?? throw new ArgumentNullException(nameof(uiTimer));
        }

        private ICalibDefinitionVm _selectedDefinitionVm;
        public ICalibDefinitionVm SelectedDefinitionVm
        {
            get => _selectedDefinitionVm;
            private set
            {
                // Equals short-circuits a repeated assignment so no notifications fire and shared
                // data is not rewritten.
                if (Equals(_selectedDefinitionVm, value))
                    return;

                _selectedDefinitionVm = value;
                // ConfirmDiscard is derived from the selection, so it is re-raised here; the
                // choice is also copied into SharedData.DefinitionStep for the other wizard steps.
                OnPropertyChanged(nameof(ConfirmDiscard));
                OnPropertyChanged(nameof(SelectedDefinitionVm));
                SharedData.DefinitionStep = value;
            }
        }

        /// <summary>
        /// Reads through the current selection, so it needs SelectOperationalMode to have run
        /// first.
        /// </summary>
        protected override bool ConfirmDiscard => SelectedDefinitionVm.ConfirmDiscard;

        protected override void SelectOperationalMode()
        {
            // The configuration step must already be filled in; its SelectedCalibrationType
            // decides which child view model is used.
            if (SharedData.ConfigurationStep == null)
            {
                throw new ArgumentNullException(nameof(SharedData.ConfigurationStep));
            }

            // The cast on the first arm gives the switch the common type ICalibDefinitionVm; any
            // calibration type outside the four listed throws.
            var vm = SharedData.ConfigurationStep.SelectedCalibrationType switch
            {
                CalibrationType.FullWithGrid => _gridDefinitionVm as ICalibDefinitionVm,
                CalibrationType.Perspective => _perspectiveDefinitionVm,
                CalibrationType.ScaleAndOrientation => _scaleAndOrientationDefinitionVm,
                CalibrationType.ScaleOnly => _scaleOnlyDefinitionVm,
                _ => throw new ArgumentOutOfRangeException(),
            };

            SelectedDefinitionVm = vm;
        }

        protected override async Task OnActivateAsync(bool initialize)
        {
            if (SharedData.ConfigurationStep == null)
            {
                throw new ArgumentNullException(nameof(SharedData.ConfigurationStep));
            }

            try
            {
                // Only the first activation loads camera models and initializes the child; later
                // activations just forward OnActivateAsync.
                if (initialize)
                {
                    IReadOnlyList<IComputedCalibration> cameraModels = null;
                    // Modifying an existing calibration without recalibrating the camera model
                    // reuses that calibration's models. Recalibrating assembles them per camera.
                    // In any other case cameraModels stays null when passed to InitializeAsync.
                    if (SharedData.IsModificationOfExisting && !SharedData.ConfigurationStep.CalibrateCameraModel)
                    {
                        //get the existing cameraModels from the calibration...
                        cameraModels = await Mediator.Send(new GetCameraModelsFrom2dCalib(SharedData.OriginalCalibrationId)).ConfigureAwait(true);
                    }
                    else if (SharedData.ConfigurationStep.CalibrateCameraModel)
                    {
                        var selectedCameras = SharedData.ConfigurationStep.SelectedCameraInfo;
                        if (selectedCameras == null)
                        {
                            throw new InvalidOperationException("Cameras must be selected.");
                        }

                        // Gathers the cameras that got a freshly computed model, the per-camera
                        // repository selections and the models computed in the camera-model step,
                        // which may be absent.
                        var camerasRequireComputation = SharedData.ConfigurationStep.GetCamerasRequiringCameraModelCalibration();
                        var selectedCameraModelDtos = SharedData.ConfigurationStep.GetSelectedCameraModels();
                        var cameraModelsComputed = SharedData.CameraModelDefinitionStep?.ComputedCameraModels;
                        cameraModels = await GetCameraModels(selectedCameras, camerasRequireComputation, selectedCameraModelDtos, cameraModelsComputed).ConfigureAwait(true);
                    }

                    await SelectedDefinitionVm.InitializeAsync(SharedData.ConfigurationStep, SharedData.CalibrationMethodStep, cameraModels, SharedData.OriginalCalibrationId).ConfigureAwait(true);
                }

                await SelectedDefinitionVm.OnActivateAsync().ConfigureAwait(true);
                SelectedDefinitionVm.IsActivated = true;
            }
            finally
            {
                // Runs even if initialization throws, so the handlers are always registered,
                // matching the unconditional removals in OnDeactivateAsync; the loop error flag is
                // cleared so image updates start again.
                SelectedDefinitionVm.ErrorsChanged += OnSelectedDefinitionVmErrorsChanged;
                EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
                // A weak handler keeps the timer from holding this view model alive.
                WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(_uiTimer, nameof(_uiTimer.Tick), UiTimerOnTick);
                _loopErrorOccurred = false;
            }
        }

        /// <summary>
        /// Builds one model per selected camera, in the same order, from parallel lists. Example:
        /// cameras [A, B], selections [dtoA, null], computed cameras [B], computed models [mB]
        /// gives [repository model for A, mB].
        /// </summary>
        private async Task<IReadOnlyList<IComputedCalibration>> GetCameraModels(IReadOnlyList<CameraInfoDto> allSelectedCameras, IReadOnlyList<ICameraInfo> computedCameras, IReadOnlyList<CameraModelDto> selectedCameraModelDtos, IReadOnlyList<IComputedCalibration> computedCameraModels)
        {
            // Each selected camera needs a matching selection slot, even when that slot is null.
            if (allSelectedCameras.Count != selectedCameraModelDtos.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(selectedCameraModelDtos));
            }

            // Computed models must line up one-to-one with the cameras they were computed for.
            if (computedCameraModels != null && computedCameraModels.Count != computedCameras.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(computedCameraModels));
            }

            // Without computed models, at least one repository selection is required.
            if (computedCameraModels == null)
            {
                if (selectedCameraModelDtos.All(o => o == null))
                {
                    throw new ArgumentException("No existing camera model selected nor computed.");
                }
            }

            var cameraModels = new IComputedCalibration[allSelectedCameras.Count];
            for (int i = 0; i < allSelectedCameras.Count; i++)
            {
                var selectedCameraModel = selectedCameraModelDtos[i];
                if (selectedCameraModel != null)
                {
                    var request = new GetCameraModelFromRepository(selectedCameraModel.Id, allSelectedCameras[i].CameraId, selectedCameraModel.Source);
                    cameraModels[i] = await Mediator.Send(request).ConfigureAwait(true);
                }
                else
                {
                    if (computedCameraModels == null)
                    {
                        throw new InvalidOperationException("Camera model must be calibrated.");
                    }

                    // Linear search by Equals; if no computed camera matches, the slot stays null
                    // and the check below throws.
                    for (int j = 0; j < computedCameras.Count; j++)
                    {
                        if (Equals(computedCameras[j], allSelectedCameras[i]))
                        {
                            cameraModels[i] = computedCameraModels[j];
                            break;
                        }
                    }
                }
            }

            // Catches any camera left without a model, whichever path it took.
            foreach (var cameraModel in cameraModels)
            {
                if (cameraModel == null)
                {
                    throw new InvalidOperationException("Logic Error - all camera models must be specified");
                }
            }

            return cameraModels;
        }

        protected override async Task OnDeactivateAsync(bool commit)
        {
            // Undoes the registrations made in OnActivateAsync, then marks the child inactive and
            // deactivates it.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(_uiTimer, nameof(_uiTimer.Tick), UiTimerOnTick);
            EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
            SelectedDefinitionVm.IsActivated = false;
            SelectedDefinitionVm.ErrorsChanged -= OnSelectedDefinitionVmErrorsChanged;
            await SelectedDefinitionVm.OnDeactivateAsync().ConfigureAwait(true);
        }

        protected override bool IsResetAoiRequired => true;

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.RequiresEnabled;

        /// <summary>
        /// Returns the camera IDs of the selected cameras in selection order, and throws when none
        /// are selected.
        /// </summary>
        protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            if (SharedData.ConfigurationStep == null)
            {
                throw new ArgumentNullException(nameof(SharedData.ConfigurationStep));
            }

            var cameraIds = SharedData.ConfigurationStep.SelectedCameraInfo;
            if (cameraIds == null)
            {
                throw new InvalidOperationException("CameraIds must be specified.");
            }
            if (cameraIds.Count == 0)
            {
                throw new InvalidOperationException("At least one camera must be selected.");
            }

            // The cast is needed because Task.FromResult would otherwise infer Task<List<string>>.
            return Task.FromResult((IReadOnlyList<string>)cameraIds.Select(o => o.CameraId).ToList());
        }

        protected override string GetValidationErrors()
        {
            return SelectedDefinitionVm.GetValidationErrors();
        }

        /// <summary>
        /// Validate re-runs GetValidationErrors, which here returns the child's errors.
        /// </summary>
        private void OnSelectedDefinitionVmErrorsChanged(object sender, EventArgs e)
        {
            //post validation work on UI
            Validate();
        }

        /// <summary>
        /// Contains logic to handle possible error of update loop on UI. This prevents the error from spamming over and over. 
        /// The following behavior is implemented: When there is an error in the loop, no more calls happen until error is dismissed in the UI queue.
        /// </summary>
        private bool _loopErrorOccurred;

        private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification notification)
        {
            //once the message has been dismissed, resume loop.
            _loopErrorOccurred = false;
        }

        /// <summary>
        /// Timer event handler, hence async void; every exception from the fetch and update is
        /// caught below, so none escapes.
        /// </summary>
        private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs args)
        {
            // Skips ticks while the step is not ready, after an unacknowledged failure, or before
            // the child's canvas exists.
            if (!IsReady || _loopErrorOccurred || SelectedDefinitionVm.ImageCanvas == null)
            {
                //recording is not on the way, or error occurred, or image canvas not yet initialized
                return;
            }

            // The deferral is held until the awaited fetch and the canvas update have finished.
            using var deferral = args.GetDeferral();
            try
            {
                // The returned image set is disposed once the canvas has been updated.
                using var images = await Mediator.Send(new GetLastCameraImages(true)).ConfigureAwait(true);
                if (images == null)
                {
                    //recording is not on the way (last image not found in overlay repo)
                    return;
                }

                SelectedDefinitionVm.ImageCanvas.UpdateImages(images.Select(img => img.Image).ToArray());
            }
            catch (Exception ex)
            {
                // Reports the failure once, then sets the flag that blocks further ticks until
                // OnMessageQueueDismissedNotification clears it.
                EventNotifier.Publish<UiUpdateErrorNotification>(new(Strings.UpdateImagesFailed + " " + ex.Message));
                Log.Error("Failed to update images.", ex);
                _loopErrorOccurred = true;
            }
        }

        /// <summary>
        /// Clearing the selection through the setter also sets SharedData.DefinitionStep to null.
        /// </summary>
        public override void Cleanup()
        {
            SelectedDefinitionVm.Cleanup();
            SelectedDefinitionVm = null;
        }
    }
}
