/*
 * Builds one preview per requested camera so the user can pick cameras and a camera model for
 * each, then keeps the preview images fresh on a UI timer. On the first activation it asks the
 * mediator for camera ids, open camera info and applicable models, and adds each preview to both
 * the bound collection and a drag-order list. The preview monitor's reorder events replace that
 * order list, and GetSelectedCameras and LoadCameraModelsAsync read from it. Timer and
 * message-queue handlers are attached on activation and removed on deactivation. A failed image
 * update stops refreshing until the message queue is dismissed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MediatR;
using System.Windows;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using Dragablz;
using GalriNor.Common;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using GalriNor.Types.Wpf;
using Nito.AsyncEx;
using Utils.Wpf.Ui.Dialogs;
using CommonStrings = MideNia.Common.Resources.Strings;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// Provides a wizard page that allows the user to select a single camera and providing a corresponding camera model.
    /// </summary>
    public class MonoCameraSelectionStepVm : StepperWizardPageViewModel<SharedCalibration2dWizardData>, IMonoCameraSelectionStepVm
    {
        /// <summary>
        /// Its Tick event drives UiTimerOnTick. It is subscribed weakly in OnActivateAsync and
        /// unsubscribed in OnDeactivateAsync.
        /// </summary>
        private readonly IUiUpdateTimer _uiTimer;
        private readonly CameraModelWizardNavigator _cameraModelWizardNavigator;
        private readonly ObservableCollection<CameraPreviewViewModel> _cameraPreviews = new ObservableCollection<CameraPreviewViewModel>();
        /// <summary>
        /// Set when an image update throws. While it is true, UiTimerOnTick returns at once, so one
        /// failure is reported once rather than on every tick. It is cleared on activation and when
        /// the message queue is dismissed.
        /// </summary>
        private bool _loopErrorOccurred;
        private bool _isCreationOfNew;

        //List of the CameraPreviewViewModels ordered by their current position via drag and drop
        private List<CameraPreviewViewModel> _sortedCameraPreviews = new List<CameraPreviewViewModel>();

        public HorizontalPositionMonitor CameraPreviewMonitor { get; } = new HorizontalPositionMonitor();

        public MonoCameraSelectionStepVm(IDialogService dialogService, IMediator mediator, IDeviceControlViewModel deviceControlViewModel, IUiUpdateTimer uiTimer,
            CameraModelWizardNavigator cameraModelWizardNavigator, StepperWizardSharedDataLocator dataLocator)
            : base(dataLocator, dialogService, mediator)
        {
            _uiTimer = uiTimer;
            _cameraModelWizardNavigator = cameraModelWizardNavigator;
            // Read-only wrapper over _cameraPreviews, so the view sees additions and clears but
            // cannot modify the list.
            CameraPreviews = new ReadOnlyObservableCollection<CameraPreviewViewModel>(_cameraPreviews);
            CameraPreviewMonitor.OrderChanged += CameraPreviewMonitorOnOrderChanged;

            DeviceControlViewModel = deviceControlViewModel;

            // Registers this page in the shared wizard data.
            SharedData.CameraSelectionStep = this;
        }

        public bool IsCreationOfNew
        {
            get => _isCreationOfNew;
            private set
            {
                // Skips the change notification when the value is unchanged.
                if (_isCreationOfNew == value)
                    return;
                _isCreationOfNew = value;
                OnPropertyChanged(nameof(IsCreationOfNew));
            }
        }

        protected override bool ConfirmDiscard => false;

        protected override bool IsResetAoiRequired => true;

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.RequiresEnabled;

        public ReadOnlyObservableCollection<CameraPreviewViewModel> CameraPreviews { get; }

        public IDeviceControlViewModel DeviceControlViewModel { get; }

        /// <summary>
        /// Returns the currently selected cameras. This might be an empty list.
        /// </summary>
        public IReadOnlyList<CameraInfoDto> GetSelectedCameras()
        {
            // Results follow the drag-and-drop order rather than the load order, and are returned
            // as an array snapshot.
            return _sortedCameraPreviews.Where(o => o.Selected).Select(o => o.GetCameraInfoDto()).ToArray();
        }

        /// <summary>
        /// Loads the selected camera models.
        /// </summary>
        public async Task<IReadOnlyList<IComputedCameraModel>> LoadCameraModelsAsync()
        {
            // Ids and models are both taken from the same filtered sorted list, so index i of each
            // refers to the same camera.
            var cameraIds = GetSelectedCameras().Select(o => o.CameraId).ToArray();
            // Throws InvalidOperationException if any selected preview has no selector or no
            // chosen model, which GetValidationErrors reports as a validation error. WhenAll
            // awaits all the loads together.
            return await CalibrationUtils.LoadCameraModelsAsync(_sortedCameraPreviews.Where(o => o.Selected).Select(o => o.CameraModelSelector?.SelectedCameraModel ?? throw new InvalidOperationException("SelectedCameraModel is null.")).ToArray(), cameraIds, Mediator).WhenAll().ConfigureAwait(true);
        }

        /// <summary>
        /// Called then the WizardPage gets activated.
        /// </summary>
        protected override async Task OnActivateAsync(bool initialize)
        {
            try
            {
                await DeviceControlViewModel.OnActivateAsync().ConfigureAwait(true);
                DeviceControlViewModel.IsActivated = true;

                // Previews are built only when initialize is true. Later activations keep the
                // existing previews.
                if (initialize)
                {
                    IsCreationOfNew = !SharedData.IsModificationOfExisting;
                    await InitializeCameraPreviews().ConfigureAwait(true);
                }
            }
            finally
            {
                // Done in finally, so the handlers are attached and the error flag reset even if
                // device activation or preview loading throws.
                EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification); //clear queue -> will stop the error loop
                WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(_uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
                _loopErrorOccurred = false;
            }
        }

        /// <summary>
        /// Called then the WizardPage gets deactivated.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool commit)
        {
            try
            {
                // The flag is cleared before awaiting deactivation.
                DeviceControlViewModel.IsActivated = false;
                await DeviceControlViewModel.OnDeactivateAsync().ConfigureAwait(true);
            }
            finally
            {
                // Done in finally, so the handlers are removed even when device deactivation
                // throws.
                WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(_uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
                EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
            }
        }

        protected override async Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            // For a new calibration the ids come from the connected cameras. When modifying, they
            // come from the cameras stored in the calibration.
            if (!SharedData.IsModificationOfExisting)
            {
                return await Mediator.Send(new GetConnectedCameraIds(false)).ConfigureAwait(true);
            }

            //tell the camera service that we want to use all the cameras associated with the calibration also on the next use phase even if we are only using a subset
            var calInfo = await Mediator.Send(new GetCameraCalibrationFileInfo2D(SharedData.CalibrationId, false, false)).ConfigureAwait(true);
            // Cast throws InvalidCastException if any camera info is not a CameraInfoDto.
            return calInfo.GetCameraInfos().Cast<CameraInfoDto>().Select(cam => cam.CameraId).ToList();
        }

        protected override string GetValidationErrors()
        {
            var sb = new StringBuilder();
            // An empty list and a list with nothing selected produce the same message.
            if (CameraPreviews.Count == 0 || CameraPreviews.All(o => !o.Selected))
            {
                sb.AppendLine(Strings.NoCameraSelected);
            }

            // A selected preview with no selector counts as having no model.
            if (CameraPreviews.Where(o => o.Selected).Any(o => o.CameraModelSelector?.SelectedCameraModel == null))
            {
                sb.AppendLine(Strings.CameraModelMustBeSpecified);
            }

            // TrimEnd drops the trailing newline. An empty string means the page is valid.
            return sb.ToString().TrimEnd();
        }

        /// <inheritdoc cref="WizardPageViewModel.Cleanup"/>
        public override void Cleanup()
        {
            // Restores the default creation mode and clears both preview lists, so the next
            // initializing activation starts from nothing.
            IsCreationOfNew = true;

            _cameraPreviews.Clear();
            _sortedCameraPreviews.Clear();
        }

        private async Task InitializeCameraPreviews()
        {
            var cameraIds = await GetAllRequestedCameraIds().ConfigureAwait(true);
            var camInfos = await Mediator.Send(new GetOpenCameraInfo(cameraIds)).ConfigureAwait(true);

            var cameras = camInfos.OfType<ICameraDescription>().ToArray();
            var cameraModelsForAllCameras = await Mediator.Send(new GetApplicableCameraModels(cameras)).ConfigureAwait(true);
            // The model array is indexed in parallel with camInfos. A length mismatch would pair
            // cameras with the wrong models, so it is rejected.
            if (camInfos.Count != cameraModelsForAllCameras.Length)
                throw new InvalidOperationException("Logic error: camInfos.Count != cameraModelsForAllCameras.Length");

            for (var index = 0; index < camInfos.Count; index++)
            {
                var camInfo = camInfos[index];
                var cameraModels = cameraModelsForAllCameras[index].ToList();
                if (SharedData.IsModificationOfExisting)
                {
                    var query = new GetCameraCalibrationFileInfo2D(SharedData.CalibrationId, false, false);
                    var calInfo = await Mediator.Send(query).ConfigureAwait(true);
                    // If reuse is allowed, an entry pointing at the existing calibration goes in
                    // at index 0, so it becomes the default chosen below.
                    if (calInfo.CanReuseCameraModelOnModify)
                    {
                        var existingDto = new CameraModelDto(SharedData.CalibrationId)
                        {
                            Source = CameraModelSourceDto.Calibration2D
                        };
                        cameraModels.Insert(0, existingDto);
                    }
                }

                var modelSelector = new CameraModelSelectorViewModel(camInfo.Id, cameraModels, SharedData, _cameraModelWizardNavigator);
                var camPreview = new CameraPreviewViewModel(camInfo, modelSelector)
                {
                    Selected = SharedData.IsModificationOfExisting //select camera if modify mode
                };
                // In modify mode the first model is preselected: the reused calibration entry if
                // it was inserted, otherwise the first applicable model. First throws if the list
                // is empty.
                if (SharedData.IsModificationOfExisting)
                {
                    modelSelector.SelectedCameraModel = cameraModels.First();
                }

                // Adds to both lists, so the sorted order starts out equal to the load order.
                AddCameraPreview(camPreview);
            }
        }

        private void AddCameraPreview(CameraPreviewViewModel camPreview)
        {
            if (camPreview == null)
                throw new ArgumentNullException(nameof(camPreview));

            _cameraPreviews.Add(camPreview);
            _sortedCameraPreviews.Add(camPreview);
        }

        private void CameraPreviewMonitorOnOrderChanged(object sender, OrderChangedEventArgs e)
        {
            // Replaces the whole list with the monitor's new order. Cast throws if an item is not
            // a CameraPreviewViewModel.
            _sortedCameraPreviews = e.NewOrder.Cast<CameraPreviewViewModel>().ToList();
        }
        
        private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification notification)
        {
            _loopErrorOccurred = false;
        }

        /// <summary>
        /// Async void timer handler. Failures inside the try are caught and reported rather than
        /// propagated.
        /// </summary>
        private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs args)
        {
            // Copies the previews so that index-based pairing stays stable across the await.
            var cameraPreviews = CameraPreviews.ToList();
            if (!IsReady || cameraPreviews.Count == 0 || _loopErrorOccurred)
                return;

            // The deferral is disposed when this block ends, including on an early return or an
            // exception.
            using (args.GetDeferral())
            {
                try
                {
                    // The image set is disposed at the end of the try block. A null result skips
                    // this tick.
                    using var images = await Mediator.Send(new GetLastCameraImages(true)).ConfigureAwait(true);
                    if (images == null)
                        return;

                    // Previews and images are paired by index. A count mismatch throws, is caught
                    // below and stops the loop.
                    if (cameraPreviews.Count != images.Count)
                        throw new IndexOutOfRangeException("Camera preview count and images count does not equal.");

                    for (var i = 0; i < images.Count; i++)
                    {
                        var wrBitmap = cameraPreviews[i].Image;
                        // The first image for a preview allocates a writable bitmap. Later ticks
                        // copy pixels into that bitmap instead of allocating a new one.
                        if (wrBitmap == null)
                        {
                            cameraPreviews[i].Image = images[i].Image.ToWritableBitmap();
                        }
                        else if (!cameraPreviews[i].IsDemoCamera) //demo cams are static pictures, so need no update
                        {
                            images[i].Image.CopyToBitmapSource(wrBitmap);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Publishes a UI error, logs it and sets the flag that suspends updates until
                    // the queue is dismissed.
                    EventNotifier.Publish(new UiUpdateErrorNotification($"{CommonStrings.UpdateImagesFailed} {e.Message}"));
                    Log.Error("Update camera preview image failed.", e);
                    _loopErrorOccurred = true;
                }
            }
        }
    }


}
