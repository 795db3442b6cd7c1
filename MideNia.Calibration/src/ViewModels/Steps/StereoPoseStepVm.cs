/*
 * Runs the stereo pose calibration step of a wizard by handing the work to one of three strategy
 * view models, chosen from the primary and secondary choices of an earlier strategy-selection
 * step. SelectOperationalMode must pick the strategy before OnActivateAsync runs, or activation
 * throws. On the first activation it loads a camera model for each camera of each selected pair
 * and reuses one model for a camera that appears in several pairs. It then reads the global
 * default settings and initializes the strategy. While the step is active, each UI timer tick
 * refreshes the strategy's images, and a failed refresh pauses the refreshes until the message
 * queue is dismissed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Options;
using MideNia.Common.Resources;
using MideNia.Common.Wizard;
using Utils.Wpf.Ui.Dialogs;
using MideNia.Common.Devices;
using MediatR;
using Prism.Events;

namespace MideNia.Calibration.ViewModels.Steps
{
    public class StereoPoseStepVm : StepperWizardPageViewModel<SharedStereoCalibrationWizardData>, IStereoPoseStepVm
    {
        private readonly IStereoPoseCalibrationGridSingleStrategyVm _calibrationGridSingleVm;
        private readonly IStereoPoseCalibrationGridMultiStrategyVm _calibrationGridMultiVm;
        private readonly IStereoPoseMatchingPointsStrategyVm _matchingPointsVm;
        private readonly IUiUpdateTimer _uiTimer;
        private IStereoPoseStrategyVm? _selectedStereoPoseStrategyVm;
        /// <summary>
        /// Set when a tick's refresh returns false or throws, and it stops later ticks from
        /// refreshing. It is cleared only by a message-queue dismissal or by the next activation.
        /// </summary>
        private bool _loopErrorOccurred;

        public StereoPoseStepVm(
            IStereoPoseCalibrationGridSingleStrategyVm calibrationGridSingleVm,
            IStereoPoseCalibrationGridMultiStrategyVm calibrationGridMultiVm,
            IStereoPoseMatchingPointsStrategyVm matchingPointsVm,
            StepperWizardSharedDataLocator dataLocator,
            IDialogService dialogService,
            IMediator mediator,
            IUiUpdateTimer uiTimer,
            ICameraControlViewModel cameraControlViewModel,
            IDeviceControlViewModel deviceControlViewModel)
            : base(dataLocator, dialogService, mediator)
        {
            _calibrationGridSingleVm = calibrationGridSingleVm;
            _calibrationGridMultiVm = calibrationGridMultiVm;
            _matchingPointsVm = matchingPointsVm;
            _uiTimer = uiTimer;

            CameraControlViewModel = cameraControlViewModel;
            CameraControlViewModel.IsAoiSelectionVisible = false;

            DeviceControlViewModel = deviceControlViewModel;
            // The synchronization control is shown to match
            // RequiredSynchronizationStatus.RequiresEnabled, which this step declares below.
            DeviceControlViewModel.IsSynchronizationControlAvailable = true;

            // Puts this instance into the shared wizard data so that code holding SharedData can
            // reach the poses and estimates it exposes.
            SharedData.StereoPoseStep = this;
        }
        
        public IStereoPoseStrategyVm? SelectedStereoPoseStrategyVm
        {
            get => _selectedStereoPoseStrategyVm;
            private set
            {
                // Setting the same strategy again raises no notifications. A new strategy raises
                // change events for every property below that is derived from it.
                if (Equals(_selectedStereoPoseStrategyVm, value))
                {
                    return;
                }

                _selectedStereoPoseStrategyVm = value;
                OnPropertyChanged(nameof(ConfirmDiscard));
                OnPropertyChanged(nameof(SmallTopPanelVm));
                OnPropertyChanged(nameof(ActivatableViewModels));
                OnPropertyChanged(nameof(ComputedStereoPoses));
                OnPropertyChanged(nameof(CanvasRotation));
                OnPropertyChanged(nameof(GridUnitDistance));
                OnPropertyChanged(nameof(CorrespondenceFinderOptions));
                OnPropertyChanged(nameof(SelectedStereoPoseStrategyVm));
            }
        }

        protected override bool ConfirmDiscard => SelectedStereoPoseStrategyVm?.ConfirmDiscard == true;

        protected override bool IsResetAoiRequired => true;

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus =>
            RequiredSynchronizationStatus.RequiresEnabled;

        public ICameraControlViewModel CameraControlViewModel { get; }
        
        public IDeviceControlViewModel DeviceControlViewModel { get; }

        public IStereoPoseStrategySmallTopPanelVm? SmallTopPanelVm => SelectedStereoPoseStrategyVm as IStereoPoseStrategySmallTopPanelVm;
        
        /// <summary>
        /// A new array is built on each read. Its strategy entry is null before selection or after
        /// Cleanup, which is why callers use the Nullable activate and deactivate helpers.
        /// </summary>
        private IReadOnlyList<IActivatableViewModel> ActivatableViewModels =>
            new IActivatableViewModel[] { CameraControlViewModel, DeviceControlViewModel, SelectedStereoPoseStrategyVm };

        /// <summary>
        /// This throws instead of returning null when no strategy is selected, for example after
        /// Cleanup has cleared it.
        /// </summary>
        public IReadOnlyList<IComputedCalibration3D> ComputedStereoPoses =>
	        SelectedStereoPoseStrategyVm?.ComputedStereoPoses ??
	        throw new ArgumentNullException(nameof(SelectedStereoPoseStrategyVm));
        
        /// <summary>
        /// The explicit cast expects every strategy to be an IImageCanvasViewModel. An
        /// ArgumentNullException is thrown when no strategy is selected or it has no canvas.
        /// </summary>
        public ImageCanvasRotationDto CanvasRotation => ((IImageCanvasViewModel?)SelectedStereoPoseStrategyVm)?.ImageCanvas?.CanvasRotation ??
                                                        throw new ArgumentNullException(nameof(SelectedStereoPoseStrategyVm));

        /// <summary>
        /// This is null unless the selected strategy is a calibration-grid strategy, single or
        /// multi.
        /// </summary>
        public double? GridUnitDistance => (SelectedStereoPoseStrategyVm as IStereoPoseCalibrationGridStrategyVm)?.GridUnitDistance;
        /// <summary>
        /// This is null unless the selected strategy is the matching-points strategy.
        /// </summary>
        public CorrespondenceFinderOptions? CorrespondenceFinderOptions => ((ICorrespondenceFinderOptionsOwner?)(SelectedStereoPoseStrategyVm as IStereoPoseMatchingPointsStrategyVm))?.CorrespondenceFinderOptions;

        public IReadOnlyList<IStereoEstimates>? GetStereoEstimates()
        {
            // Only the matching-points strategy supplies estimates, so the grid strategies yield
            // null here.
            return (SelectedStereoPoseStrategyVm as IStereoPoseMatchingPointsStrategyVm)?.GetStereoEstimates();
        }

        protected override void SelectOperationalMode()
        {
            if (SharedData.StereoPoseStrategySelectionStep == null)
            {
	            throw new ArgumentNullException(nameof(SharedData.StereoPoseStrategySelectionStep));
            }

            // HighPrecisionCalibration with CalibrationGrid gives the multi-grid strategy, and
            // with MatchingPoints it gives the matching-points strategy. SingleGridPosition gives
            // the single-grid strategy, ignoring the secondary choice. Any other value throws.
            SelectedStereoPoseStrategyVm = SharedData.StereoPoseStrategySelectionStep.SelectedStrategyPrimary switch
            {
	            StereoPose3dCalibrationStrategyPrimary.HighPrecisionCalibration =>
		            SharedData.StereoPoseStrategySelectionStep.SelectedStrategySecondary switch
		            {
			            StereoPose3dCalibrationStrategySecondary.CalibrationGrid => _calibrationGridMultiVm,
			            StereoPose3dCalibrationStrategySecondary.MatchingPoints => _matchingPointsVm,
			            _ => throw new ArgumentOutOfRangeException(nameof(SharedData.StereoPoseStrategySelectionStep.SelectedStrategyPrimary))
		            },
	            StereoPose3dCalibrationStrategyPrimary.SingleGridPosition => _calibrationGridSingleVm,
	            _ => throw new ArgumentOutOfRangeException(nameof(SharedData.StereoPoseStrategySelectionStep.SelectedStrategyPrimary))
            };
        }

        protected override async Task OnActivateAsync(bool initialize)
        {
	        if (SelectedStereoPoseStrategyVm == null)
	        {
		        throw new ArgumentNullException(nameof(SelectedStereoPoseStrategyVm));
	        }

	        if (SharedData.CameraSelectionStep == null)
	        {
		        throw new ArgumentNullException(nameof(SharedData.CameraSelectionStep));
	        }

	        if (SharedData.StereoPoseStrategySelectionStep == null)
	        {
		        throw new ArgumentNullException(nameof(SharedData.StereoPoseStrategySelectionStep));
	        }

	        try
	        {
		        // Camera models, settings and strategy initialization are handled only on the
		        // initializing activation. Later activations go straight to activating the child
		        // view models.
		        if (initialize)
		        {
			        var selectedPairs = SharedData.CameraSelectionStep.SelectedPairInfo;
			        if (selectedPairs == null)
			        {
				        throw new InvalidOperationException("Cameras must be selected.");
			        }

			        CameraControlViewModel.SetAvailableCameras(selectedPairs);
			        (IComputedCameraModel cameraModel0, IComputedCameraModel cameraModel1)[]? cameraModels = null;
			        // The multi-grid strategy gets no camera models, and cameraModels stays null
			        // for it. The other strategies get one model tuple per pair.
			        if (SelectedStereoPoseStrategyVm is not StereoPoseCalibrationGridMultiStrategyVm)
			        {
				        var associatedCameraModelDtos = SharedData.CameraSelectionStep.GetAssociatedCameraModels();
				        cameraModels = new (IComputedCameraModel cameraModel0, IComputedCameraModel cameraModel1)[associatedCameraModelDtos.Count];
				        // Both lists are indexed by pair, so the associated model list must line
				        // up one-to-one with selectedPairs.
				        for (var i = 0; i < selectedPairs.Count; i++)
				        {
					        var cameraIds = selectedPairs[i].GetCameraIds();
					        // Only the pairs before i are passed, so a camera already seen reuses
					        // that pair's model. For example, with pairs (A,B) and (B,C), at i = 1
					        // camera B is found as the second camera of pair 0, and
					        // cameraModels[0].cameraModel1 is returned without a repository query.
					        var previousSelectedPairs = selectedPairs.Take(i).ToList();
					        var previousCameraModelDtos = associatedCameraModelDtos.Take(i).ToList();
					        var previousCameraModels = cameraModels.Take(i).ToList();
					        var cameraModel0 = await GetOrReuseCameraModel(associatedCameraModelDtos[i].modelForCamera0,
						        cameraIds[0], previousSelectedPairs, previousCameraModelDtos, previousCameraModels);
					        var cameraModel1 = await GetOrReuseCameraModel(associatedCameraModelDtos[i].modelForCamera1,
						        cameraIds[1], previousSelectedPairs, previousCameraModelDtos, previousCameraModels);
					        cameraModels[i] = (cameraModel0, cameraModel1);
				        }
			        }

			        var globalSettings = await Mediator.Send(new GetGlobalCalibrationSettings());
			        var settings = globalSettings.DefaultSettings;
			        // The default grid settings take the unit name chosen earlier in the wizard
			        // before they reach the strategy.
			        settings.GridInfo.UnitName = SharedData.UnitName;
			        // A calibration id is passed only when an existing calibration is being
			        // modified, and null otherwise.
			        var modifiedCalibrationId = SharedData.IsModificationOfExisting ? SharedData.CalibrationId : null;
			        await SelectedStereoPoseStrategyVm.InitializeAsync(selectedPairs, cameraModels,
				        settings, modifiedCalibrationId);
		        }

		        await ActivatableViewModels.ActivateAllNullableAsync();
	        }
	        finally
	        {
		        // These subscriptions sit in finally, so they happen even if initialization
		        // throws. OnDeactivateAsync removes them all.
		        SelectedStereoPoseStrategyVm.ErrorMessageRequested += OnSelectedStereoPoseVmErrorMessageRequested;
		        EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
		        WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(
			        _uiTimer, nameof(IUiUpdateTimer.Tick),
			        UiTimerOnTick);
		        // Clearing the flag lets the refresh loop run again on every new activation, even
		        // after an earlier failure.
		        _loopErrorOccurred = false;
	        }
        }

        private async Task<IComputedCameraModel> GetOrReuseCameraModel(CameraModelDto cameraModelDto, string cameraId,
	        IReadOnlyList<StereoCameraInfoDto> previousSelectedPairs,
	        IReadOnlyList<(CameraModelDto modelForCamera0, CameraModelDto modelForCamera1)> previousCameraModelDtos,
	        IReadOnlyList<(IComputedCameraModel cameraModel0, IComputedCameraModel cameraModel1)> previousCameraModels)
        {
	        // Earlier pairs are scanned in order, and the first pair that contains the camera
	        // decides the result. A matching model Id and Source returns the existing instance,
	        // and a mismatch throws. A camera not found in any earlier pair falls through to a
	        // repository query.
	        for (var i = 0; i < previousSelectedPairs.Count; i++)
	        {
		        var cameraIds = previousSelectedPairs[i].GetCameraIds();
		        if (cameraIds[0] == cameraId)
		        {
			        var prevCameraModelDto = previousCameraModelDtos[i].modelForCamera0;
			        if (prevCameraModelDto.Id == cameraModelDto.Id &&
			            prevCameraModelDto.Source == cameraModelDto.Source)
			        {
				        return previousCameraModels[i].cameraModel0;
			        }

			        throw new InvalidOperationException("Logic error - a camera shared among " +
			                                            "different stereo pairs does not use the same camera model.");
		        }

		        if (cameraIds[1] == cameraId)
		        {
			        var prevCameraModelDto = previousCameraModelDtos[i].modelForCamera1;
			        if (prevCameraModelDto.Id == cameraModelDto.Id &&
			            prevCameraModelDto.Source == cameraModelDto.Source)
			        {
				        return previousCameraModels[i].cameraModel1;
			        }

			        throw new InvalidOperationException("Logic error - a camera shared among " +
			                                            "different stereo pairs does not use the same camera model.");
		        }
	        }

	        var query = new GetCameraModelFromRepository(cameraModelDto.Id, cameraId, cameraModelDto.Source);
	        return await Mediator.Send(query);
        }

        protected override async Task OnDeactivateAsync(bool commit)
        {
	        if (SelectedStereoPoseStrategyVm == null)
	        {
		        throw new ArgumentNullException(nameof(SelectedStereoPoseStrategyVm));
	        }

	        // The strategy commits only when the wizard asks for it. The subscriptions and child
	        // view models are released in either case.
	        if (commit)
	        {
		        await SelectedStereoPoseStrategyVm.CommitAsync();
	        }

	        // This removes the handler added during activation. Without it the timer would keep
	        // refreshing images for an inactive step.
	        WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(
		        _uiTimer, nameof(IUiUpdateTimer.Tick),
		        UiTimerOnTick);

	        EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
	        SelectedStereoPoseStrategyVm.ErrorMessageRequested -= OnSelectedStereoPoseVmErrorMessageRequested;

	        await ActivatableViewModels.DeactivateAllNullableAsync();
        }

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

	        // Camera ids from all pairs are flattened and de-duplicated in first-seen order. For
	        // example, pairs (A,B) and (B,C) give A, B, C.
	        return Task.FromResult<IReadOnlyList<string>>(SharedData.CameraSelectionStep.SelectedPairInfo
		        .SelectMany(o => o.GetCameraIds()).Distinct().ToList());
        }

        protected override string? GetValidationErrors()
        {
	        if (SelectedStereoPoseStrategyVm == null)
	        {
		        throw new ArgumentNullException(nameof(SelectedStereoPoseStrategyVm));
	        }

	        // Validation is entirely up to the selected strategy.
	        return SelectedStereoPoseStrategyVm.GetValidationErrors();
        }

        private void OnSelectedStereoPoseVmErrorMessageRequested(object? sender, ErrorMessageRequestedEventArgs e)
        {
	        // Error messages raised by the strategy are shown through this step's ErrorMessage.
	        ErrorMessage = e.ErrorMessage;
        }

        private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification notification)
        {
            // Dismissing the messages clears the failure flag, so the next tick tries to refresh
            // images again.
            _loopErrorOccurred = false;
        }

        /// <summary>
        /// This is an async void event handler, so any exception must be caught here. Otherwise it
        /// would escape to the synchronization context instead of a caller.
        /// </summary>
        private async void UiTimerOnTick(object? sender, UiUpdateTimerEventArgs args)
        {
	        try
	        {
		        // The tick is skipped while the step is not ready, after an unacknowledged
		        // failure, or when the strategy has no canvas to draw on.
		        if (!IsReady || _loopErrorOccurred || ((IImageCanvasViewModel?)SelectedStereoPoseStrategyVm)?.ImageCanvas == null)
		        {
			        return;
		        }

		        // The deferral is held until the awaited refresh completes, so the timer sees the
		        // tick as still in progress.
		        using (args.GetDeferral())
		        {
			        bool success =
				        await SelectedStereoPoseStrategyVm.RefreshShownImagesAsync(args.IsNewSecond);
			        // A false result stops further refreshes the same way an exception does, until
			        // the message queue is dismissed.
			        _loopErrorOccurred = !success;
		        }
	        }
	        catch (Exception exc)
	        {
		        // The failure is reported to the UI, logged, and the loop is paused, instead of a
		        // new error being raised on every following tick.
		        EventNotifier.Publish(new UiUpdateErrorNotification(
			        $"{Strings.UpdateImagesFailed} {exc.Message}"));
		        Log.Error("Failed to update images.", exc);
		        _loopErrorOccurred = true;
	        }
        }

        public override void Cleanup()
        {
	        CameraControlViewModel.Cleanup();
	        ((IWizardStepVm?)SelectedStereoPoseStrategyVm)?.Cleanup();
	        // Clearing the strategy raises change notifications for all dependent properties.
	        // After that, ComputedStereoPoses and CanvasRotation throw until a strategy is
	        // selected again.
	        SelectedStereoPoseStrategyVm = null;
        }
    }
}
