/*
 * Drives the camera-configuration step of a 2D calibration wizard. It builds one live preview per
 * open camera and tracks whether an existing calibration is being modified. It decides which
 * selected cameras still lack a camera model, and refreshes preview images on every UI timer tick.
 * Activation builds the previews on the first run and then subscribes to message-queue dismissal
 * and timer ticks; deactivation undoes these steps in reverse order and calls the base last. After
 * an image update fails, a flag stops polling until the message queue is dismissed or the step is
 * activated again.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using GalriNor.Types;
using GalriNor.Types.Wpf;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using MediatR;
using Sentinel.Licensing;
using Utils.Wpf.Ui.UiServices;
using MideNia.Calibration.Resources;

using Utils.Wpf.Ui.Dialogs;
#endregion

namespace MideNia.Calibration.ViewModels.Steps
{
    public class Calib2dConfigurationStepVm : Calib2dConfigurationVmBase<SharedCalibrationWizardData>, ICalib2dConfigurationStepVm
    {
        private readonly IUiUpdateTimer _uiTimer;
        /// <summary>
        /// Set when an image update throws; while it is true, every tick returns at once. It is
        /// cleared on activation and on MessageQueueDismissedNotification.
        /// </summary>
        private bool _loopErrorOccurred;
        private bool _isModificationOfExisting;
        /// <summary>
        /// Defaults to true, and Cleanup restores this default.
        /// </summary>
        private bool _calibrateCameraModel = true;

        public Calib2dConfigurationStepVm(IMediator mediator, IUiUpdateTimer uiTimer, IDialogService dialogService,
            StepperWizardSharedDataLocator dataLocator, ILicenseManager licenseManager,
            IDeviceControlViewModel deviceControlViewModel)
            : base(mediator, dataLocator, dialogService, licenseManager)
        {
            _uiTimer = uiTimer ?? throw new ArgumentNullException(nameof(uiTimer));
            DeviceControlViewModel = deviceControlViewModel;
            // Publishes this instance through the shared wizard data object.
            SharedData.ConfigurationStep = this;
        }


        public IDeviceControlViewModel DeviceControlViewModel { get; }
        
        public bool IsCreationOfNew => !IsModificationOfExisting;

        public bool IsModificationOfExisting
        {
            get { return _isModificationOfExisting; }
            private set
            {
                if (_isModificationOfExisting == value)
                    return;
                _isModificationOfExisting = value;
                // IsCreationOfNew is derived from this value, so both names are raised.
                OnPropertyChanged(nameof(IsCreationOfNew));
                OnPropertyChanged(nameof(IsModificationOfExisting));
            }
        }
        
        public bool CalibrateCameraModel
        {
            get { return _calibrateCameraModel; }
            set
            {
                if (_calibrateCameraModel == value)
                    return;
                _calibrateCameraModel = value;
                // AnyCameraNeedsModelCalibration depends on this flag, so its change is raised
                // too.
                OnPropertyChanged(nameof(AnyCameraNeedsModelCalibration));
                OnPropertyChanged(nameof(CalibrateCameraModel));
            }
        }

        public bool AnyCameraNeedsModelCalibration
        {
            get
            {
                // True only when the flag is on and at least one selected preview has no camera
                // model chosen.
                return CalibrateCameraModel && GetCamerasRequiringCameraModelCalibration().Count > 0;
            }
        }

        /// <summary>
        /// Every sorted preview must be a LiveCameraPreviewViewModel, or Cast throws
        /// InvalidCastException.
        /// </summary>
        public IReadOnlyList<CameraInfoDto> GetCamerasRequiringCameraModelCalibration()
        {
            if (!CalibrateCameraModel)
                return Array.Empty<CameraInfoDto>();

            return SortedCameraPreviews
                .Cast<LiveCameraPreviewViewModel>()
                .Where(o => o.Selected && o.SelectedCameraModel == null)
                .Select(o => o.GetCameraInfoDto())
                .ToArray();
        }

        /// <summary>
        /// Returns one entry per selected preview, in sorted order, so callers can match entries to
        /// cameras by position; entries are null where no model is chosen.
        /// </summary>
        public IReadOnlyList<CameraModelDto> GetSelectedCameraModels()
        {
            if (CalibrateCameraModel)
            {
                return SortedCameraPreviews
                    .Cast<LiveCameraPreviewViewModel>()
                    .Where(o => o.Selected)
                    .Select(o =>
                    {
                        return o.SelectedCameraModel;
                    })
                    .ToArray();
            }

            // With the flag off, the array has the same length but holds only nulls, e.g. three
            // selected previews give three null entries.
            return new CameraModelDto[SortedCameraPreviews.Count(o => o.Selected)];
        }

        protected override async Task OnActivateAsync(bool initialize)
        {
            // The base activates first, then the device control; IsActivated is set only after
            // that activation completes.
            await base.OnActivateAsync(initialize).ConfigureAwait(continueOnCapturedContext: true);
            await DeviceControlViewModel.OnActivateAsync().ConfigureAwait(continueOnCapturedContext: true);
            DeviceControlViewModel.IsActivated = true;

            // Previews are built only on the initializing activation; later activations keep the
            // existing ones.
            if (initialize)
            {
                var connectedCameraIds = await Mediator.Send(new GetOpenCameraIds()).ConfigureAwait(true);
                await InitializeCameraPreviews(connectedCameraIds).ConfigureAwait(true);
            }

            EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
            // The weak event manager lets the timer hold this view model without keeping it alive;
            // the handler is removed in OnDeactivateAsync.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(_uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);

            // Reset on every activation so image polling resumes even after an earlier failure.
            _loopErrorOccurred = false;
        }

        protected override async Task InitializeForModificationOfExisting()
        {
            await base.InitializeForModificationOfExisting().ConfigureAwait(true);

            // Only when an original id exists: the name becomes that id, and
            // InitializeCameraPreviews uses it to preselect cameras and match models.
            if (SharedData.OriginalCalibrationId != null)
            {
                CalibrationName = SharedData.OriginalCalibrationId;
                IsModificationOfExisting = true;
            }
        }

        private async Task InitializeCameraPreviews(IReadOnlyList<string> connectedCameraIds)
        {
            var camInfos = await Mediator.Send(new GetOpenCameraInfo(connectedCameraIds)).ConfigureAwait(true);
            // Each camera's id is paired with its model name to look up the camera models already
            // stored for it.
            var camIds = camInfos.Select(o => (o.Id, o.ModelName)).ToArray();
        
            var cameraModelsForAllCameras = await GetExistingCameraModels(camIds).ConfigureAwait(true);
            // The results are matched to camInfos by index, so the lengths must agree.
            if (camInfos.Count != cameraModelsForAllCameras.Length)
                throw new InvalidOperationException("Logic error: camInfos.Count != cameraModelsForAllCameras.Length");
            
            for (var i = 0; i < camInfos.Count; i++)
            {
                var cameraInfo = camInfos[i];
                // Null means no models exist for this camera, and it stays null here.
                var cameraModelsForCamera = cameraModelsForAllCameras[i]?.ToList();
                
                var calibrationSettings = GetCalibrationSettings();
                
                // When CalibrationName is set, every preview starts selected and gets the model
                // whose Id equals that name, or null if none matches.
                var camVm = new LiveCameraPreviewViewModel(cameraInfo, cameraModelsForCamera, 
                    calibrationSettings.GridInfo.IsGridFiducial)
                {
                    Selected = CalibrationName != null,
                    SelectedCameraModel = cameraModelsForCamera?.FirstOrDefault(o => o.Id == CalibrationName)
                };
                AddCameraPreview(camVm);
            }

            // For example, two selected previews give true and one gives false.
            IsMultipleCameraSetup = CameraPreviews.Count(o => o.Selected) > 1;
        }

        protected override async Task OnDeactivateAsync(bool commit)
        {
            // Reverses the activation order: the device control is marked inactive and
            // deactivated, both handlers are detached, and the base runs last.
            DeviceControlViewModel.IsActivated = false;
            await DeviceControlViewModel.OnDeactivateAsync().ConfigureAwait(continueOnCapturedContext: true);
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(_uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
            EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
            await base.OnDeactivateAsync(commit).ConfigureAwait(true);
        }

        /// <summary>
        /// Keeps the base errors and adds one line when a new camera model would be needed but the
        /// grid is not fiducial.
        /// </summary>
        protected override string GetValidationErrors()
        {
            var sb = new StringBuilder();

            var errs = base.GetValidationErrors();
            if (!string.IsNullOrEmpty(errs))
                sb.Append(errs);

            if (AnyCameraNeedsModelCalibration)
            {
                var calibrationSettings = GetCalibrationSettings();
                if (!calibrationSettings.GridInfo.IsGridFiducial)
                {
                    sb.AppendLine(Strings.UnableToCreateNewCameraModel);
                }
            }

            return sb.ToString();
        }

        protected override bool IsResetAoiRequired => true;

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

        protected override async Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            // A new calibration requests all connected cameras; a modification requests only the
            // cameras listed in the original calibration.
            if (SharedData.OriginalCalibrationId == null)
                return await Mediator.Send(new GetConnectedCameraIds(false)).ConfigureAwait(true);
            
            var dto = await Mediator.Send(new GetCameraCalibrationInfo2D(SharedData.OriginalCalibrationId, 
                false, false)).ConfigureAwait(true);
            // OfType drops null entries and any entry that is not a CameraInfoDto.
            return dto.GetCameraInfos().OfType<CameraInfoDto>().Select(cam => cam.CameraId).ToList();
        }


        protected override bool ConfirmDiscard => false;

        /// <summary>
        /// Clearing the flag lets the next tick poll images again.
        /// </summary>
        private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification notification)
        {
            _loopErrorOccurred = false;
        }

        /// <summary>
        /// An async void event handler; its whole body after the early return is wrapped in
        /// try/catch. The deferral is held until the update finishes.
        /// </summary>
        private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs args)
        {
            // A snapshot, so changes to CameraPreviews during the await cannot shift the indexes.
            var cameraPreviews = CameraPreviews.ToList();
            if (!IsReady || cameraPreviews.Count == 0 || _loopErrorOccurred)
                return;

            using (args.GetDeferral())
            {
                try
                {
                    // using var disposes the images when the try block ends.
                    using var images = await Mediator.Send(new GetLastCameraImages(true)).ConfigureAwait(true);
                    if (images == null)
                        return;

                    // Images are matched to previews by position; a mismatch throws and is handled
                    // by the catch below.
                    if (cameraPreviews.Count != images.Count)
                    {
                        throw new IndexOutOfRangeException("Camera preview count and images count does not equal.");
                    }

                    for (var index = 0; index < images.Count; index++)
                    {
                        var writeableBitmap = cameraPreviews[index].Image;
                        // The first image creates the bitmap; later images copy pixels into it,
                        // except for demo cameras, which keep their first frame.
                        if (writeableBitmap == null)
                        {
                            cameraPreviews[index].Image = images[index].Image.ToWritableBitmap();
                        }
                        else if (!cameraPreviews[index].IsDemoCamera)
                        {
                            images[index].Image.CopyToBitmapSource(writeableBitmap);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Reports the failure in the UI, logs it, and sets the flag so that later
                    // ticks skip polling.
                    EventNotifier.Publish(new UiUpdateErrorNotification(Common.Resources.Strings.UpdateImagesFailed + " " + e.Message));
                    Log.Error("Update camera preview image failed.", e);
                    _loopErrorOccurred = true;
                }
            }
        }

        /// <summary>
        /// Returns the step to its defaults; the setters raise change notifications only if the
        /// values actually change.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            IsModificationOfExisting = false;
            CalibrateCameraModel = true;
        }
    }
}
