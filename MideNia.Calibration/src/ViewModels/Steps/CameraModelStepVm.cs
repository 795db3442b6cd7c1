/*
 * Runs one wizard step that collects calibration-grid detections from the single camera chosen in
 * the camera selection step, then computes a camera model from them. Each UI timer tick fetches
 * the latest camera image and shows it on the canvas. While detection is in progress, a tick also
 * starts a background grid detection, but only when no detection is running and no valid result is
 * being held. Each detection is evaluated against the previous frame and the grids already
 * accepted, and valid grids are kept with their X/Y rotation angles to drive the progress values.
 * Finish waits for the running detection, computes the model on a worker thread when more than two
 * grids were accepted, and shows per-image errors in the graph; Clip recomputes from only the
 * grids left visible in the graph. Activation subscribes the tick and graph handlers, and
 * deactivation removes them after the running detection task completes.
 */
using System;
using GalriNor.Types.Grid;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.DataTypes;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using Prism.Commands;
using Nito.Mvvm;
using WpfCanvas.Overlays.Markers.ViewModels;
using MediatR;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Interfaces.Dialogs;
using System.Windows;
using Colors = MideNia.Common.Resources.Colors;

namespace MideNia.Calibration.ViewModels.Steps
{
    // ReSharper disable once InconsistentNaming
    public class CameraModelStepVm : StepperWizardPageViewModel<SharedCameraModelWizardData>,
        ICameraModelStepVm
    {
        /// <summary>
        /// Starting limit for accepted reprojection error; Cleanup restores it, and
        /// GetEvaluationParameters converts it to double for the validity check.
        /// </summary>
        private const decimal DefaultMaxReprojectionErrorPx = 5.0m;

        /// <summary>
        /// One-shot delay after which the held best validity falls back to Unknown. Ticks start no
        /// new detection while a Valid result is held, so this also spaces accepted grids at least
        /// this far apart.
        /// </summary>
        private const double DetectionValidityRetentionTimeMs = 3000;
        /// <summary>
        /// One-shot delay, started by the start command, after which the step shows the "unable to
        /// detect grid" error unless a detection ranked above not-detected stops the timer first.
        /// </summary>
        private const double DetectionFailureWarningTimeMs = 30000;
        /// <summary>
        /// Used twice: the validity evaluation receives it as its minimum rotation change, and
        /// AddDetectedAngleIfUnique treats angles within this many degrees of a stored one as the
        /// same position.
        /// </summary>
        private const double MinRotationDeltaDeg = 5;
        /// <summary>
        /// Number of distinct angles per axis at which the matching progress value reaches 100.
        /// </summary>
        private const int MaxNumberOfRotationPositionsNeeded = 8;

        /// <summary>
        /// Passed unchanged into every validity evaluation.
        /// </summary>
        private const bool AcceptFastMovement = false;

        /// <summary>
        /// Child view models that are activated and deactivated together with this step.
        /// </summary>
        private readonly IReadOnlyList<IActivatableViewModel> _activatableViewModels;
        /// <summary>
        /// Distinct X angles of accepted grids; any two stored values differ by more than
        /// MinRotationDeltaDeg.
        /// </summary>
        private readonly List<double> _detectedXAngles = new();
        private readonly List<double> _detectedYAngles = new();
        /// <summary>
        /// Accepted grids in detection order. Its indices match the graph's bars and the selection
        /// flags given to ComputeCalibration.
        /// </summary>
        private readonly List<DetectedGridDto> _detectedGridDtos = new();
        /// <summary>
        /// Grid overlay items for the canvas. Every path that adds an item clears the collection
        /// first, so it holds at most one grid.
        /// </summary>
        private readonly ObservableCollection<ICalibrationGridViewModel> _detectedCalibGridVms = new();
        /// <summary>
        /// Runs only as long as the step keeps a valid result in view; see
        /// DetectionValidityRetentionTimeMs.
        /// </summary>
        private readonly System.Timers.Timer _detectionValidityRetentionTimer;
        private readonly System.Timers.Timer _detectionFailureWarningTimer;
        private readonly IUiUpdateTimer _uiTimer;
        private readonly IGridDetectionService _gridDetectionService;
        private readonly ICameraModelImageStorageService _imageStorageService;
        private readonly ICameraModelCalibrationService _calibrationService;

        /// <summary>
        /// Starts completed, so the first tick may launch a detection and deactivation or Finish
        /// can await it without waiting.
        /// </summary>
        private NotifyTask _detectGridTask = NotifyTask.Create(Task.CompletedTask);
        private CalibrationSettingsDto? _calibrationSettings;
        /// <summary>
        /// Result of the previous detection of any validity, including null. The next evaluation
        /// compares against it.
        /// </summary>
        private DetectedGridDto? _lastDetectedGridDto;
        private IComputedCameraModel? _computedModel;
        /// <summary>
        /// Taken from the selected camera's maximum resolution during initializing activation;
        /// detection and computation throw while it is unset.
        /// </summary>
        private Size2I? _cameraImageSize;
        /// <summary>
        /// Once set by a tick failure, it makes later ticks return early until the message queue is
        /// dismissed or the step is activated again.
        /// </summary>
        private bool _loopErrorOccurred;
        /// <summary>
        /// One-shot request; the next tick that gets past its early checks consumes it and saves
        /// the displayed images.
        /// </summary>
        private bool _isSaveVisibleImagesRequested;

        private bool _isDebugModeActive;
        private IReadOnlyList<Rectangle2I>? _alignmentGrids;
        private bool _isDetectionInProgress;
        private bool _isCanvasHidden;
        private bool _isGraphExpanded;
        /// <summary>
        /// Best validity seen since the retention timer last reset it. Changes go through the
        /// property so every dependent binding is notified.
        /// </summary>
        private DetectedGridValidityType _bestRecentDetectionValidity;
        private string? _lastKnownRotationInfo;
        private double _currentMaxDetectedRmsErrorPx;
        private decimal _maxReprojectionErrorPx = DefaultMaxReprojectionErrorPx;
        private ImageDecimationType _decimationType;
        private IImageCanvasView? _imageCanvas;

        /// <summary>
        /// Graph of per-image reprojection errors. Its bars index into _detectedGridDtos, and its
        /// visibility flags drive the clip command.
        /// </summary>
        public DetectionResultsGraphVm DetectionResultsGraphVm { get; } = new();

        protected override bool ConfirmDiscard { get; } = true;
        protected override bool IsResetAoiRequired { get; } = true;

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus { get; } =
            RequiredSynchronizationStatus.RequiresDisabled;

        public CameraModelStepVm(IMediator mediator, 
            IUiUpdateTimer uiTimer, Utils.Wpf.Ui.Dialogs.IDialogService dialogService, 
            IDeviceControlViewModel deviceControlViewModel, ICameraControlViewModel cameraControlViewModel,
            IGridDetectionService gridDetectionService, 
            ICameraModelImageStorageService imageStorageService,
            ICameraModelCalibrationService calibrationService, 
            StepperWizardSharedDataLocator dataLocator) : base(dataLocator, dialogService, mediator)
        {
            _uiTimer = uiTimer;
            _gridDetectionService = gridDetectionService;
            _imageStorageService = imageStorageService;
            _calibrationService = calibrationService;

            DeviceControlViewModel = deviceControlViewModel;
            // The device and camera view models are configured here and then activated and
            // deactivated through _activatableViewModels.
            DeviceControlViewModel.IsSynchronizationControlAvailable = true;
            CameraControlViewModel = cameraControlViewModel;
            CameraControlViewModel.IsAoiSelectionVisible = false;

            _activatableViewModels = new List<IActivatableViewModel>()
            {
                CameraControlViewModel,
                DeviceControlViewModel,
            };
            
            // Read-only wrapper over the overlay collection, so bindings can observe it but only
            // this class can change it.
            DetectedCalibGrids = new ReadOnlyObservableCollection<ICalibrationGridViewModel>(_detectedCalibGridVms);
            // Collects the outline of each accepted grid on the camera image.
            CameraDetectedGridHull = new DetectedGridHullsViewModel(Colors.DetectedHullsPrimaryColor);
            
            // AutoReset is false, so each Start produces a single Elapsed event.
            _detectionValidityRetentionTimer = new System.Timers.Timer(DetectionValidityRetentionTimeMs)
            {
                AutoReset = false,
            };

            _detectionValidityRetentionTimer.Elapsed += (s, e) =>
            {
                // Returning to Unknown lets the next tick start a detection again once a Valid
                // result has been held.
                BestRecentDetectionValidity = DetectedGridValidityType.Unknown;
            };
            
            _detectionFailureWarningTimer = new System.Timers.Timer(DetectionFailureWarningTimeMs)
            {
                AutoReset = false,
            };

            _detectionFailureWarningTimer.Elapsed += (s, e) =>
            {
                ErrorMessage = MideNia.Calibration.Resources.Strings.UnableToDetectGrid;
            };

            // Each command starts its async handler without awaiting it; WithLogger sends failures
            // to the log.
            StartDetectionCommand = new DelegateCommand(() => { OnStartDetectionCommandAsync().WithLogger(Log); });
            FinishDetectionCommand = new DelegateCommand(() => { OnFinishDetectionCommandAsync().WithLogger(Log); });
            // Clip is enabled only while a model exists. ObservesProperty re-queries that
            // condition whenever RmsReprojectionErrorPx change is raised, which the code does
            // after every change of _computedModel.
            ClipImagesCommand = new DelegateCommand(() => { OnClipImagesCommandAsync().WithLogger(Log); },
                () => RmsReprojectionErrorPx != null).ObservesProperty(() => RmsReprojectionErrorPx);
            
            // Registers this step in the shared wizard data.
            SharedData.CameraModelStep = this;
            // The canvas starts hidden if a dialog is already open.
            // OnPossibleAirspaceProblemNotification keeps this state updated afterwards.
            IsCanvasHidden = dialogService.IsDialogOpen;
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(OnPossibleAirspaceProblemNotification);
        }

        public ICameraControlViewModel CameraControlViewModel { get; }

        public IDeviceControlViewModel DeviceControlViewModel { get; }

        public DetectedGridHullsViewModel CameraDetectedGridHull { get; }

        public ReadOnlyObservableCollection<ICalibrationGridViewModel> DetectedCalibGrids { get; }

        public bool IsDebugModeActive
        {
            get => _isDebugModeActive;
            set
            {
                if (_isDebugModeActive == value)
                {
                    return;
                }

                _isDebugModeActive = value;
                OnPropertyChanged(nameof(IsDebugModeActive));
            }
        }

        public IReadOnlyList<Rectangle2I>? AlignmentGrids
        {
            get => _alignmentGrids;
            set
            {
                if (Equals(_alignmentGrids, value))
                {
                    return;
                }

                _alignmentGrids = value;
                OnPropertyChanged(nameof(AlignmentGrids));
            }
        }

        /// <summary>
        /// Throws until Finish or Clip has stored a model. Start, Cleanup and initializing
        /// activation all set it back to null.
        /// </summary>
        public IComputedCameraModel GetCameraModel()
        {
            return _computedModel ?? throw new InvalidOperationException("Camera model is not computed.");
        }

        public bool IsDetectionInProgress
        {
            get => _isDetectionInProgress;
            private set
            {
                if (_isDetectionInProgress == value)
                {
                    return;
                }

                _isDetectionInProgress = value;
                OnPropertyChanged(nameof(IsDetectionInProgress));
            }
        }

        public bool IsCanvasHidden
        {
            get => _isCanvasHidden;
            private set
            {
                if (_isCanvasHidden == value)
                {
                    return;
                }

                _isCanvasHidden = value;
                OnPropertyChanged(nameof(IsCanvasHidden));
            }
        }

        public bool IsGraphExpanded
        {
            get => _isGraphExpanded;
            set
            {
                if (_isGraphExpanded == value)
                {
                    return;
                }

                _isGraphExpanded = value;
                OnPropertyChanged(nameof(IsGraphExpanded));
            }
        }

        public bool HasAnyDetectedGrid => DetectedGridPositionCount > 0;
        
        /// <summary>
        /// Requires at least three accepted grids, the same minimum the clip command enforces on
        /// visible bars.
        /// </summary>
        public bool HasEnoughDetectedGrids => _detectedGridDtos.Count > 2;
        public bool RotationXProgressFull => RotationXProgressValue >= 100;
        public bool RotationYProgressFull => RotationYProgressValue >= 100;

        /// <summary>
        /// True only while the held best validity says the reprojection error was too high.
        /// ReprojectionErrorHint then switches to showing the measured error.
        /// </summary>
        public bool IsGridDetectedWithTooHighReprojectionError =>
            BestRecentDetectionValidity == DetectedGridValidityType.InvalidReprojectionErrorTooHigh;

        public bool HasDetectionErrorMessage => !string.IsNullOrEmpty(DetectionErrorMessage);

        public string? LastKnownRotationInfo
        {
            get => _lastKnownRotationInfo;
            private set
            {
                if (string.Equals(_lastKnownRotationInfo, value, StringComparison.Ordinal))
                {
                    return;
                }

                _lastKnownRotationInfo = value;
                OnPropertyChanged(nameof(LastKnownRotationInfo));
            }
        }

        /// <summary>
        /// Example: with the error flag set and a current error of 6.237, the hint reads the
        /// CurrentError text followed by "= 6.24px".
        /// </summary>
        public string ReprojectionErrorHint => IsGridDetectedWithTooHighReprojectionError
            ? $"{Strings.CurrentError} = {CurrentMaxDetectedRmsErrorPx:F2}px"
            : Strings.MaxReProjectionError;

        /// <summary>
        /// Only the blurry, error-too-high and already-detected states produce a message; every
        /// other known state yields null, and an unknown enum value throws.
        /// </summary>
        public string? DetectionErrorMessage =>
            BestRecentDetectionValidity switch
            {
                DetectedGridValidityType.Unknown => null,
                DetectedGridValidityType.InvalidNotDetected => null,
                DetectedGridValidityType.InvalidIdenticalToLast => null,
                DetectedGridValidityType.InvalidMovesTooFast => null,
                DetectedGridValidityType.InvalidCameraModelNotComputed => Strings.DetectionErrorTooBlurry,
                DetectedGridValidityType.InvalidReprojectionErrorTooHigh => Strings.DetectionErrorPxTooHigh,
                DetectedGridValidityType.InvalidTooSimilarToOtherDetected => Strings.DetectionErrorAlreadyDetected,
                DetectedGridValidityType.Valid => null,
                _ => throw new ArgumentOutOfRangeException(nameof(BestRecentDetectionValidity))
            };

        /// <summary>
        /// Example: 3 distinct Y angles give 3 / 8 × 100 = 37.5. Ten angles are capped at 8 and
        /// give 100.
        /// </summary>
        public double RotationYProgressValue => Math.Min(_detectedYAngles.Count, MaxNumberOfRotationPositionsNeeded) /
                                                (double)MaxNumberOfRotationPositionsNeeded * 100;

        public double RotationXProgressValue => Math.Min(_detectedXAngles.Count, MaxNumberOfRotationPositionsNeeded) /
                                                (double)MaxNumberOfRotationPositionsNeeded * 100;

        /// <summary>
        /// The hint text embeds this value, so the setter raises a change for ReprojectionErrorHint
        /// as well.
        /// </summary>
        public double CurrentMaxDetectedRmsErrorPx
        {
            get => _currentMaxDetectedRmsErrorPx;
            private set
            {
                if (_currentMaxDetectedRmsErrorPx == value)
                {
                    return;
                }

                _currentMaxDetectedRmsErrorPx = value;
                OnPropertyChanged(nameof(ReprojectionErrorHint));
                OnPropertyChanged(nameof(CurrentMaxDetectedRmsErrorPx));
            }
        }

        /// <summary>
        /// Null until a model is computed. Code that assigns _computedModel raises this name by
        /// hand, because the change does not pass through a setter.
        /// </summary>
        public double? RmsReprojectionErrorPx => _computedModel?.RmsReprojectionErrorPx;

        public decimal MaxReprojectionErrorPx
        {
            get => _maxReprojectionErrorPx;
            set
            {
                if (decimal.Equals(_maxReprojectionErrorPx, value))
                {
                    return;
                }

                _maxReprojectionErrorPx = value;
                OnPropertyChanged(nameof(MaxReprojectionErrorPx));
            }
        }

        /// <summary>
        /// Counts accepted grids only, not overlays or angles.
        /// </summary>
        public int DetectedGridPositionCount => _detectedGridDtos.Count;

        public ImageDecimationType DecimationType
        {
            get => _decimationType;
            set
            {
                if (_decimationType == value)
                {
                    return;
                }

                _decimationType = value;
                OnPropertyChanged(nameof(DecimationType));
            }
        }

        /// <summary>
        /// The same validity mapping as DetectionErrorMessage, expressed as the indicator colour;
        /// unknown enum values throw.
        /// </summary>
        public Brush GridDetectionValidityBrush => BestRecentDetectionValidity switch
        {
            DetectedGridValidityType.Unknown => Colors.NoDetectionBrush,
            DetectedGridValidityType.InvalidNotDetected => Colors.NoDetectionBrush,
            DetectedGridValidityType.InvalidIdenticalToLast => Colors.NoDetectionBrush,
            DetectedGridValidityType.InvalidMovesTooFast => Colors.InvalidDetectionBrush,
            DetectedGridValidityType.InvalidCameraModelNotComputed => Colors.InvalidDetectionBrush,
            DetectedGridValidityType.InvalidReprojectionErrorTooHigh => Colors.InvalidDetectionBrush,
            DetectedGridValidityType.InvalidTooSimilarToOtherDetected => Colors.SimilarDetectionBrush,
            DetectedGridValidityType.Valid => Colors.ValidDetectionBrush,
            _ => throw new ArgumentOutOfRangeException(nameof(BestRecentDetectionValidity))
        };

        public IImageCanvasView? ImageCanvas
        {
            get => _imageCanvas;
            private set
            {
                if (Equals(_imageCanvas, value))
                {
                    return;
                }

                _imageCanvas = value;
                OnPropertyChanged(nameof(ImageCanvas));
            }
        }

        public DelegateCommand StartDetectionCommand { get; }

        public DelegateCommand FinishDetectionCommand { get; }

        public DelegateCommand ClipImagesCommand { get; }

        /// <summary>
        /// Private, but the setter raises change events for every public property derived from it.
        /// </summary>
        private DetectedGridValidityType BestRecentDetectionValidity
        {
            get => _bestRecentDetectionValidity;
            set
            {
                if (_bestRecentDetectionValidity == value)
                {
                    return;
                }

                _bestRecentDetectionValidity = value;
                OnPropertyChanged(nameof(IsGridDetectedWithTooHighReprojectionError));
                OnPropertyChanged(nameof(ReprojectionErrorHint));
                OnPropertyChanged(nameof(DetectionErrorMessage));
                OnPropertyChanged(nameof(HasDetectionErrorMessage));
                OnPropertyChanged(nameof(GridDetectionValidityBrush));
                OnPropertyChanged(nameof(BestRecentDetectionValidity));
            }
        }

        /// <inheritdoc />
        public void RequestSaveVisibleImages()
        {
            // Only sets a flag; the actual saving happens in UiTimerOnTick.
            _isSaveVisibleImagesRequested = true;
        }

        /// <inheritdoc />
        public void SetCanvas(IImageCanvasView imageCanvas)
        {
            // If activation already knew the image size before the canvas arrived, the canvas is
            // sized here; otherwise activation sizes it.
            ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));

            if (_cameraImageSize.HasValue)
            {
                ImageCanvas.InitializeImages(new List<Size2I> { _cameraImageSize.Value });
            }
        }

        /// <summary>
        /// Returns the step to its initial state: it stops both timers, clears the accepted grids
        /// and the model, and empties the canvas, overlays and angle lists.
        /// </summary>
        public override void Cleanup()
        {
            DetectionResultsGraphVm.ClearErrors();
            _computedModel = null;

            _calibrationSettings = null;
            _lastDetectedGridDto = null;
            _detectedGridDtos.Clear();
            DecimationType = ImageDecimationType.OneToOne;
            IsDetectionInProgress = false;
            IsGraphExpanded = false;
            MaxReprojectionErrorPx = DefaultMaxReprojectionErrorPx;
            BestRecentDetectionValidity = DetectedGridValidityType.Unknown;
            _detectionValidityRetentionTimer.Stop();
            _detectionFailureWarningTimer.Stop();

            ImageCanvas?.InitializeImages(Array.Empty<Size2I>());
            ImageCanvas?.ResetToolbarToDefault();
            OnPropertyChanged(nameof(RmsReprojectionErrorPx));

            ClearAllDetectedGridInfo();
        }

        /// <summary>
        /// Needs the camera selection step in shared data and throws before activating anything if
        /// it is absent.
        /// </summary>
        protected override async Task OnActivateAsync(bool initialize)
        {
            if (SharedData.CameraSelectionStep == null)
            {
                throw new InvalidOperationException("Camera selection step is not set.");
            }

            var selectedCameraInfo = SharedData.CameraSelectionStep.GetSelectedCameraInfo();

            try
            {   _loopErrorOccurred = false;
                await _activatableViewModels.ActivateAllAsync().ConfigureAwait(true);

                // Settings, image size and the camera list are reloaded only on initializing
                // activation; a plain reactivation keeps the collected state.
                if (initialize)
                {
                    var globalSettings =
                        await Mediator.Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);
                    AlignmentGrids = null;
                    _computedModel = null;
                    _calibrationSettings = globalSettings.DefaultSettings;
                    // The enum's numeric value is taken as the integer decimation factor;
                    // GetGridInfo casts it back the same way.
                    DecimationType =
                        (ImageDecimationType)_calibrationSettings.GridInfo.ResolutionDecimationFactor;
                    _cameraImageSize = selectedCameraInfo.MaxResolutionPx;

                    // If the canvas is not set yet, SetCanvas applies this size when the canvas
                    // arrives.
                    ImageCanvas?.InitializeImages(new List<Size2I> { _cameraImageSize.Value });

                    CameraControlViewModel.SetAvailableCameras(new[] { selectedCameraInfo });
                }
            }
            finally
            {
                // The subscriptions are made in finally, so they exist even if activation throws;
                // OnDeactivateAsync removes the same three.
                EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
                DetectionResultsGraphVm.GridErrorBarSelected += DetectionResultsGraphVmOnGridErrorBarSelected;
                // The weak handler means the timer does not keep this view model alive through the
                // subscription.
                WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(_uiTimer,
                    nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
            }
        }

        protected override async Task OnDeactivateAsync(bool commit)
        {
            try
            {
                await _activatableViewModels.DeactivateAllAsync().ConfigureAwait(true);
                // Waits for any running detection, so none keeps writing step state after
                // deactivation.
                await _detectGridTask.TaskCompleted.ConfigureAwait(true);
            }
            finally
            {
                WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(_uiTimer,
                    nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
                DetectionResultsGraphVm.GridErrorBarSelected -= DetectionResultsGraphVmOnGridErrorBarSelected;
                EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
            }
        }

        /// <summary>
        /// The step requests only the selected camera, returned as a single-element list.
        /// </summary>
        protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            if (SharedData.CameraSelectionStep == null)
            {
                throw new InvalidOperationException("Camera selection step is not set.");
            }

            var selectedCameraInfo = SharedData.CameraSelectionStep.GetSelectedCameraInfo();
            return Task.FromResult<IReadOnlyList<string>>(new[] { selectedCameraInfo.CameraId });
        }

        /// <summary>
        /// Leaving the step is blocked while detection is running, and otherwise allowed only once
        /// a model has been computed.
        /// </summary>
        protected override string? GetValidationErrors()
        {
            if (IsDetectionInProgress)
            {
                return Strings.CannotProceedDetectionInProgress;
            }

            if (_computedModel != null)
            {
                return null;
            }

            return Strings.CameraModelNotComputedMsg;
        }

        private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification notification)
        {
            // Dismissing the error messages lets ticks resume after a failure.
            _loopErrorOccurred = false;
        }

        private void OnPossibleAirspaceProblemNotification(PossibleAirspaceProblemNotification ntx)
        {
            IsCanvasHidden = ntx.AnyModalDialogOpen;
        }

        /// <summary>
        /// If a model already exists, the user must confirm discarding it; a negative answer leaves
        /// everything unchanged.
        /// </summary>
        private async Task OnStartDetectionCommandAsync()
        {
            if (_computedModel != null)
            {
                var result = await DialogService.ShowQuestion(Strings.CameraModelAlreadyComputed,
                    Strings.CameraModelAlreadyComputedQuestion);

                if (result.IsNegative())
                {
                    return;
                }

                DetectionResultsGraphVm.ClearErrors();
                _computedModel = null;
                OnPropertyChanged(nameof(RmsReprojectionErrorPx));
            }

            // Clears the stored images before the accepted-grid list, so that images and grid list
            // restart together.
            await _imageStorageService.ClearImagesAsync();
            _detectedGridDtos.Clear();
            // Starts the 30-second countdown to the "unable to detect" error.
            _detectionFailureWarningTimer.Start();
            ErrorMessage = null;
            IsDetectionInProgress = true;
            IsGraphExpanded = false;
            // The list was cleared directly, so the count-based properties are raised by hand.
            OnPropertyChanged(nameof(DetectedGridPositionCount));
            OnPropertyChanged(nameof(HasAnyDetectedGrid));
            OnPropertyChanged(nameof(HasEnoughDetectedGrids));
        }
        

        /// <summary>
        /// Throws if the canvas is missing, because the canvas is refreshed at the end.
        /// </summary>
        private async Task OnFinishDetectionCommandAsync()
        {
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }
            
            ErrorMessage = null;
            // Clearing the in-progress flag first stops ticks from launching new detections. The
            // await below then lets the last running detection finish before the list is read.
            IsDetectionInProgress = false;
            BestRecentDetectionValidity = DetectedGridValidityType.Unknown;
            LastKnownRotationInfo = null;
            
            _detectionValidityRetentionTimer.Stop();
            _detectionFailureWarningTimer.Stop();
            await _detectGridTask.TaskCompleted.ConfigureAwait(true);
            
            try
            {
                if (HasEnoughDetectedGrids)
                {
                    using var progressIndicator = DialogService.ShowProgressDialog(Strings.Computing);

                    // The first computation uses every accepted grid.
                    var gridSelectionFlags = Enumerable.Repeat(true, _detectedGridDtos.Count).ToArray();
                    // Runs off the UI thread. ComputeCalibration reads the step's fields there,
                    // which is why detection is stopped and awaited before this call.
                    _computedModel = await Task.Run(() => ComputeCalibration(gridSelectionFlags));

                    if (_computedModel == null)
                    {
                        throw new InvalidOperationException("Logic error - calibration is not computed.");
                    }

                    if (_computedModel.ImageReprojectionErrorsPx == null)
                    {
                        throw new InvalidOperationException(
                            "Logic error - calibration is computed, but no image reprojection errors are provided.");
                    }

                    // One bar is shown per image plus the overall RMS value, and the graph is
                    // expanded so the user sees them.
                    DetectionResultsGraphVm.DisplayErrors(_computedModel.ImageReprojectionErrorsPx,
                        _computedModel.RmsReprojectionErrorPx);

                    IsGraphExpanded = true;
                }
                else
                {
                    // With fewer than three grids no model is computed, and the graph is emptied.
                    DetectionResultsGraphVm.ClearErrors();
                }
            }
            catch (Exception ex)
            {
                // A computation failure is reported and logged. Execution then continues, so
                // overlays are cleared either way.
                await DialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error,
                    $"{Strings.ComputationFailed} {ex.Message}");
                Log.Error("Failed to compute camera model.", ex);
            }

            // Overlays, hulls and angles are cleared, but _detectedGridDtos is kept, because the
            // graph bars and the clip command still index into it.
            ClearAllDetectedGridInfo();
            ImageCanvas.RefreshCanvas();
            OnPropertyChanged(nameof(RmsReprojectionErrorPx));
        }

        private async Task OnClipImagesCommandAsync()
        {
            // One flag per graph bar. If the count differs from the accepted grids,
            // ComputeCalibration throws and the catch below reports it.
            var gridSelectionFlags = DetectionResultsGraphVm.GetVisibilityFlags();

            // Example: 5 bars with only 2 visible shows the warning and keeps the existing model.
            if (gridSelectionFlags.Count(item => item) < 3)
            {
                await DialogService.ShowInfo(MideNia.Common.Resources.Strings.Warning,
                    Strings.NotEnoughImagesWarning);
                return;
            }

            try
            {
                using var progressIndicator = DialogService.ShowProgressDialog(Strings.Computing);

                // If the computation throws, the assignment never happens and the previous model
                // remains.
                _computedModel = await Task.Run(() => ComputeCalibration(gridSelectionFlags));

                if (_computedModel == null)
                {
                    throw new InvalidOperationException("Logic error - calibration is not computed.");
                }

                if (_computedModel.ImageReprojectionErrorsPx == null)
                {
                    throw new InvalidOperationException(
                        "Logic error - calibration is computed, but no image reprojection errors are provided.");
                }

                // The graph is updated with the flags used, so hidden bars stay matched to the
                // excluded grids.
                DetectionResultsGraphVm.UpdateErrors(_computedModel.ImageReprojectionErrorsPx,
                    _computedModel.RmsReprojectionErrorPx, gridSelectionFlags);
            }
            catch (Exception ex)
            {
                var message = $"{Strings.ComputationFailed} {ex.Message}";
                await DialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, message);
                Log.Error("Failed to compute calibration.", ex);
            }

            OnPropertyChanged(nameof(RmsReprojectionErrorPx));
        }

        /// <summary>
        /// Resets only what is shown and the rotation progress; the accepted grids and the computed
        /// model are kept.
        /// </summary>
        private void ClearAllDetectedGridInfo()
        {
            _detectedCalibGridVms.Clear();
            CameraDetectedGridHull.Clear();
            _detectedXAngles.Clear();
            _detectedYAngles.Clear();
            _lastDetectedGridDto = null;

            OnPropertyChanged(nameof(RotationXProgressValue));
            OnPropertyChanged(nameof(RotationXProgressFull));
            OnPropertyChanged(nameof(RotationYProgressValue));
            OnPropertyChanged(nameof(RotationYProgressFull));
        }

        /// <summary>
        /// Runs on a worker thread. It checks that the image size, the settings and the camera
        /// selection step are set, and that there is one flag per accepted grid.
        /// </summary>
        private IComputedCameraModel ComputeCalibration(IReadOnlyList<bool> gridSelectionFlags)
        {
            if (!_cameraImageSize.HasValue)
            {
                throw new InvalidOperationException("Logic error - Camera image size is not set.");
            }

            if (_calibrationSettings == null)
            {
                throw new InvalidOperationException("Logic error - Calibration settings are not set.");
            }
            
            if (SharedData.CameraSelectionStep == null)
            {
                throw new InvalidOperationException("Logic error - Camera selection step is not set.");
            }

            if (gridSelectionFlags.Count != _detectedGridDtos.Count)
            {
                throw new InvalidOperationException(
                    "Logic error - grid selection flags count mismatch detected grid count.");
            }

            var gridInfo = GetGridInfo();
            var cameraInfo = SharedData.CameraSelectionStep.GetSelectedCameraInfo();
            // The indexed Where keeps the grids whose flag is true; flags [true, false, true]
            // select the first and third grids.
            var selectedDetectedGrids = _detectedGridDtos.Where((_, id) => gridSelectionFlags[id]).ToArray();
            
            return _calibrationService.Compute(selectedDetectedGrids, cameraInfo, gridInfo, 
                _cameraImageSize.Value, _calibrationSettings.UseComplexDistortions);
        }

        /// <summary>
        /// Per-tick loop: show the latest frame and, when allowed, start one background detection.
        /// Any exception sets the error latch and publishes a notification instead of escaping this
        /// async void handler.
        /// </summary>
        private async void UiTimerOnTick(object? sender, UiUpdateTimerEventArgs args)
        {
            try
            {
                // Returns early without fetching an image when the step is not ready, an earlier
                // error is latched, or the canvas or camera selection is missing.
                if (!IsReady || _loopErrorOccurred || ImageCanvas == null || SharedData.CameraSelectionStep == null)
                {
                    return;
                }

                // The deferral taken from the tick arguments is held until this handler returns,
                // including across its awaits.
                using var deferral = args.GetDeferral();
                var cameraInfo = SharedData.CameraSelectionStep.GetSelectedCameraInfo();

                // The image collection is disposed when the handler ends. The detection gets
                // images.Single().Retain() instead and disposes that through its own using block.
                using var images = await Mediator.Send(
                    new GetLastCameraImages(true, cameraInfo.CameraId));

                if (images == null)
                {
                    return;
                }

                if (images.Count != 1)
                {
                    throw new InvalidOperationException("Logic error - only one camera is expected.");
                }

                try
                {
                    // A new detection starts only while detection is in progress, the previous
                    // detection task has completed (so at most one runs at a time), and no Valid
                    // result is being held.
                    if (IsDetectionInProgress && _detectGridTask.IsCompleted &&
                        BestRecentDetectionValidity != DetectedGridValidityType.Valid)
                    {
                        // Invalid frames are saved only in debug mode, and only on ticks whose
                        // arguments report IsNewSecond.
                        var save = IsDebugModeActive && args.IsNewSecond;
                        // No needed to observe - we handle the error ourselves.
                        _detectGridTask = NotifyTask.Create(DetectGridAsync(images.Single().Retain(), save))
                            .WithLogger(Log);
                    }
                }
                catch (Exception ex)
                {
                    EventNotifier.Publish(new UiUpdateErrorNotification(Strings.FailedToDetectCalibrationGrids +
                                                                        " " + ex.Message));
                    Log.Error("Failed to detect calibration grids.", ex);
                    _loopErrorOccurred = true;
                }

                // Readiness is checked again because it may have changed during the image request.
                if (!IsReady)
                {
                    return;
                }

                var imagesOnly = images.Select(img => img.Image).ToArray();
                ImageCanvas.UpdateImages(imagesOnly);

                // The flag is cleared before saving, so a failed save is not retried on the next
                // tick.
                if (_isSaveVisibleImagesRequested)
                {
                    _isSaveVisibleImagesRequested = false;
                    await _imageStorageService.SaveDebugImagesAsync(imagesOnly);
                }
            }
            catch (Exception ex)
            {
                EventNotifier.Publish(new UiUpdateErrorNotification(
                    MideNia.Common.Resources.Strings.UpdateImagesFailed + " " + ex.Message));
                Log.Error("Failed to update images.", ex);
                _loopErrorOccurred = true;
            }
        }

        /// <summary>
        /// Evaluates one frame and updates the held validity, accepted grids, angles and overlay.
        /// Several of the steps below depend on their order.
        /// </summary>
        private async Task DetectGridAsync(CameraImageB cameraImage, bool saveInvalidImages)
        {
            // The retained image is disposed on every exit path, including the early return and
            // exceptions.
            using (cameraImage)
            {
                if (!_cameraImageSize.HasValue)
                {
                    throw new InvalidOperationException("Logic error - camera image size must be set.");
                }

                var gridInfo = GetGridInfo();
                // Item1 of the returned tuple is the detected grid, which may be null; the
                // evaluation and the null checks below handle that case.
                var detection = await _gridDetectionService.TryDetectAsync(cameraImage.Image, gridInfo, null, CancellationToken.None);
                var detectionResult = detection.Item1;
                // The evaluation must read _lastDetectedGridDto before the line below overwrites
                // it with this frame.
                var evaluationParams = GetEvaluationParameters(detectionResult, _cameraImageSize.Value);
                var validity = _gridDetectionService.EvaluateDetectedGridValidity(evaluationParams);
                // Saving happens before the identical-frame return below, so that frame is still
                // saved in debug mode.
                await SaveGridImage(cameraImage.Image, validity, saveInvalidImages);
                
                _lastDetectedGridDto = detectionResult;

                // The held validity and the current overlay are left untouched for this frame.
                if (validity == DetectedGridValidityType.InvalidIdenticalToLast)
                {
                    // Not considered meaningful input at all.
                    return;
                }

                // Any previous overlay is removed; it is redrawn below only if this frame
                // qualifies.
                _detectedCalibGridVms.Clear();

                // Validity is ranked by the enum's numeric order, higher counting as better.
                // Example: with InvalidNotDetected held, a Valid frame replaces it and restarts
                // the 3-second timer, while a worse frame never downgrades what is held.
                if (validity > BestRecentDetectionValidity)
                {
                    _detectionValidityRetentionTimer.Stop();
                    BestRecentDetectionValidity = validity;
                    LastKnownRotationInfo = null;
                    _detectionValidityRetentionTimer.Start();

                    // Any outcome ranked above not-detected cancels the pending failure warning.
                    if (validity > DetectedGridValidityType.InvalidNotDetected)
                    {
                        _detectionFailureWarningTimer.Stop();
                    }
                }

                // Shows this frame's average reprojection error, or 0 when no grid was found.
                CurrentMaxDetectedRmsErrorPx = detectionResult?.AvgReprojectionError ?? 0;

                // Only Valid detections are accepted into the list used for computation.
                if (detectionResult != null && validity == DetectedGridValidityType.Valid)
                {
                    _detectedGridDtos.Add(detectionResult);
                    OnPropertyChanged(nameof(DetectedGridPositionCount));
                    OnPropertyChanged(nameof(HasAnyDetectedGrid));
                    OnPropertyChanged(nameof(HasEnoughDetectedGrids));

                    // The outline of each accepted grid is added to the hull overlay.
                    CameraDetectedGridHull.AddDetectedGridHull(detectionResult, _cameraImageSize.Value);
                    OnPropertyChanged(nameof(CameraDetectedGridHull));

                    // An angle counts toward progress only if it lies more than
                    // MinRotationDeltaDeg from every stored angle on that axis.
                    if (detectionResult.AngleXDeg != null)
                    {
                        if (AddDetectedAngleIfUnique(detectionResult.AngleXDeg.Value, _detectedXAngles))
                        {
                            OnPropertyChanged(nameof(RotationXProgressValue));
                            OnPropertyChanged(nameof(RotationXProgressFull));
                        }
                    }

                    if (detectionResult.AngleYDeg != null)
                    {
                        if (AddDetectedAngleIfUnique(detectionResult.AngleYDeg.Value, _detectedYAngles))
                        {
                            OnPropertyChanged(nameof(RotationYProgressValue));
                            OnPropertyChanged(nameof(RotationYProgressFull));
                        }
                    }
                }

                // Rotation info is shown for any frame with both angles, even an invalid one.
                // Improving the held validity clears it first, so it reflects this frame.
                if (detectionResult is { AngleXDeg: not null, AngleYDeg: not null })
                {
                    LastKnownRotationInfo = $"(X = {detectionResult.AngleXDeg:F3}°; Y = {detectionResult.AngleYDeg:F3}°)";
                }

                // The overlay is drawn for every detected grid except those flagged as moving too
                // fast or not detected.
                if (detectionResult != null && validity != DetectedGridValidityType.InvalidMovesTooFast &&
                    validity != DetectedGridValidityType.InvalidNotDetected)
                {
                    DisplayDetectedCalibrationGrid(detectionResult);
                }
            }
        }

        /// <summary>
        /// Valid frames are always saved with an empty prefix. Invalid frames are saved only when
        /// requested, with the validity name in parentheses as prefix, e.g.
        /// "(InvalidMovesTooFast)".
        /// </summary>
        private async Task SaveGridImage(ImageB image, DetectedGridValidityType validity, bool saveInvalidImages)
        {
            if (validity == DetectedGridValidityType.Valid || saveInvalidImages)
            {
                var prefix = validity != DetectedGridValidityType.Valid
                    ? $"({validity})"
                    : string.Empty;
                await _imageStorageService.SaveImageAsync(image, prefix);
            }
        }

        /// <summary>
        /// Passes the live accepted-grid list rather than a copy, so the evaluation sees every grid
        /// accepted up to this call.
        /// </summary>
        private GridValidityEvaluationParams GetEvaluationParameters(DetectedGridDto? detectedGrid,
            Size2I imageSize)
        {
            return new GridValidityEvaluationParams
            {
                CurrentDetectedGrid = detectedGrid,
                PreviousDetectedGrid = _lastDetectedGridDto,
                PreviousValidDetectedGrids = _detectedGridDtos,
                MaxReprojectionErrorPx = (double)MaxReprojectionErrorPx,
                MinRotationDeltaDeg = MinRotationDeltaDeg,
                ImageSize = imageSize,
                AcceptFastMovement = AcceptFastMovement,
            };
        }

        /// <summary>
        /// Linear scan against the stored angles. Example: with 10° stored, 14° is rejected because
        /// |10 − 14| = 4 ≤ 5, and 16° is added because the difference is 6.
        /// </summary>
        private static bool AddDetectedAngleIfUnique(double angleDeg, List<double> detectedAnglesDeg)
        {
            foreach (var detectedAngle in detectedAnglesDeg)
            {
                if (Math.Abs(detectedAngle - angleDeg) <= MinRotationDeltaDeg)
                {
                    return false;
                }
            }

            detectedAnglesDeg.Add(angleDeg);
            return true;
        }

        /// <summary>
        /// Wraps the grid in a view model for the canvas overlay; callers clear the collection
        /// first.
        /// </summary>
        private void DisplayDetectedCalibrationGrid(DetectedGridDto detectedGrid)
        {
            var newItem = new CalibrationGridViewModel(detectedGrid);
            _detectedCalibGridVms.Add(newItem);
        }

        /// <summary>
        /// Builds a fresh grid description from the settings on each call, using the current
        /// decimation selection and a UnitDistance of 100.
        /// </summary>
        private CalibrationGridInfoDto GetGridInfo()
        {
            if (_calibrationSettings == null)
            {
                throw new InvalidOperationException("Logic error - calibration settings must be set.");
            }

            var result = CalibrationGridInfoDto.CreateFrom(_calibrationSettings.GridInfo);
            result.ResolutionDecimationFactor = (int)DecimationType;
            result.UnitDistance = 100;
            
            return result;
        }

        /// <summary>
        /// Ignored during detection, where live frames own the overlay. Otherwise the overlay shows
        /// the accepted grid matching the clicked bar, and an out-of-range index just clears it.
        /// </summary>
        private void DetectionResultsGraphVmOnGridErrorBarSelected(object? sender, int selectedBarIndex)
        {
            if (IsDetectionInProgress)
            {
                return;
            }

            _detectedCalibGridVms.Clear();

            if (selectedBarIndex < 0 || selectedBarIndex >= _detectedGridDtos.Count)
            {
                return;
            }

            DisplayDetectedCalibrationGrid(_detectedGridDtos[selectedBarIndex]);
        }
    }
}
