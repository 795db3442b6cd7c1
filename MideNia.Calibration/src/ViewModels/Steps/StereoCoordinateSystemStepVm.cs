/*
 * Runs the wizard step where a stereo calibration gets its coordinate system, handing the work to
 * either a grid-based or a manual strategy view model. SelectOperationalMode picks the strategy
 * from the earlier strategy selection step, and activation then needs that choice. Activation
 * feeds the selected camera pairs to the camera control, initializes the strategy and activates
 * the child view models. It also subscribes to strategy errors, message-queue dismissals and the
 * UI timer. Each timer tick refreshes the strategy's images until a refresh fails. Deactivation
 * commits if asked and removes the same subscriptions.
 */
using System.Windows;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using MideNia.Common.Resources;
using MideNia.Common.Wizard;
using MediatR;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Services;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// Registers itself in the shared wizard data so other steps can reach it.
/// </summary>
public class StereoCoordinateSystemStepVm
    : StepperWizardPageViewModel<SharedStereoCalibrationWizardData>,
        IStereoCoordinateSystemStepVm
{
    private readonly IStereoCoordinateSystemGridStrategyVm _gridVm;
    private readonly IStereoCoordinateSystemManualStrategyVm _manualVm;
    private readonly IUiUpdateTimer _uiTimer;
    private bool _loopErrorOccurred;

    public StereoCoordinateSystemStepVm(
        IStereoCoordinateSystemGridStrategyVm gridVm,
        IStereoCoordinateSystemManualStrategyVm manualVm,
        StepperWizardSharedDataLocator dataLocator,
        IDialogService dialogService,
        IMediator mediator,
        IUiUpdateTimer uiTimer,
        ICameraControlViewModel cameraControlViewModel,
        IDeviceControlViewModel deviceControlViewModel
    )
        : base(dataLocator, dialogService, mediator)
    {
        _gridVm = gridVm;
        _manualVm = manualVm;
        _uiTimer = uiTimer;
        CameraControlViewModel = cameraControlViewModel;
        // This step hides the camera's AOI selection and offers the device synchronization
        // control.
        CameraControlViewModel.IsAoiSelectionVisible = false;
        DeviceControlViewModel = deviceControlViewModel;
        DeviceControlViewModel.IsSynchronizationControlAvailable = true;
        SharedData.CoordinateSystemStep = this;
    }

    /// <summary>
    /// With no strategy selected, nothing needs confirming before a discard.
    /// </summary>
    protected override bool ConfirmDiscard => SelectedCoordinateSystemStrategyVm?.ConfirmDiscard ?? false;
    protected override bool IsResetAoiRequired => true;
    protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;
    public ICameraControlViewModel CameraControlViewModel { get; }
    public IDeviceControlViewModel DeviceControlViewModel { get; }

    /// <summary>
    /// Changing the strategy also changes ConfirmDiscard, ComputedCalibrations and the activatable
    /// list, so each is notified as well.
    /// </summary>
    public IStereoCoordinateSystemStrategyVm SelectedCoordinateSystemStrategyVm
    {
        get;
        private set
        {
            if (Equals(value, field))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ConfirmDiscard));
            OnPropertyChanged(nameof(ComputedCalibrations));
            OnPropertyChanged(nameof(ActivatableViewModels));
            OnPropertyChanged();
        }
    }

    public IReadOnlyList<IComputedCalibration3D>? ComputedCalibrations => SelectedCoordinateSystemStrategyVm?.ComputedCalibrations;

    /// <summary>
    /// The strategy entry can be null before selection or after Cleanup, which is why callers use
    /// the Nullable activate and deactivate helpers on this list.
    /// </summary>
    private IReadOnlyList<IActivatableViewModel> ActivatableViewModels =>
        [
            CameraControlViewModel,
            DeviceControlViewModel,
            SelectedCoordinateSystemStrategyVm
        ];

    /// <summary>
    /// Fails fast if the strategy selection step has not registered itself in the shared data yet.
    /// </summary>
    protected override void SelectOperationalMode()
    {
        if (SharedData.CoordinateSystemStrategySelectionStep == null)
        {
            throw new ArgumentNullException(nameof(SharedData.CoordinateSystemStrategySelectionStep));
        }

        IStereoCoordinateSystemStrategyVm selected;
        // A selection equal to its type's default value maps to the manual strategy, and any other
        // value maps to the grid strategy.
        if (SharedData.CoordinateSystemStrategySelectionStep.SelectedStrategy == default)
        {
            selected = _manualVm;
        }
        else
        {
            selected = _gridVm;
        }
        SelectedCoordinateSystemStrategyVm = selected;

    }

    /// <summary>
    /// SelectOperationalMode must already have set a strategy, and the camera selection step must
    /// be registered, or this throws before anything is subscribed.
    /// </summary>
    protected override async Task OnActivateAsync(bool initialize)
    {
        if (SelectedCoordinateSystemStrategyVm == null)
        {
            throw new ArgumentNullException(nameof(SelectedCoordinateSystemStrategyVm));
        }
        if (SharedData.CameraSelectionStep == null)
        {
            throw new ArgumentNullException(nameof(SharedData.CameraSelectionStep));
        }

        try
        {
            // Only the first activation loads cameras and initializes the strategy; later
            // activations just reactivate the child view models.
            if (initialize)
            {
                //load ids from camera selection
                var selectedPairs = SharedData.CameraSelectionStep.SelectedPairInfo;
                if (selectedPairs == null)
                {
                    throw new InvalidOperationException("Cameras must be selected.");
                }
                CameraControlViewModel.SetAvailableCameras(selectedPairs);
                
                // ConfigureAwait(true) resumes on the UI context, because the following steps
                // touch bound view models.
                await SelectedCoordinateSystemStrategyVm.InitializeAsync(SharedData).ConfigureAwait(true);
            }
            await ActivatableViewModels.ActivateAllNullableAsync().ConfigureAwait(true);
        }
        finally
        {
            SelectedCoordinateSystemStrategyVm.ErrorsChanged += OnSelectedCoordinateSystemVmErrorsChanged;
            EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(_uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
            // Clears any earlier refresh failure, so image updates resume after reactivation.
            _loopErrorOccurred = false;
        }
    }

    protected override async Task OnDeactivateAsync(bool commit)
    {
        if (SelectedCoordinateSystemStrategyVm == null)
        {
            throw new ArgumentNullException(nameof(SelectedCoordinateSystemStrategyVm));
        }
        if (commit)
        {
            await SelectedCoordinateSystemStrategyVm.CommitAsync().ConfigureAwait(true);
        }
        // Removes exactly what OnActivateAsync added, before the child view models are
        // deactivated.
        WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(_uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
        EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
        SelectedCoordinateSystemStrategyVm.ErrorsChanged -= OnSelectedCoordinateSystemVmErrorsChanged;
        await ActivatableViewModels.DeactivateAllNullableAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Collects the distinct camera ids across all selected pairs. For example, pairs yielding [A,
    /// B] and [B, C] give [A, B, C]. It throws when the selection is missing or empty.
    /// </summary>
    protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
    {
        if (SharedData.CameraSelectionStep == null)
        {
            throw new ArgumentNullException(nameof(SharedData.CameraSelectionStep));
        }

        if (SharedData.CameraSelectionStep.SelectedPairInfo == null)
        {
            throw new InvalidOperationException("Camera pairs must be specified at this point.");
        }
        if (SharedData.CameraSelectionStep.SelectedPairInfo.Count == 0)
        {
            throw new InvalidOperationException("At least one camera pair must be selected.");

        }
        var ids = SharedData.CameraSelectionStep.SelectedPairInfo
                .SelectMany(o => o.GetCameraIds())
                .Distinct()
                .ToList();
        return Task.FromResult<IReadOnlyList<string>>(ids);
    }

    protected override string GetValidationErrors()
    {
        if (SelectedCoordinateSystemStrategyVm == null)
        {
            throw new ArgumentNullException(nameof(SelectedCoordinateSystemStrategyVm));
        }

        return SelectedCoordinateSystemStrategyVm.GetValidationErrors();
    }

    /// <summary>
    /// Dismissing the message queue re-enables the image refresh that a failed tick stopped.
    /// </summary>
    private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification notification)
    {
        _loopErrorOccurred = false;
    }
    private void OnSelectedCoordinateSystemVmErrorsChanged(object? sender, string errorMessage)
    {
        ErrorMessage = errorMessage;
    }
    /// <summary>
    /// Skips work while the step is not ready, after a failure, or when the strategy has no canvas.
    /// The deferral stays open until the awaited refresh completes.
    /// </summary>
    private async void UiTimerOnTick(object? sender, UiUpdateTimerEventArgs e)
    {
        if (!IsReady
            || _loopErrorOccurred
            || SelectedCoordinateSystemStrategyVm?.ImageCanvas == null)
        {
            return;
        }

        using (e.GetDeferral())
        {
            try
            {
                await SelectedCoordinateSystemStrategyVm.RefreshShownImagesAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                EventNotifier.Publish(new UiUpdateErrorNotification($"{MideNia.Common.Resources.Strings.UpdateImagesFailed} {ex.Message}"));
                Log.Error("Failed to update images.", ex);
                _loopErrorOccurred = true;
            }
        }
    }
    public override void Cleanup()
    {
        CameraControlViewModel.Cleanup();
        SelectedCoordinateSystemStrategyVm?.Cleanup();
        // Clearing the strategy raises its change notifications. Until SelectOperationalMode runs
        // again, activation and validation throw.
        SelectedCoordinateSystemStrategyVm = null;       
    }
}
