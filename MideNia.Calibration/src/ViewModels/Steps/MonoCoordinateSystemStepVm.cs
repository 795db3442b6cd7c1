/*
 * Runs the coordinate-system page of the 2D calibration wizard. It picks a grid-detection or
 * manual-marker strategy from the choice made on the strategy selection page, and hands that
 * strategy the collections it fills for the canvas. On each UI timer tick it streams the latest
 * camera images onto the canvas. An initializing activation reads the unit name, the modification
 * flag and the selected cameras from SharedData, sizes the canvas from each camera's maximum
 * resolution, initializes the strategy and loads any original coordinate system. Every activation
 * then subscribes to the timer, notifications and strategy events, and deactivation removes them.
 * CalibrationStrategy must be set by SelectOperationalMode before activation, deactivation or
 * GetComputedCalibrations, which throw without it.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Common;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using CoordinateSystemViewModel = MideNia.Common.Canvas.ViewModels.Probes.Common.CoordinateSystemViewModel;
using MideNia.Common.Options;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// Represents a view model for the 2D calibration wizard page for coordinate system definition or modification.
    /// </summary>
    public class MonoCoordinateSystemStepVm : StepperWizardPageViewModel<SharedCalibration2dWizardData>, IMonoCoordinateSystemStepVm
    {
        /// <summary>
        /// Drives UiTimerOnTick; the handler is attached through WeakEventManager on activation and
        /// removed on deactivation.
        /// </summary>
        private readonly IUiUpdateTimer _uiTimer;
        /// <summary>
        /// Only one of the two injected strategies becomes CalibrationStrategy, chosen in
        /// SelectOperationalMode.
        /// </summary>
        private readonly IMonoCoordinateSystemStrategyVm _gridCoordinateSystemStrategyVm;
        private readonly IMonoCoordinateSystemStrategyVm _manualCoordinateSystemStrategyVm;
        /// <summary>
        /// Saves the images from the next successful tick after RequestSaveVisibleImages.
        /// </summary>
        private readonly IDebugImagesStorageService _visibleImagesStorageService;
        /// <summary>
        /// Filled by the grid strategy, together with _detectedCoordinateSystems, which both
        /// receive at initialization; the view sees them only through the read-only wrappers built
        /// in the constructor.
        /// </summary>
        private readonly ObservableCollection<ICalibrationGridViewModel> _detectedCalibGrids = [];
        private readonly ObservableCollection<ICoordinateSystemViewModel> _detectedCoordinateSystems = [];
        /// <summary>
        /// Filled by the manual strategy, together with _inputCoordinateLines, both passed to it at
        /// initialization.
        /// </summary>
        private readonly ObservableCollection<IPerspectiveRectangleViewModel> _perspectiveRectangles = [];
        private readonly ObservableCollection<ICoordinateSystemViewModel> _inputCoordinateLines = [];
        /// <summary>
        /// Filled only by RefreshOriginalCoordinateSystem, and only when an existing calibration is
        /// being modified.
        /// </summary>
        private readonly ObservableCollection<ICoordinateSystemViewModel> _originalCoordinateLines = [];
        /// <summary>
        /// One size per selected camera, in selection order, taken from each camera's maximum
        /// resolution. Cleanup sets it to null, which is why SetCanvas checks it before use.
        /// </summary>
        private IReadOnlyList<Size2I> _aoiSizes = new List<Size2I>();
        /// <summary>
        /// Set when a tick fails, which makes later ticks return early. It is cleared when the
        /// message queue is dismissed or the page is activated again, so one failure is reported
        /// once rather than on every render tick.
        /// </summary>
        private bool _loopErrorOccurred;
        /// <summary>
        /// One-shot flag, set by RequestSaveVisibleImages and consumed by the next tick that
        /// receives images.
        /// </summary>
        private bool _isSaveVisibleImagesRequested;

        #region Bindable Properties

        /// <summary>
        /// Starts from the dialog service's open state and then follows
        /// PossibleAirspaceProblemNotification, so the canvas is hidden while a modal dialog is
        /// open.
        /// </summary>
        private bool _isCanvasHidden;
        /// <summary>
        /// Gets or sets a value indicating whether the canvas is hidden
        /// </summary>
        public bool IsCanvasHidden
        {
            get => _isCanvasHidden;
            private set
            {
                // The equality check keeps PropertyChanged from firing when the value does not
                // change; the other setters here follow the same pattern.
                if (_isCanvasHidden == value) return;

                _isCanvasHidden = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only when RefreshOriginalCoordinateSystem loaded at least one original line.
        /// </summary>
        private bool _isOriginalCoordinateSystemAvailable;
        /// <summary>
        /// Gets a value indicating whether original coordinate system is available
        /// </summary>
        public bool IsOriginalCoordinateSystemAvailable
        {
            get => _isOriginalCoordinateSystemAvailable;
            private set
            {
                if (_isOriginalCoordinateSystemAvailable == value) return;

                _isOriginalCoordinateSystemAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reset to true by every refresh of the original coordinate system, so the original lines
        /// show again after a reload.
        /// </summary>
        private bool _isOriginalCoordinateSystemVisible;
        /// <summary>
        /// Gets or sets a value indicating whether original coordinate system is visible
        /// </summary>
        public bool IsOriginalCoordinateSystemVisible
        {
            get => _isOriginalCoordinateSystemVisible;
            set
            {
                if (_isOriginalCoordinateSystemVisible == value) return;

                _isOriginalCoordinateSystemVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Copied from SharedData on an initializing activation and reset to false by Cleanup. It
        /// also decides whether the original coordinate system is queried at all.
        /// </summary>
        private bool _isModificationOfExisting;
        /// <summary>
        /// Gets a value indicating whether any calibration is being modified
        /// </summary>
        public bool IsModificationOfExisting
        {
            get => _isModificationOfExisting;
            private set
            {
                if (_isModificationOfExisting == value) return;

                _isModificationOfExisting = value;
                OnPropertyChanged();
            }
        }

        private string? _lengthUnitName;
        /// <summary>
        /// Gets the length unit name (for example 'mm')
        /// </summary>
        public string? LengthUnitName
        {
            get => _lengthUnitName;
            private set
            {
                // Compared ordinally, so names that differ only in case still raise a change.
                if (string.Equals(_lengthUnitName, value, StringComparison.Ordinal)) return;

                _lengthUnitName = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Abstract Class Overrides

        /// <summary>
        /// Unlike the strategy selection page, which returns false for both, this page returns true
        /// for the AOI reset and discard confirmation flags that the base page reads.
        /// </summary>
        protected override bool IsResetAoiRequired => true;

        protected override bool ConfirmDiscard => true;

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

        #endregion

        #region Dependencies

        public IDeviceControlViewModel DeviceControlViewModel { get; }
        public ICameraControlViewModel CameraControlViewModel { get; }

        /// <summary>
        /// Builds a new array on every read. It includes CalibrationStrategy, which may be null, so
        /// activation and deactivation use the nullable-aware helpers.
        /// </summary>
        private IReadOnlyList<Common.Controls.ViewModel.IActivatableViewModel> ActivatableViewModels => new Common.Controls.ViewModel.IActivatableViewModel[]
        {
            DeviceControlViewModel,
            CameraControlViewModel,
            CalibrationStrategy,
        };

        private IMonoCoordinateSystemStrategyVm? _calibrationStrategy;
        /// <summary>
        /// Gets the coordinate system calibration strategy
        /// </summary>
        public IMonoCoordinateSystemStrategyVm? CalibrationStrategy
        {
            get => _calibrationStrategy;
            private set
            {
                if (Equals(_calibrationStrategy, value)) return;

                _calibrationStrategy = value;
                // ActivatableViewModels contains the strategy, so bindings to it are notified as
                // well.
                OnPropertyChanged(nameof(ActivatableViewModels)); // depends on CalibrationStrategy
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigned only through SetCanvas and may still be null when the page activates; callers
        /// use null-conditional access, and ticks are skipped until it is set.
        /// </summary>
        private IImageCanvasView? _imageCanvas;
        /// <summary>
        /// Gets the image canvas control
        /// </summary>
        public IImageCanvasView? ImageCanvas
        {
            get => _imageCanvas;
            private set
            {
                if (Equals(_imageCanvas, value)) return;

                _imageCanvas = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Collections

        /// <summary>
        /// Gets the currently detected calib grids (if any, otherwise empty)
        /// </summary>
        public ReadOnlyObservableCollection<ICalibrationGridViewModel> DetectedCalibGrids { get; }

        /// <summary>
        /// Gets the currently detected coordinate systems (if any, otherwise empty)
        /// </summary>
        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> DetectedCoordinateSystems { get; }

        /// <summary>
        /// Gets the currently defined perspective rectangles (if any, otherwise empty)
        /// </summary>
        public ReadOnlyObservableCollection<IPerspectiveRectangleViewModel> PerspectiveRectangles { get; }

        /// <summary>
        /// Gets the currently defined input lines (if any, otherwise empty)
        /// </summary>
        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> InputCoordinateLines { get; }

        /// <summary>
        /// Gets the currently available original coordinate system (if any, otherwise empty)
        /// </summary>
        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> OriginalCoordinateLines { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="MonoCoordinateSystemStepVm"/>
        /// </summary>
        public MonoCoordinateSystemStepVm(
            IDialogService dialogService,
            IMediator mediator,
            IUiUpdateTimer uiTimer,
            IDeviceControlViewModel deviceControlViewModel,
            ICameraControlViewModel cameraControlViewModel,
            MonoGridCoordinateSystemStrategyVm gridCoordinateSystemStrategyVm,
            MonoManualCoordinateSystemStrategyVm manualCoordinateSystemStrategyVm,
            IDebugImagesStorageService visibleImagesStorageService,
            StepperWizardSharedDataLocator dataLocator)
            : base(dataLocator, dialogService, mediator)
        {
            _uiTimer = uiTimer;
            _gridCoordinateSystemStrategyVm = gridCoordinateSystemStrategyVm;
            _manualCoordinateSystemStrategyVm = manualCoordinateSystemStrategyVm;
            _visibleImagesStorageService = visibleImagesStorageService;

            DeviceControlViewModel = deviceControlViewModel;
            // Configures the shared device and camera controls for this page: synchronization
            // control is offered and AOI selection is hidden.
            DeviceControlViewModel.IsSynchronizationControlAvailable = true;

            CameraControlViewModel = cameraControlViewModel;
            CameraControlViewModel.IsAoiSelectionVisible = false;

            // Registers this page in the shared wizard data so that other steps can reach it.
            SharedData.CoordinateSystemStep = this;

            DetectedCalibGrids = new ReadOnlyObservableCollection<ICalibrationGridViewModel>(_detectedCalibGrids);
            DetectedCoordinateSystems = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_detectedCoordinateSystems);
            PerspectiveRectangles = new ReadOnlyObservableCollection<IPerspectiveRectangleViewModel>(_perspectiveRectangles);
            InputCoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_inputCoordinateLines);
            OriginalCoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_originalCoordinateLines);

            // The initial hidden state comes from whether a dialog is already open, before any
            // airspace notification arrives.
            IsCanvasHidden = dialogService.IsDialogOpen;
            // Subscribed in the constructor rather than in OnActivateAsync, so it is not tied to
            // activation.
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(OnPossibleAirspaceProblemNotification);
        }

        #endregion

        /// <summary>
        /// Selects the calibration strategy according to the strategy chosen in the strategy selection step
        /// </summary>
        protected override void SelectOperationalMode()
        {
            if (SharedData.CoordinateSystemStrategySelectionStep == null)
                throw new InvalidOperationException("Logic error - CoordinateSystemStrategyStep is not set.");

            // GridPosition.NoGrid in the selection step means manual markers; any other position
            // selects grid detection.
            CalibrationStrategy = SharedData.CoordinateSystemStrategySelectionStep.SelectedStrategy == GridPosition.NoGrid ?
                _manualCoordinateSystemStrategyVm :
                _gridCoordinateSystemStrategyVm;
        }

        /// <inheritdoc />
        protected override async Task OnActivateAsync(bool initialize)
        {
            if (CalibrationStrategy == null)
                throw new InvalidOperationException("Logic error - Calibration strategy is not set.");

            if (SharedData.CameraSelectionStep == null)
                throw new InvalidOperationException("Logic error - CameraSelectionStep is not set.");

            try
            {
                // Shared data, camera sizes, strategy state and original lines are loaded only on
                // an initializing activation; a plain re-activation only reactivates the child
                // view models and resubscribes.
                if (initialize)
                {
                    LengthUnitName = SharedData.UnitName;
                    IsModificationOfExisting = SharedData.IsModificationOfExisting;

                    var cameras = SharedData.CameraSelectionStep.GetSelectedCameras();
                    // For example, two selected cameras with maximum resolutions 1920x1080 and
                    // 2448x2048 give two sizes in that order, one canvas image each.
                    _aoiSizes = cameras.Select(c => c.MaxResolutionPx).ToList();

                    // The canvas may not be set yet; SetCanvas applies _aoiSizes when it arrives.
                    ImageCanvas?.InitializeImages(_aoiSizes);
                    CameraControlViewModel.SetAvailableCameras(cameras);

                    // Each strategy receives the backing collections it populates, so its results
                    // appear in this page's read-only collections.
                    if (CalibrationStrategy is MonoGridCoordinateSystemStrategyVm gridStrategy)
                        await gridStrategy.OnInitializeAsync(SharedData, _detectedCalibGrids, _detectedCoordinateSystems);
                    else if (CalibrationStrategy is MonoManualCoordinateSystemStrategyVm manualStrategy)
                        await manualStrategy.OnInitializeAsync(SharedData, _perspectiveRectangles, _inputCoordinateLines);
                    else
                        throw new InvalidOperationException("Logic error - unknown calibration strategy type.");

                    // The first load uses the strategy's GridDistanceToReferencePlane; later grid
                    // offset changes reload with the new offset through OnGridOffsetChanged.
                    await RefreshOriginalCoordinateSystem(CalibrationStrategy.GridDistanceToReferencePlane);
                }

                await ActivatableViewModels.ActivateAllNullableAsync();
            }
            finally
            {
                // Runs even when initialization or activation throws, so the page ends up
                // subscribed as after success and OnDeactivateAsync removes the same handlers.
                EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
                // The WeakEventManager subscription does not let the timer keep this page alive
                // through a strong event reference.
                WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(_uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
                CalibrationStrategy.ErrorsChanged += CalibrationStrategyOnErrorsChanged;

                switch (CalibrationStrategy)
                {
                    case MonoGridCoordinateSystemStrategyVm gridStrategy:
                        // An exception thrown inside this finally replaces any exception already
                        // propagating from the try block.
                        if (gridStrategy.SelectedGridPosition == null)
                            throw new InvalidOperationException("Logic error - SelectedGridPosition is not set.");

                        gridStrategy.SelectedGridPosition.GridOffsetChanged += OnGridOffsetChanged;
                        break;
                    case MonoManualCoordinateSystemStrategyVm manualStrategy:
                        manualStrategy.MarkersChanged += CalibrationStrategyOnMarkersChanged;
                        break;
                }

                // Clears any earlier loop error so that image updates resume on each activation.
                _loopErrorOccurred = false;
            }
        }

        /// <inheritdoc />
        protected override async Task OnDeactivateAsync(bool commit)
        {
            if (CalibrationStrategy == null)
                throw new InvalidOperationException("Logic error - Calibration strategy is not set.");

            try
            {
                // Only the manual strategy has a commit step; a committing deactivation with the
                // grid strategy just deactivates the child view models.
                if (commit)
                {
                    if (CalibrationStrategy is MonoManualCoordinateSystemStrategyVm manual)
                        await manual.OnCommitAsync();
                }

                await ActivatableViewModels.DeactivateAllNullableAsync();
            }
            finally
            {
                // Removes each handler added in OnActivateAsync. It runs even when commit or
                // deactivation throws.
                CalibrationStrategy.ErrorsChanged -= CalibrationStrategyOnErrorsChanged;

                switch (CalibrationStrategy)
                {
                    case MonoGridCoordinateSystemStrategyVm gridStrategy:
                        if (gridStrategy.SelectedGridPosition == null)
                            throw new InvalidOperationException("Logic error - SelectedGridPosition is not set.");

                        gridStrategy.SelectedGridPosition.GridOffsetChanged -= OnGridOffsetChanged;
                        break;
                    case MonoManualCoordinateSystemStrategyVm manualStrategy:
                        manualStrategy.MarkersChanged -= CalibrationStrategyOnMarkersChanged;
                        break;
                }

                WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(_uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
                EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
            }
        }

        /// <inheritdoc />
        protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            // With no camera selection step, no cameras are requested and an empty list is
            // returned.
            if (SharedData.CameraSelectionStep == null)
                return Task.FromResult<IReadOnlyList<string>>(Array.Empty<string>());

            var requestedCameraIds = SharedData.CameraSelectionStep.GetSelectedCameras().Select(cam => cam.CameraId) .ToArray();

            return Task.FromResult<IReadOnlyList<string>>(requestedCameraIds);
        }

        /// <inheritdoc />
        protected override string? GetValidationErrors()
        {
            // Null when no strategy is selected, which the base page may read as no errors.
            return CalibrationStrategy?.GetValidationErrors();
        }

        /// <summary>
        /// Cleanups the page view model
        /// </summary>
        public override void Cleanup()
        {
            // The strategy cleans up its own state before the reference is dropped, because it is
            // no longer reachable afterwards.
            CalibrationStrategy?.Cleanup();
            CalibrationStrategy = null;
            LengthUnitName = null;
            _detectedCalibGrids.Clear();
            _detectedCoordinateSystems.Clear();
            _perspectiveRectangles.Clear();
            _inputCoordinateLines.Clear();
            _originalCoordinateLines.Clear();
            // With _aoiSizes null, SetCanvas skips canvas initialization until the next
            // initializing activation sets the sizes again.
            _aoiSizes = null!;
            IsModificationOfExisting = false;

            // An empty size list clears all canvas images before the toolbar is reset.
            ImageCanvas?.InitializeImages(Array.Empty<Size2I>());
            ImageCanvas?.ResetToolbarToDefault();
        }

        /// <summary>
        /// Requests saving of visible images when the update is done.
        /// </summary>
        public void RequestSaveVisibleImages()
        {
            _isSaveVisibleImagesRequested = true;
        }

        /// <summary>
        /// Sets the image canvas control
        /// </summary>
        public void SetCanvas(IImageCanvasView imageCanvas)
        {
            // Throws on null, so ImageCanvas is never set back to null through this method.
            ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));

            // Applies sizes already known from an earlier activation when the canvas arrives late.
            if (_aoiSizes != null)
                ImageCanvas.InitializeImages(_aoiSizes);
        }

        /// <summary>
        /// Gets computed calibrations data per camera 
        /// </summary>
        public IReadOnlyList<IComputedCalibration2D> GetComputedCalibrations()
        {
            if (CalibrationStrategy == null)
                throw new InvalidOperationException("Logic error - Calibration strategy is not set.");

            if (SharedData.CameraSelectionStep == null)
                throw new InvalidOperationException("Logic error - Camera selection step is not set.");

            // Any non-empty validation text blocks the computation; for example, a strategy
            // reporting missing markers makes this throw instead of returning partial
            // calibrations.
            var validationErrors = GetValidationErrors();

            if (!string.IsNullOrEmpty(validationErrors))
                throw new InvalidOperationException("Validation errors are present.");

            return CalibrationStrategy.GetComputedCalibrations();
        }

        /// <summary>
        /// Refreshes the original coordinate system if such exists
        /// </summary>
        private async Task RefreshOriginalCoordinateSystem(double gridDistance)
        {
            // Cleared first, so when no existing calibration is being modified the collection
            // stays empty and availability becomes false.
            _originalCoordinateLines.Clear();

            if (IsModificationOfExisting)
            {
                // The distance is cast to decimal for the query and combined with the calibration
                // id from shared data.
                var query = new GetCoordinateSystems2dForFile(SharedData.CalibrationId, (decimal)gridDistance, null);
                List<CoordinateSystemPointsDto> originalLines = await Mediator.Send(query);

                // The list index is kept as each view model's index even when null entries are
                // skipped; for example, entries [a, null, c] give view models with indices 0 and
                // 2.
                for (var index = 0; index < originalLines.Count; index++)
                {
                    var originalLine = originalLines[index];

                    if (originalLine == null)
                        continue;

                    _originalCoordinateLines.Add(new CoordinateSystemViewModel(originalLine, index));
                }
            }

            IsOriginalCoordinateSystemAvailable = _originalCoordinateLines.Count > 0;
            // Each refresh makes the original lines visible again, even if the user had hidden
            // them.
            IsOriginalCoordinateSystemVisible = true;
        }

        /// <summary>
        /// Called when the grid offset has changed
        /// </summary>
        private void OnGridOffsetChanged(object? sender, EventArgs e)
        {
            // Subscribed only while the grid strategy is active, so any other strategy here
            // throws.
            if (CalibrationStrategy is not MonoGridCoordinateSystemStrategyVm strategy)
                throw new InvalidOperationException("Logic error - Calibration strategy is not set.");

            if (strategy.SelectedGridPosition == null)
                throw new InvalidOperationException("Logic error - SelectedGridPosition is not set.");

            double gridOffset = strategy.SelectedGridPosition.GetGridOffset();

            // Not awaited; WithLogger logs any failure of the reload, so the event handler returns
            // at once.
            RefreshOriginalCoordinateSystem(gridOffset).WithLogger(Log);
        }

        /// <summary>
        /// Dismisses the last notified error
        /// </summary>
        private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification notification)
        {
            // This event plays role in UI loop error reporting

            _loopErrorOccurred = false;
        }

        /// <summary>
        /// Updates the IsCanvasHidden property
        /// </summary>
        private void OnPossibleAirspaceProblemNotification(PossibleAirspaceProblemNotification ntx)
        {
            // Hides the canvas while any modal dialog is open and shows it again when none is.
            IsCanvasHidden = ntx.AnyModalDialogOpen;
        }

        /// <summary>
        /// Called each time the UI timer ticks (== to render tick)
        /// </summary>
        private async void UiTimerOnTick(object? sender, UiUpdateTimerEventArgs args)
        {
            // The handler is async void, so every exception is caught here; otherwise it would
            // escape to the timer's caller.
            try
            {
                // Each early return skips this tick only; a later tick tries again once the page
                // is ready, the canvas is set and the loop error is cleared.
                if (!IsReady || _loopErrorOccurred || ImageCanvas == null)
                    return;    // ^^^ Do not launch new request until previous finished
                               // Skip updates if a page is not ready yet
                               // Skip updates if error occurred while handling previous update message

                using (args.GetDeferral())
                {
                    // The image set is disposed when the deferral block ends, after the canvas
                    // update and any save.
                    using var images = await Mediator.Send(new GetLastCameraImages(), CancellationToken.None);
              
                    // A null result skips this tick without counting as an error.
                    if (images == null)
                        return;

                    // One image per camera, handed to the canvas in the order the query returned
                    // them.
                    var imageBs = images.Select(img => img.Image).ToArray();

                    ImageCanvas.UpdateImages(imageBs);

                    if (_isSaveVisibleImagesRequested)
                    {
                        // The flag is cleared before the save is awaited, so a request arriving
                        // during the save is kept for a later tick.
                        _isSaveVisibleImagesRequested = false;
                        await _visibleImagesStorageService.SaveImagesAsync(imageBs);
                    }
                }
            }
            catch (Exception ex)
            {
                // Publishes one UI error and logs it. Setting _loopErrorOccurred then stops
                // updates until the message queue is dismissed, so the error is not repeated on
                // every tick.
                EventNotifier.Publish(new UiUpdateErrorNotification($"{Common.Resources.Strings.UpdateImagesFailed} {ex.Message}"));
                Log.Error("Failed to update images.", ex);

                _loopErrorOccurred = true;
            }
        }

        /// <summary>
        /// Called when errors are changed on the coordinate system detection step
        /// </summary>
        private void CalibrationStrategyOnErrorsChanged(object? sender, string? errorMessage)
        {
            // Forwards the strategy's current error text, or null, to the page's ErrorMessage.
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Called when markers count changes
        /// </summary>
        private void CalibrationStrategyOnMarkersChanged(object? sender, EventArgs e)
        {
            // Redraws the canvas so that added or removed manual markers appear at once.
            ImageCanvas?.RefreshCanvas();
        }
    }
}
