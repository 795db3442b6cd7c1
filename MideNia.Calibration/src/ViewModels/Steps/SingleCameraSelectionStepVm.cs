/*
 * Wizard step that shows the open cameras as live previews and requires exactly one of them to be
 * selected. On the first activation it asks the mediator for the connected camera IDs, fetches
 * open-camera info for them and builds one preview per camera; navigation parameters can then
 * preselect a camera by ID. Activation attaches the UI timer tick and message-queue-dismissed
 * handlers in a finally block, so they are attached even when device activation throws, and
 * deactivation detaches them the same way. A failed image refresh stops further refreshes until
 * the message queue is dismissed or the step is activated again.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using Privenex.WpfUtils;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using GalriNor.Types.Wpf;
using MediatR;
using Nito.AsyncEx;
using Utils.Wpf.Ui.Dialogs;
using Strings = MideNia.Common.Resources.Strings;

namespace MideNia.Calibration.ViewModels.Steps
{
    public class SingleCameraSelectionStepVm : StepperWizardPageViewModel<SharedCameraModelWizardData>, ISingleCameraSelectionStepVm
    {
        private readonly IUiUpdateTimer _uiTimer;
        /// <summary>
        /// Set when an image refresh fails, and while true every tick returns at once. It is
        /// cleared on each activation and by a message-queue-dismissed notification.
        /// </summary>
        private bool _loopErrorOccurred;
        private IReadOnlyList<CameraPreviewViewModel> _cameraPreviews = Array.Empty<CameraPreviewViewModel>();

        public SingleCameraSelectionStepVm(
            IMediator mediator,
            IDialogService dialogService,
            IUiUpdateTimer uiTimer,
            IDeviceControlViewModel deviceControlViewModel,
            StepperWizardSharedDataLocator dataLocator)
            : base(dataLocator, dialogService, mediator)
        {
            _uiTimer = uiTimer;
            DeviceControlViewModel = deviceControlViewModel;
            // Publishes this instance through the shared wizard data.
            SharedData.CameraSelectionStep = this;
        }

        public IDeviceControlViewModel DeviceControlViewModel { get; }

        /// <summary>
        /// Throws unless exactly one preview is selected. For example, with two selected,
        /// FirstOrDefault still finds one, but the count of 2 fails the check.
        /// </summary>
        public CameraInfoDto GetSelectedCameraInfo()
        {
            var selectedCameraImages = CameraPreviews.FirstOrDefault(cp => cp.Selected);

            if (selectedCameraImages == null || CameraPreviews.Count(cp => cp.Selected) != 1)
            {
                throw new InvalidOperationException("Logic error - Exactly one camera must be selected.");
            }

            return selectedCameraImages.GetCameraInfoDto();
        }

        /// <summary>
        /// Has no initializer and no setter, so it is always false.
        /// </summary>
        protected override bool ConfirmDiscard { get; }

        public IReadOnlyList<CameraPreviewViewModel> CameraPreviews
        {
            get => _cameraPreviews;
            private set
            {
                // Lists are compared by reference. Array.Empty returns a shared instance, so
                // calling Cleanup twice raises no second change notification.
                if (Equals(_cameraPreviews, value))
                {
                    return;
                }

                _cameraPreviews = value;
                OnPropertyChanged();
            }
        }

        public override void Cleanup()
        {
            CameraPreviews = Array.Empty<CameraPreviewViewModel>();
        }

        protected override async Task OnActivateAsync(bool initialize)
        {
            try
            {
                await DeviceControlViewModel.OnActivateAsync();
                DeviceControlViewModel.IsActivated = true;

                if (initialize)
                {
                    // Previews are built only on the first activation, so later activations keep
                    // the existing list and its selection.
                    await InitializeCameraPreviews();
                }

                if (SharedData.NavigationParameters != null)
                {
                    var cameraModelParameters =
                        NavigationPropertyNames.GetCameraModelParameters(SharedData.NavigationParameters);

                    var cameraModelId = cameraModelParameters.SelectedCameraId;
                    if (!string.IsNullOrEmpty(cameraModelId))
                    {
                        if (initialize)
                        {
                            // Set only on the first activation that carries a preselected camera
                            // ID.
                            SharedData.IsCancelWizardDialogSuppressed = true;
                        }

                        // SingleOrDefault throws if two previews share the ID. An ID with no
                        // matching preview leaves the selection unchanged.
                        var selectedCameraData = CameraPreviews.SingleOrDefault(p => p.Id == cameraModelId);
                        if (selectedCameraData != null)
                        {
                            selectedCameraData.Selected = true;
                        }
                    }
                }
            }
            finally
            {
                EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
                // The handler is held weakly, so the timer does not keep this step alive.
                // RemoveHandler in OnDeactivateAsync stops the ticks.
                WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(_uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
                _loopErrorOccurred = false;
            }
        }


        protected override async Task OnDeactivateAsync(bool commit)
        {
            try
            {
                DeviceControlViewModel.IsActivated = false;
                await DeviceControlViewModel.OnDeactivateAsync();
            }
            finally
            {
                WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(_uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
                EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
            }
        }

        protected override async Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            return await Mediator.Send(new GetConnectedCameraIds(false));
        }

        protected override string GetValidationErrors()
        {
            var errorsBuilder = new StringBuilder();

            // The two checks exclude each other, so at most one message is returned. An empty
            // string means the selection is valid.
            if (CameraPreviews.Count == 0 || CameraPreviews.All(o => !o.Selected))
            {
                errorsBuilder.AppendLine(Resources.Strings.NoCameraSelected);
            }

            if (CameraPreviews.Count(o => o.Selected) > 1)
            {
                errorsBuilder.AppendLine(Resources.Strings.SingleCameraMustBeSelected);
            }

            return errorsBuilder.ToString();
        }

        private async Task InitializeCameraPreviews()
        {
            var requestedCameraIds = await GetAllRequestedCameraIds();
            var connectedCamerasInfo = await Mediator.Send(new GetOpenCameraInfo(requestedCameraIds));

            // Builds one preview per info entry in the same order. The tick handler matches
            // previews to images by position only.
            var cameraPreviewViewModels = new CameraPreviewViewModel[connectedCamerasInfo.Count];

            for (var index = 0; index < connectedCamerasInfo.Count; index++)
            {
                cameraPreviewViewModels[index] = new CameraPreviewViewModel(connectedCamerasInfo[index]);
            }

            CameraPreviews = cameraPreviewViewModels;
        }

        private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification notification)
        {
            _loopErrorOccurred = false;
        }

        /// <summary>
        /// This is an async void handler, so no exception can reach a caller. The catch block
        /// reports the error and sets the flag that pauses refreshing.
        /// </summary>
        private async void UiTimerOnTick(object? sender, UiUpdateTimerEventArgs args)
        {
            try
            {
                // Works on a snapshot, so a Cleanup or reinitialization during the await does not
                // change the list being indexed.
                var cameraPreviews = CameraPreviews.ToList();

                if (!IsReady || cameraPreviews.Count == 0 || _loopErrorOccurred)
                {
                    return;
                }

                // The deferral is disposed only when the method exits, after the images have been
                // written.
                using var _ = args.GetDeferral();
                using var imageList = await Mediator.Send(new GetLastCameraImages());
                if (imageList == null)
                {
                    return;
                }

                // A count mismatch is thrown into the catch block below, which sets the error flag
                // and halts refreshing.
                if (cameraPreviews.Count != imageList.Count)
                {
                    throw new IndexOutOfRangeException("Camera preview count and images count does not equal.");
                }

                for (var index = 0; index < imageList.Count; index++)
                {
                    var bitmap = cameraPreviews[index].Image;
                    // The first image for a preview creates a new writable bitmap. Later images
                    // are copied into that same bitmap.
                    if (bitmap == null)
                    {
                        cameraPreviews[index].Image = imageList[index].Image.ToWritableBitmap();
                        continue;
                    }

                    // Demo cameras keep their first image, while real cameras get each later frame
                    // copied in.
                    if (!cameraPreviews[index].IsDemoCamera)
                    {
                        imageList[index].Image.CopyToBitmapSource(bitmap);
                    }
                }
            }
            catch (Exception ex)
            {
                EventNotifier.Publish(new UiUpdateErrorNotification($"{Strings.UpdateImagesFailed} {ex.Message}"));
                Log.Error("Update camera preview image failed.", ex);
                _loopErrorOccurred = true;
            }
        }

        protected override bool IsResetAoiRequired { get; } = true;

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus { get; } =
            RequiredSynchronizationStatus.RequiresDisabled;
    }
}
