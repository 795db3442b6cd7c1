/*
 * Runs a wizard step that calibrates one or more stereo camera pairs from repeated grid detections
 * seen by both cameras at once. InitializeAsync sizes per-pair lists that are all indexed through
 * SelectedPairIndex. The start command arms detection, each frame passed to
 * RefreshShownImagesAsync may launch DetectGridAsync, and accepted image pairs build up for the
 * selected pair. The finish command computes both camera models, reusing one already computed for
 * the same camera in another pair, then the stereo pose; the clip command recomputes from the
 * subset still selected in the error graph. Cleanup returns everything to the uninitialized state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows.Media;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Common;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.DataTypes;
using MideNia.Common.Resources;
using MideNia.Common.Wizard;
using Privenex.WpfUtils.Resources;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using Nito.Mvvm;
using Prism.Commands;
using Utils.Logger;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays;
using WpfCanvas.Overlays.Markers.ViewModels;
using Colors = MideNia.Common.Resources.Colors;
using IDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;
using Strings = MideNia.Calibration.Resources.Strings;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// Per-pair results live in parallel lists that InitializeAsync sizes to the number of
    /// available pairs, and most members index them with SelectedPairIndex. A pair must therefore
    /// be selected, and InitializeAsync must have run, before detection, computation or the
    /// per-pair properties are used; before that, or after Cleanup, the index is -1 and the guarded
    /// getters return null or 0.
    /// </summary>
    public class StereoPoseCalibrationGridMultiStrategyVm
        : IStereoPoseCalibrationGridMultiStrategyVm, IStereoPoseMultiStrategyTopPanelVm
    {
        /// <summary>
        /// After the best validity improves, this timer holds it for 3 s and then resets it to
        /// Unknown. While the held value is Valid, RefreshShownImagesAsync starts no new detection,
        /// so accepted positions are at least this far apart in time.
        /// </summary>
        private const double DetectionValidityRetentionTimeMs = 3000;
        /// <summary>
        /// Started by the start command and stopped by the first result better than
        /// InvalidNotDetected; if nothing better arrives within 30 s it raises one error message,
        /// because the timer does not auto-reset.
        /// </summary>
        private const double DetectionFailureWarningTimeMs = 30000;

        // minimal delta between angles of two grids to take both into account when estimating number
        // of positions needed to reach the angle
        private const double MinRotationDeltaDeg = 5;

        // maximum number of positions needed to reach some angle
        private const int MaxNumberOfRotationPositionsNeeded = 8;

        /// <summary>
        /// Copied into every validity evaluation through GetEvaluationParameters, so the detection
        /// service applies its fast-movement check to every frame.
        /// </summary>
        private const bool AcceptFastMovement = false;

        /// <summary>
        /// Receives the failures of the fire-and-forget command and detection tasks, which are
        /// wrapped with WithLogger, as well as computation errors.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(StereoPoseCalibrationGridMultiStrategyVm));

        /// <summary>
        /// Decimal so the bound UI value keeps its exact entered digits; GetEvaluationParameters
        /// converts it to double, and Cleanup restores this value.
        /// </summary>
        private const decimal DefaultMaxReprojectionErrorPx = 5.0m;

        private readonly IDialogService _dialogService;
        private readonly IMediator _mediator;
        private readonly IGridDetectionService _gridDetectionService;
        private readonly IStereoCalibrationImageStorageService _imageStorageService;
        private readonly ICameraModelCalibrationService _modelCalibrationService;
        private readonly IStereoPoseCalibrationService _poseCalibrationService;
        private readonly IDebugImagesStorageService _visibleImagesStorageService;

        // IMPORTANT: this timer was used because trying to display a validity result for each frame adds a lot of
        // noise that is not easily perceived by human eye
        private readonly Timer _detectionValidityRetentionTimer;

        // this timer is used to show a notification if a detection was not successful in a certan amount of time
        private readonly Timer _detectionFailureWarningTimer;

        // contains the last detected grids
        private (DetectedGridDto first, DetectedGridDto last)? _lastDetectedGridDtos;

        /// <summary>
        /// Holds two entries per pair, in pair order: index 2*k is pair k's first camera and 2*k+1
        /// its second. It stays null unless an existing calibration is being modified.
        /// </summary>
        private IReadOnlyList<CoordinateSystemPointsDto> _originalCoordinateSystemDtos;

        /// <summary>
        /// Overlay of detected grids for the canvas. It is filled by
        /// DisplayDetectedCalibrationGrids and emptied by ClearCanvasDetectedGridInfo before each
        /// redraw.
        /// </summary>
        private readonly ObservableCollection<ICalibrationGridViewModel> _detectedCalibGridVms
            = new ObservableCollection<ICalibrationGridViewModel>();

        /// <summary>
        /// Overlay of the coordinate systems derived from the most recent detection or from the
        /// graph bar the user picked.
        /// </summary>
        private readonly ObservableCollection<ICoordinateSystemViewModel> _detectedCoordinateSystemVms
            = new ObservableCollection<ICoordinateSystemViewModel>();

        /// <summary>
        /// Coordinate systems of the calibration being modified, holding only the two entries of
        /// the selected pair.
        /// </summary>
        private readonly ObservableCollection<ICoordinateSystemViewModel> _originalCoordinateSystemVms
            = new ObservableCollection<ICoordinateSystemViewModel>();

        /// <summary>
        /// One entry per pair, null until something assigns AlignmentGrids while that pair is
        /// selected.
        /// </summary>
        private readonly List<IReadOnlyList<Rectangle2I>> _alignmentGrids
            = new List<IReadOnlyList<Rectangle2I>>();

        /// <summary>
        /// Per-pair camera models, null until the finish or clip command computes them.
        /// FindSharedCameraModel also reads them, so a model computed here can be reused by any
        /// other pair that contains the same camera.
        /// </summary>
        private readonly List<(IComputedCameraModel First, IComputedCameraModel Second)?>
            _computedCameraModels = new List<(IComputedCameraModel First, IComputedCameraModel Second)?>();

        /// <summary>
        /// Per-pair stereo results, null until computed. ConfirmDiscard and GetValidationErrors
        /// decide from the null entries, and the start command asks before overwriting a non-null
        /// entry.
        /// </summary>
        private readonly List<IComputedCalibration3D> _computedStereoPoses
            = new List<IComputedCalibration3D>();

        /// <summary>
        /// Distinct first-camera angles from accepted detections, kept at least MinRotationDeltaDeg
        /// apart. These lists are not per pair: ClearAllDetectedGridInfo empties them after each
        /// finish and in Cleanup.
        /// </summary>
        private readonly List<double> _detectedXAngles = new List<double>();
        private readonly List<double> _detectedYAngles = new List<double>();

        /// <summary>
        /// Per pair, the accepted (first camera, second camera) grids in detection order. The
        /// selection flags passed to ComputeCameraModel and ComputeStereoPose are matched to this
        /// list by index.
        /// </summary>
        private readonly List<List<(DetectedGridDto, DetectedGridDto)>> _detectedGridDtos
            = new List<List<(DetectedGridDto, DetectedGridDto)>>();

        /// <summary>
        /// Starts as an already completed task, so the first frame may launch a detection and
        /// awaiting TaskCompleted returns at once when no detection was ever run.
        /// </summary>
        private NotifyTask _detectGridTask = NotifyTask.Create(Task.CompletedTask);

        /// <summary>
        /// Set by InitializeAsync and nulled by Cleanup; GetGridInfo, ComputeCameraModel and
        /// LengthUnitName depend on it.
        /// </summary>
        private CalibrationSettingsDto _calibrationSettings;

        /// <summary>
        /// Maximum resolutions of the selected pair's two cameras, index 0 for the first camera and
        /// 1 for the second; it also sizes the canvas images.
        /// </summary>
        private Size2I[] _cameraImageSizes;
        private StereoCameraInfoDto _selectedCameraPair;
        /// <summary>
        /// Models found in another already computed pair for the same camera. They are handed to
        /// grid detection and used in place of computing a new model.
        /// </summary>
        private IComputedCameraModel _firstSharedCameraModel;
        private IComputedCameraModel _secondSharedCameraModel;
        /// <summary>
        /// Zero means no target is known yet, and the progress values then read 0;
        /// InitNumberOfRotationPositionsNeeded sets a value of at least 1 on the first accepted
        /// position.
        /// </summary>
        private int _numberOfRotationXPositionsNeeded;
        private int _numberOfRotationYPositionsNeeded;
        /// <summary>
        /// One-shot request, consumed by the next frame RefreshShownImagesAsync shows while the
        /// step is activated.
        /// </summary>
        private bool _isSaveVisibleImagesRequested;

        private bool _isCanvasHidden;
        private bool _isActivated;
        private IReadOnlyList<StereoCameraInfoDto> _availableCameraPairs;
        private double _gridUnitDistance;
        private bool _isDebugModeActive;
        private bool _isDetectionInProgress;
        private bool _isGraphExpanded;
        private bool _isModificationOfExisting;
        private bool _isOriginalCoordinateSystemAvailable;
        private bool _isOriginalCoordinateSystemVisible;
        private DetectedGridValidityType _bestRecentDetectionValidity;
        private ImageDecimationType _decimationType;
        private decimal _maxReprojectionErrorPx = DefaultMaxReprojectionErrorPx;
        private double _currentMaxDetectedRmsErrorPx;
        private string _lastKnownRotationInfo;
        private IImageCanvasView _imageCanvas;

        /// <summary>
        /// Dependencies arrive through the constructor. The timers, hull view models, read-only
        /// wrappers and commands are built once here and live for the life of the instance, while
        /// per-calibration state is set up later by InitializeAsync.
        /// </summary>
        public StereoPoseCalibrationGridMultiStrategyVm(
            IDialogService dialogService,
            IMediator mediator,
            IGridDetectionService gridDetectionService,
            IStereoCalibrationImageStorageService imageStorageService,
            ICameraModelCalibrationService modelCalibrationService,
            IStereoPoseCalibrationService poseCalibrationService,
            IDebugImagesStorageService visibleImagesStorageService)
        {
            _dialogService = dialogService;
            _mediator = mediator;
            _gridDetectionService = gridDetectionService;
            _imageStorageService = imageStorageService;
            _modelCalibrationService = modelCalibrationService;
            _poseCalibrationService = poseCalibrationService;
            _visibleImagesStorageService = visibleImagesStorageService;

            // AutoReset is false, so each Start gives exactly one Elapsed. DetectGridAsync stops
            // and restarts it to extend the hold whenever a better result appears.
            _detectionValidityRetentionTimer = new Timer(DetectionValidityRetentionTimeMs) { AutoReset = false };
            _detectionValidityRetentionTimer.Elapsed += (s, e) => BestRecentDetectionValidity = DetectedGridValidityType.Unknown;

            _detectionFailureWarningTimer = new Timer(DetectionFailureWarningTimeMs) { AutoReset = false };
            _detectionFailureWarningTimer.Elapsed += (s, e) => OnErrorMessageRequested(Strings.UnableToDetectGrid);

            // Index 0 collects hulls for the first camera and index 1 for the second, matching the
            // order of _cameraImageSizes.
            CameraDetectedGridHulls = new[]
            {
                new DetectedGridHullsViewModel(Colors.DetectedHullsPrimaryColor),
                new DetectedGridHullsViewModel(Colors.DetectedHullsSecondaryColor),
            };

            // The UI gets read-only views, so only this class adds to or clears the underlying
            // overlay collections.
            DetectedCalibGridVms = new ReadOnlyObservableCollection<ICalibrationGridViewModel>(_detectedCalibGridVms);
            DetectedCoordinateSystemVms =
                new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_detectedCoordinateSystemVms);
            OriginalCoordinateSystemVms =
                new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_originalCoordinateSystemVms);

            // The command runs the async handler without awaiting it; WithLogger sends any
            // exception to the log instead of letting it go unobserved.
            StartDetectionCommand = new DelegateCommand(() => OnStartDetectionCommandAsync().WithLogger(Log));

            FinishDetectionCommand = new DelegateCommand(() => OnFinishDetectionCommandAsync().WithLogger(Log));

            // Clipping is offered only once the selected pair has a stereo pose. ObservesProperty
            // re-queries CanExecute each time PropertyChanged is raised for CalibrationErrorPx,
            // which is why the handlers raise that name after every computation.
            ClipImagesCommand = new DelegateCommand(
                    () => OnClipImagesCommandAsync().WithLogger(Log),
                    () => CalibrationErrorPx != null)
                .ObservesProperty(() => CalibrationErrorPx);

            // The canvas starts hidden if a dialog is already open, and then follows the
            // AnyModalDialogOpen flag of each published notification.
            IsCanvasHidden = dialogService.IsDialogOpen;

            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(ntx =>
            {
                IsCanvasHidden = ntx.AnyModalDialogOpen;
            });
        }

        public DetectionResultsGraphVm DetectionResultsGraphVm { get; } = new DetectionResultsGraphVm();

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
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True as soon as any pair has a computed stereo pose, not just the selected one.
        /// </summary>
        public bool ConfirmDiscard => _computedStereoPoses.Any(item => item != null);

        public bool IsActivated
        {
            get => _isActivated;
            set
            {
                if (_isActivated == value)
                {
                    return;
                }

                _isActivated = value;
                OnPropertyChanged();
            }
        }

        public string InstructionsHeaderText => Strings.FocusCamerasAdjustFSPShutterStartDetection;

        #region Camera pair selection

        /// <summary>
        /// Initialized from the parent while viewing wizard steps. Null initially!
        /// </summary>
        public IReadOnlyList<StereoCameraInfoDto> AvailableCameraPairs
        {
            // The setter raises change notifications for every property derived from the pair list
            // and the selected index, because all of them change when the list is replaced.
            get => _availableCameraPairs;
            private set
            {
                if (Equals(_availableCameraPairs, value))
                {
                    return;
                }

                _availableCameraPairs = value;
                OnPropertyChanged(nameof(HasCameraSelection));
                OnPropertyChanged(nameof(SelectedPairIndex));
                OnPropertyChanged(nameof(SelectedStereoPose));
                OnPropertyChanged(nameof(CalibrationErrorPx));
                OnPropertyChanged(nameof(DistanceBetweenCamerasInfo));
                OnPropertyChanged(nameof(StereoAngleInfo));
                OnPropertyChanged(nameof(DetectedGridPositionCount));
                OnPropertyChanged(nameof(HasAnyDetectedGrid));
                OnPropertyChanged(nameof(HasEnoughDetectedGrids));
                OnPropertyChanged(nameof(AlignmentGrids));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The selector is needed only when there is more than one pair; it is false for null or a
        /// single pair.
        /// </summary>
        public bool HasCameraSelection => AvailableCameraPairs != null && AvailableCameraPairs.Count > 1;

        /// <summary>
        /// Initialized from the parent while viewing wizard steps. Null initially! This means that
        /// some things are uninitialized initially, for example: we may assume that SelectedCameraPair
        /// is equal to AvailableCameraPairs.First initially.
        /// </summary>
        public StereoCameraInfoDto SelectedCameraPair
        {
            get => _selectedCameraPair;
            // No equality check is made, so assigning the same pair again still raises all
            // notifications and redraws the step's state.
            set
            {
                // N.B. switching camera is not supposed to be possible while detection is in progress.
                if (IsDetectionInProgress)
                {
                    throw new InvalidOperationException("Logic error - cannot switch camera during detection!");
                }

                // Precondition for the non-null path: the pair must be an element of
                // AvailableCameraPairs and the per-pair lists must already be sized, since
                // _computedStereoPoses is indexed with SelectedPairIndex below.
                _selectedCameraPair = value;
                OnPropertyChanged(nameof(SelectedPairIndex));
                OnPropertyChanged(nameof(SelectedStereoPose));
                OnPropertyChanged(nameof(CalibrationErrorPx));
                OnPropertyChanged(nameof(DistanceBetweenCamerasInfo));
                OnPropertyChanged(nameof(StereoAngleInfo));
                OnPropertyChanged(nameof(DetectedGridPositionCount));
                OnPropertyChanged(nameof(HasAnyDetectedGrid));
                OnPropertyChanged(nameof(HasEnoughDetectedGrids));
                OnPropertyChanged(nameof(SelectedCameraPair));

                // pair can be null while canvas content should be hidden
                if (_selectedCameraPair == null)
                {
                    // Returning here lets Cleanup clear the selection after the per-pair lists
                    // have been emptied, without indexing them.
                    return;
                }

                // Overlays from the previous pair are removed first, and the original coordinate
                // systems are rebuilt for the new index.
                ClearCanvasDetectedGridInfo(); // maybe there's need for more options here (e.g. single pair per time calibration)
                RefreshOriginalCoordinateSystemsIfAny();

                // IMPORTANT: show graph if we were calibrating further, hide it if calibration not yet started
                var computedStereoPose = _computedStereoPoses[SelectedPairIndex];
                // A stored pose with per-image errors means this pair was calibrated earlier, so
                // its graph is restored and expanded; otherwise the graph is cleared and
                // collapsed.
                if (computedStereoPose?.ImageReprojectionErrorsPx != null)
                {
                    DetectionResultsGraphVm.DisplayErrors(
                        computedStereoPose.ImageReprojectionErrorsPx,
                        computedStereoPose.RmsReprojectionErrorPx);

                    IsGraphExpanded = true;
                }
                else
                {
                    DetectionResultsGraphVm.ClearErrors();
                    IsGraphExpanded = false;
                }

                // The canvas may not exist yet; SetCanvas later initializes it from these stored
                // sizes.
                _cameraImageSizes = _selectedCameraPair.GetMaxResolutionsPx();
                ImageCanvas?.InitializeImages(_cameraImageSizes, false);

                // Raised only after the index-dependent state above is in place, so the bound
                // alignment grids belong to the new pair.
                OnPropertyChanged(nameof(AlignmentGrids));

                // IMPORTANT: important to call this after _cameraImageSizes is initialized.
                UpdateSharedCameraModels();
            }
        }

        /// <summary>
        /// Found by a linear scan using the == operator, so every getter that calls it pays one
        /// search. It returns -1 when either side is null or when the selected pair is not in the
        /// list.
        /// </summary>
        private int SelectedPairIndex
        {
            get
            {
                if (AvailableCameraPairs == null || SelectedCameraPair == null)
                {
                    return -1;
                }

                for (var i = 0; i < AvailableCameraPairs.Count; i++)
                {
                    if (SelectedCameraPair == AvailableCameraPairs[i])
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        #endregion

        /// <summary>
        /// Null before InitializeAsync and after Cleanup, so the distance text then ends without a
        /// unit.
        /// </summary>
        public string LengthUnitName => _calibrationSettings?.GridInfo.UnitName;

        /// <summary>
        /// GetGridInfo copies this value into every grid description, overriding the unit distance
        /// stored in the settings.
        /// </summary>
        public double GridUnitDistance
        {
            get => _gridUnitDistance;
            set
            {
                if (_gridUnitDistance == value)
                {
                    return;
                }

                _gridUnitDistance = value;
                OnPropertyChanged();
            }
        }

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
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also notifies the distance and angle texts, which stay hidden while a detection session
        /// is running.
        /// </summary>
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
                OnPropertyChanged(nameof(DistanceBetweenCamerasInfo));
                OnPropertyChanged(nameof(StereoAngleInfo));
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        public bool IsModificationOfExisting
        {
            get => _isModificationOfExisting;
            private set
            {
                if (_isModificationOfExisting == value)
                {
                    return;
                }

                _isModificationOfExisting = value;
                OnPropertyChanged();
            }
        }

        public bool IsOriginalCoordinateSystemAvailable
        {
            get => _isOriginalCoordinateSystemAvailable;
            private set
            {
                if (_isOriginalCoordinateSystemAvailable == value)
                {
                    return;
                }

                _isOriginalCoordinateSystemAvailable = value;
                OnPropertyChanged();
            }
        }

        public bool IsOriginalCoordinateSystemVisible
        {
            get => _isOriginalCoordinateSystemVisible;
            set
            {
                if (_isOriginalCoordinateSystemVisible == value)
                {
                    return;
                }

                _isOriginalCoordinateSystemVisible = value;
                OnPropertyChanged();
            }
        }

        public ReadOnlyObservableCollection<ICalibrationGridViewModel> DetectedCalibGridVms { get; }
        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> DetectedCoordinateSystemVms { get; }
        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> OriginalCoordinateSystemVms { get; }

        /// <summary>
        /// The code ranks validity by the enum's numeric value: Math.Min picks the worse of the two
        /// cameras, and a new result replaces the held one only when its value is larger. Each
        /// change refreshes the brush, the hint and the error message.
        /// </summary>
        internal DetectedGridValidityType BestRecentDetectionValidity
        {
            get => _bestRecentDetectionValidity;
            set
            {
                if (_bestRecentDetectionValidity == value)
                {
                    return;
                }

                _bestRecentDetectionValidity = value;
                OnPropertyChanged(nameof(GridDetectionValidityBrush));
                OnPropertyChanged(nameof(IsGridDetectedWithTooHighReprojectionError));
                OnPropertyChanged(nameof(ReprojectionErrorHint));
                OnPropertyChanged(nameof(DetectionErrorMessage));
                OnPropertyChanged(nameof(HasDetectionErrorMessage));
                OnPropertyChanged(nameof(BestRecentDetectionValidity));
            }
        }

        /// <summary>
        /// Maps each validity into one of four brushes: no detection, invalid, too similar, or
        /// valid. Any value not listed throws.
        /// </summary>
        public Brush GridDetectionValidityBrush
        {
            get
            {
                switch (BestRecentDetectionValidity)
                {
                    case DetectedGridValidityType.Unknown:
                        return Colors.NoDetectionBrush;
                    case DetectedGridValidityType.InvalidNotDetected:
                        return Colors.NoDetectionBrush;
                    case DetectedGridValidityType.InvalidIdenticalToLast:
                        return Colors.NoDetectionBrush;
                    case DetectedGridValidityType.InvalidMovesTooFast:
                        return Colors.InvalidDetectionBrush;
                    case DetectedGridValidityType.InvalidCameraModelNotComputed:
                        return Colors.InvalidDetectionBrush;
                    case DetectedGridValidityType.InvalidReprojectionErrorTooHigh:
                        return Colors.InvalidDetectionBrush;
                    case DetectedGridValidityType.InvalidTooSimilarToOtherDetected:
                        return Colors.SimilarDetectionBrush;
                    case DetectedGridValidityType.Valid:
                        return Colors.ValidDetectionBrush;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(BestRecentDetectionValidity));
                }
            }
        }

        /// <summary>
        /// When true, the hint switches from the generic maximum-error text to the current measured
        /// error.
        /// </summary>
        public bool IsGridDetectedWithTooHighReprojectionError =>
            BestRecentDetectionValidity == DetectedGridValidityType.InvalidReprojectionErrorTooHigh;

        /// <summary>
        /// True only for the three validity values that map to a message in DetectionErrorMessage.
        /// </summary>
        public bool HasDetectionErrorMessage => !string.IsNullOrEmpty(DetectionErrorMessage);

        /// <summary>
        /// Only the three failures the user can act on get a message; every other value, including
        /// Valid, returns null.
        /// </summary>
        public string DetectionErrorMessage
        {
            get
            {
                switch (BestRecentDetectionValidity)
                {
                    case DetectedGridValidityType.Unknown:
                        return null;
                    case DetectedGridValidityType.InvalidNotDetected:
                        return null;
                    case DetectedGridValidityType.InvalidIdenticalToLast:
                        return null;
                    case DetectedGridValidityType.InvalidMovesTooFast:
                        // the proper message will be shown when attempting computations...
                        return null;
                    case DetectedGridValidityType.InvalidCameraModelNotComputed:
                        return Strings.DetectionErrorTooBlurry;
                    case DetectedGridValidityType.InvalidReprojectionErrorTooHigh:
                        return Strings.DetectionErrorPxTooHigh;
                    case DetectedGridValidityType.InvalidTooSimilarToOtherDetected:
                        return Strings.DetectionErrorAlreadyDetected;
                    case DetectedGridValidityType.Valid:
                        return null;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(BestRecentDetectionValidity));
                }
            }
        }

        /// <summary>
        /// Cast to int by GetGridInfo to set the resolution decimation factor, so a change applies
        /// to the next detection even during a session.
        /// </summary>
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
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Upper bound passed to the validity evaluation; a grid whose error exceeds it is rated
        /// InvalidReprojectionErrorTooHigh by the detection service.
        /// </summary>
        public decimal MaxReprojectionErrorPx
        {
            get => _maxReprojectionErrorPx;
            set
            {
                if (_maxReprojectionErrorPx == value)
                {
                    return;
                }

                _maxReprojectionErrorPx = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// For example, a current error of 6.4321 px shows as "… = 6.43px" with the F2 format;
        /// otherwise the generic maximum-error label is shown.
        /// </summary>
        public string ReprojectionErrorHint => IsGridDetectedWithTooHighReprojectionError
            ? $"{Strings.CurrentError} = {CurrentMaxDetectedRmsErrorPx:F2}px"
            : Strings.MaxReProjectionError;

        /// <summary>
        /// Holds the larger average reprojection error of the two cameras' grids, or 0 when either
        /// grid is missing.
        /// </summary>
        public double CurrentMaxDetectedRmsErrorPx
        {
            get => _currentMaxDetectedRmsErrorPx;
            internal set
            {
                if (_currentMaxDetectedRmsErrorPx == value)
                {
                    return;
                }

                _currentMaxDetectedRmsErrorPx = value;
                OnPropertyChanged(nameof(ReprojectionErrorHint));
                OnPropertyChanged();
            }
        }

        public IReadOnlyList<DetectedGridHullsViewModel> CameraDetectedGridHulls { get; }

        #region Rotation progress info

        /// <summary>
        /// Percentage of distinct X angles reached against the target, capped at 100: with 4
        /// positions needed and 3 angles it gives 75, and with 6 angles it stays 100. With no
        /// target it reads 0.
        /// </summary>
        public double RotationXProgressValue =>
            _numberOfRotationXPositionsNeeded <= 0 ? 0 :
                Math.Min(_detectedXAngles.Count, _numberOfRotationXPositionsNeeded)
                / (double)_numberOfRotationXPositionsNeeded * 100.0;

        /// <summary>
        /// Becomes true exactly when the capped percentage reaches 100, that is, once at least the
        /// needed number of distinct angles is collected.
        /// </summary>
        public bool RotationXProgressFull => RotationXProgressValue >= 100;

        /// <summary>
        /// Same rule as the X progress, applied to the distinct Y angles.
        /// </summary>
        public double RotationYProgressValue =>
            _numberOfRotationYPositionsNeeded <= 0 ? 0 :
                Math.Min(_detectedYAngles.Count, _numberOfRotationYPositionsNeeded)
                / (double)_numberOfRotationYPositionsNeeded * 100.0;

        public bool RotationYProgressFull => RotationYProgressValue >= 100;

        /// <summary>
        /// Compared ordinally, so only a real text change raises a notification; it is reset to
        /// null when a better validity arrives and when detection finishes.
        /// </summary>
        public string LastKnownRotationInfo
        {
            get => _lastKnownRotationInfo;
            private set
            {
                if (string.Equals(_lastKnownRotationInfo, value, StringComparison.Ordinal))
                {
                    return;
                }

                _lastKnownRotationInfo = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Properties related to visualization of results computed for current camera pair

        /// <summary>
        /// Bounds-checked, so it returns null instead of throwing when no pair is selected or the
        /// lists are empty.
        /// </summary>
        private IComputedCalibration3D SelectedStereoPose
        {
            get
            {
                if (SelectedPairIndex < 0
                    || SelectedPairIndex >= _computedStereoPoses.Count)
                {
                    return null;
                }

                return _computedStereoPoses[SelectedPairIndex];
            }
        }

        /// <summary>
        /// Null until the selected pair has a stereo pose, which also disables the clip command.
        /// </summary>
        public double? CalibrationErrorPx => SelectedStereoPose?.RmsReprojectionErrorPx;

        /// <summary>
        /// One decimal plus the unit name: 123.456 with unit "mm" gives "123.5mm" in an
        /// invariant-like culture.
        /// </summary>
        public string DistanceBetweenCamerasInfo =>
            SelectedStereoPose == null || IsDetectionInProgress
                ? null
                : SelectedStereoPose.DistanceBetweenCameras.ToString("F1") + LengthUnitName;

        /// <summary>
        /// Formatted with one decimal and a degree sign, for example 12.34 gives "12.3°".
        /// </summary>
        public string StereoAngleInfo =>
            SelectedStereoPose == null || IsDetectionInProgress
                ? null
                : SelectedStereoPose.StereoAngleDeg.ToString("F1") + "°";

        /// <summary>
        /// Counts only accepted positions of the selected pair, and is 0 when no pair is selected.
        /// </summary>
        public int DetectedGridPositionCount =>
            SelectedPairIndex < 0 || SelectedPairIndex >= _detectedGridDtos.Count
                ? 0
                : _detectedGridDtos[SelectedPairIndex].Count;

        public bool HasAnyDetectedGrid => DetectedGridPositionCount > 0;

        /// <summary>
        /// IMPORTANT: grids are a 3x3 markers where central one is larger. So, it is possible to detect even
        /// by having only two visible outer/inner markers (depending on the observation angle), but for
        /// better overall results it is advised to have from 3...5 overlapping grid positions.
        /// </summary>
        public bool HasEnoughDetectedGrids => DetectedGridPositionCount > 2;

        /// <summary>
        /// The getter returns null for an invalid index; the setter indexes directly, so it needs a
        /// selected pair in range.
        /// </summary>
        public IReadOnlyList<Rectangle2I> AlignmentGrids
        {
            get
            {
                if (SelectedPairIndex < 0
                    || SelectedPairIndex >= _alignmentGrids.Count)
                {
                    return null;
                }

                return _alignmentGrids[SelectedPairIndex];
            }
            set
            {
                if (Equals(AlignmentGrids, value))
                {
                    return;
                }

                // Stored per pair, so switching pairs later brings back each pair's own grids.
                _alignmentGrids[SelectedPairIndex] = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ViewModel bindable properties, commands and other stuff for intended UI behaviour

        /// <summary>
        /// Supplied by the view through SetCanvas; the command handlers and RefreshShownImagesAsync
        /// throw if it is still null.
        /// </summary>
        public IImageCanvasView ImageCanvas
        {
            get => _imageCanvas;
            private set
            {
                if (Equals(_imageCanvas, value))
                {
                    return;
                }

                _imageCanvas = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand StartDetectionCommand { get; }

        public DelegateCommand FinishDetectionCommand { get; }

        public DelegateCommand ClipImagesCommand { get; }

        /// <summary>
        /// Only sets a flag; the images are written by the next activated call to
        /// RefreshShownImagesAsync.
        /// </summary>
        public void RequestSaveVisibleImages() => _isSaveVisibleImagesRequested = true;

        #endregion

        /// <summary>
        /// A null canvas throws, and a canvas set before any pair is selected is left uninitialized
        /// until the pair setter does it.
        /// </summary>
        public void SetCanvas(IImageCanvasView imageCanvas)
        {
            ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));

            if (_cameraImageSizes != null)
            {
                // this handles the case when page with canvas gets UNLOADED and loaded again
                ImageCanvas.InitializeImages(_cameraImageSizes, false);
            }
        }

        /// <summary>
        /// Must run before any command is used. It sizes the per-pair lists with nulls, stores the
        /// settings, selects the first pair, loads the global decimation default, and for an
        /// existing calibration loads its coordinate systems.
        /// </summary>
        public async Task InitializeAsync(
            IReadOnlyList<StereoCameraInfoDto> selectedCameraPairs,
            IReadOnlyList<(IComputedCameraModel First, IComputedCameraModel Second)> cameraModels,
            CalibrationSettingsDto calibrationSettings,
            string originalCalibrationId)
        {
            // This step calibrates its own camera models, so any non-null models passed in are
            // rejected.
            if (cameraModels != null)
            {
                throw new NotSupportedException("Logic error - multi-grid strategy computes its own camera models");
            }

            AvailableCameraPairs = selectedCameraPairs;

            // AddRange of a fresh array adds Count null entries, so each list has one slot per
            // pair in the same order as AvailableCameraPairs.
            _alignmentGrids.Clear();
            _alignmentGrids.AddRange(new IReadOnlyList<Rectangle2I>[AvailableCameraPairs.Count]);

            _computedCameraModels.Clear();
            _computedCameraModels.AddRange(
                new (IComputedCameraModel First, IComputedCameraModel Second)?[AvailableCameraPairs.Count]);

            _computedStereoPoses.Clear();
            _computedStereoPoses.AddRange(new IComputedCalibration3D[AvailableCameraPairs.Count]);

            _detectedGridDtos.Clear();
            _detectedGridDtos.AddRange(
                new List<(DetectedGridDto, DetectedGridDto)>[AvailableCameraPairs.Count]);

            // Each pair needs its own list; the array created above holds only null references.
            for (var i = 0; i < _detectedGridDtos.Count; i++)
            {
                _detectedGridDtos[i] = new List<(DetectedGridDto, DetectedGridDto)>();
            }

            _calibrationSettings = calibrationSettings;
            // Seeds the editable unit distance from the settings; GetGridInfo uses this copy from
            // here on.
            GridUnitDistance = calibrationSettings.GridInfo.UnitDistance;
            OnPropertyChanged(nameof(LengthUnitName));

            // Selecting a pair needs the sized lists and the settings above. An empty pair list
            // makes First throw.
            SelectedCameraPair = AvailableCameraPairs.First();
            var globalSettingsDto =
                await _mediator.Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);
            // The stored decimation factor is cast directly to the enum, so the enum's values must
            // equal the factors.
            DecimationType = (ImageDecimationType)globalSettingsDto.DefaultSettings.GridInfo.ResolutionDecimationFactor;

            // This is read from the collection as it is at this point, and again after the original
            // coordinate systems are loaded below.
            IsOriginalCoordinateSystemAvailable = _originalCoordinateSystemVms.Count > 0;
            // Made visible on every initialization, whether or not original systems exist.
            IsOriginalCoordinateSystemVisible = true;
            IsModificationOfExisting = originalCalibrationId != null;
            // A non-null id marks the step as modifying an existing calibration and triggers the
            // load below.
            if (originalCalibrationId != null)
            {
                var query = new GetCoordinateSystems3dForFile(
                    originalCalibrationId, 0,
                    null, null);

                // NOTE: these segments should be all zeroed out (grid center)
                var originalCoordInfos = await _mediator.Send(query).ConfigureAwait(true);
                // The pair setter ran earlier, before this data existed, so the original systems
                // are refreshed again here for the selected pair.
                _originalCoordinateSystemDtos = originalCoordInfos;
                RefreshOriginalCoordinateSystemsIfAny();
                IsOriginalCoordinateSystemAvailable = _originalCoordinateSystemVms.Count > 0;
            }

            // NOTE: debug mode is not restored - forced intentionally to false.
            // NOTE: decimation type is not restored - forced intentionally to default.
            // NOTE: max reprojection error is not restored - forced intentionally to const.
        }

        /// <summary>
        /// Nothing is written here; ComputedStereoPoses holds the results that the caller reads.
        /// </summary>
        public Task CommitAsync()
        {
            // rotation CS orientation is handled during the detection, so nothing to do to commit.
            return Task.CompletedTask;
        }

        /// <summary>
        /// The graph's bar selection is handled only while the step is active, and
        /// OnDeactivateAsync removes the handler.
        /// </summary>
        public Task OnActivateAsync()
        {
            DetectionResultsGraphVm.GridErrorBarSelected += DetectionResultsGraphVmOnGridErrorBarSelected;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Awaiting the running detection keeps DetectGridAsync from touching state after the step
        /// has been left.
        /// </summary>
        public async Task OnDeactivateAsync()
        {
            DetectionResultsGraphVm.GridErrorBarSelected -= DetectionResultsGraphVmOnGridErrorBarSelected;

            // wait until the running detection completes
            await _detectGridTask.TaskCompleted.ConfigureAwait(true);
        }

        /// <summary>
        /// Exposes the live list, so entries change whenever a pair is recomputed.
        /// </summary>
        public IReadOnlyList<IComputedCalibration3D> ComputedStereoPoses => _computedStereoPoses;

        /// <summary>
        /// Returns null when the step may proceed; otherwise it returns the first blocking reason,
        /// checking the running detection before uncomputed pairs.
        /// </summary>
        public string GetValidationErrors()
        {
            if (IsDetectionInProgress)
            {
                return Strings.CannotProceedDetectionInProgress;
            }

            // Every pair needs a stereo pose, not only the selected one.
            return _computedStereoPoses.Any(item => item == null)
                ? Strings.CannotProceedCalibrationNotComputed
                : null;
        }

        #region Command handlers

        private async Task OnStartDetectionCommandAsync()
        {
            // eliminate the case when user re-detects calibration by clicking on settings option and going back.
            if (_computedStereoPoses[SelectedPairIndex] != null)
            {
                // A negative answer leaves the existing grids and results untouched and starts
                // nothing.
                var result = await _dialogService.ShowQuestion(
                    title: Strings.CalibrationAlreadyComputed,
                    message: Strings.CalibrationAlreadyComputedMsg);
                if (result.IsNegative())
                {
                    return;
                }

                DetectionResultsGraphVm.ClearErrors();
            }

            // Shown whenever either camera reuses a model from another pair; the text depends on
            // whether this pair already has a result.
            if (_firstSharedCameraModel != null || _secondSharedCameraModel != null)
            {
                var message = _computedStereoPoses[SelectedPairIndex] == null
                    ? Strings.SharedCameraFirstWarning
                    : Strings.SharedCameraSecondWarning;

                await _dialogService.ShowInfo(title: Common.Resources.Strings.Warning, message: message);
            }

            // Clears all stored calibration images, then this pair's accepted grids, so the new
            // session starts from zero positions.
            await _imageStorageService.ClearImagesAsync();

            _detectedGridDtos[SelectedPairIndex].Clear();

            // The failure warning is armed before detection is enabled, so 30 s without a usable
            // detection raises a message.
            _detectionFailureWarningTimer.Start();

            OnErrorMessageRequested(null);

            // Setting this flag is what lets RefreshShownImagesAsync launch detections on the
            // following frames.
            IsDetectionInProgress = true;
            IsGraphExpanded = false;

            // The accepted-position count was reset above, so the bound counters are refreshed.
            OnPropertyChanged(nameof(DetectedGridPositionCount));
            OnPropertyChanged(nameof(HasAnyDetectedGrid));
            OnPropertyChanged(nameof(HasEnoughDetectedGrids));
        }

        /// <summary>
        /// Stops detection, waits for the last running detection, then computes both camera models
        /// and the stereo pose for the selected pair if at least three positions were accepted.
        /// Overlays, hulls and angle lists are cleared in every case, while the accepted grids are
        /// kept for graph selection and clipping.
        /// </summary>
        private async Task OnFinishDetectionCommandAsync()
        {
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            OnErrorMessageRequested(null);
            // Cleared before awaiting the task, so RefreshShownImagesAsync launches no further
            // detection and the accepted list is final once the await returns.
            IsDetectionInProgress = false;

            BestRecentDetectionValidity = DetectedGridValidityType.Unknown;
            LastKnownRotationInfo = null;
            _detectionValidityRetentionTimer.Stop();
            _detectionFailureWarningTimer.Stop();

            // Clearing the targets returns both rotation progress values to 0.
            _numberOfRotationXPositionsNeeded = _numberOfRotationYPositionsNeeded = 0;

            await _detectGridTask.TaskCompleted.ConfigureAwait(true);

            var success = false;
            try
            {
                // At least three accepted positions are required, matching HasEnoughDetectedGrids
                // and the clip command's minimum.
                if (HasEnoughDetectedGrids)
                {
                    using (_dialogService.ShowProgressDialog(Strings.Computing))
                    {
                        // Runs on a worker thread behind a progress dialog. An exception inside
                        // propagates to the catch below, and success stays false.
                        await Task.Run(() =>
                        {
                            // NOTE: at this point we're sure that all detected grids are valid, so just add all flags!
                            var gridSelectionFlags = Enumerable
                                .Repeat(true, _detectedGridDtos[SelectedPairIndex].Count)
                                .ToArray();

                            // By default: computing calibration means computing first and second camera models at once.
                            // This is not the case if sharing camera model with previous calibration pair.
                            var firstCameraModel = _firstSharedCameraModel
                                                   ?? ComputeCameraModel(gridSelectionFlags, true);
                            // A shared model is reused as it is; only a camera without one gets a
                            // new model from this pair's grids.
                            var secondCameraModel = _secondSharedCameraModel
                                                    ?? ComputeCameraModel(gridSelectionFlags, false);

                            if (firstCameraModel.ImageReprojectionErrorsPx == null
                                || secondCameraModel.ImageReprojectionErrorsPx == null)
                            {
                                throw new InvalidOperationException(
                                    "Logic error - camera models are computed, but no image reprojection errors are provided.");
                            }

                            // Stored before the stereo pose is computed, because ComputeStereoPose
                            // reads the models from this list.
                            _computedCameraModels[SelectedPairIndex] = (firstCameraModel, secondCameraModel);

                            // also compute stereo pose
                            var computedCalibration = ComputeStereoPose(gridSelectionFlags);

                            // Stored before the check below, so a pose without per-image errors
                            // remains stored even though the check throws.
                            _computedStereoPoses[SelectedPairIndex] = computedCalibration;

                            if (computedCalibration.ImageReprojectionErrorsPx == null)
                            {
                                throw new InvalidOperationException(
                                    "Logic error - calibration is computed, but no image reprojection errors are provided.");
                            }

                            DetectionResultsGraphVm.DisplayErrors(
                                computedCalibration.ImageReprojectionErrorsPx,
                                computedCalibration.RmsReprojectionErrorPx);

                            // Set only when every step above has completed without an exception.
                            IsGraphExpanded = true;
                            success = true;
                        }).ConfigureAwait(true);
                    }
                }
                else
                {
                    // With fewer than three positions nothing is computed and no message is shown;
                    // only the graph is cleared.
                    DetectionResultsGraphVm.ClearErrors();
                }
            }
            catch (Exception e)
            {
                // The exception text is appended to the message, and the full exception is logged.
                await _dialogService.ShowInfo(
                    title: Privenex.WpfUtils.Resources.Strings.Error, message: Strings.ComputationFailed + " " + e.Message);
                Log.Error("Failed to compute calibration.", e);
            }

            // Runs after success and failure alike, removing overlays, hulls and collected angles
            // before the canvas redraw.
            ClearAllDetectedGridInfo();
            ImageCanvas.RefreshCanvas();

            // These notifications also re-evaluate the clip command's CanExecute through
            // CalibrationErrorPx.
            OnPropertyChanged(nameof(CalibrationErrorPx));
            OnPropertyChanged(nameof(DistanceBetweenCamerasInfo));
            OnPropertyChanged(nameof(StereoAngleInfo));

            // NOTE: success variable comes in use here.
            if (success)
            {
                // The confirmation comes after the progress dialog is closed and the overlays are
                // cleared.
                await _dialogService.ShowInfo(
                    title: Common.Resources.Strings.Info, message: Strings.CalibrationComputed);
            }
        }

        /// <summary>
        /// Recomputes the selected pair from only the positions still visible in the error graph.
        /// Shared models are reused unchanged, while the pair's own models and stereo pose are
        /// replaced.
        /// </summary>
        private async Task OnClipImagesCommandAsync()
        {
            var gridSelectionFlags = DetectionResultsGraphVm.GetVisibilityFlags();
            // Fewer than three selected positions produce a warning and no computation.
            if (gridSelectionFlags.Count(item => item) < 3)
            {
                await _dialogService.ShowInfo(Common.Resources.Strings.Warning, Strings.NotEnoughImagesWarning);
                return;
            }

            try
            {
                using (_dialogService.ShowProgressDialog(Strings.Computing))
                {
                    await Task.Run(() =>
                    {
                        // NOTE: computing calibration means computing first and second camera models at once.
                        // NOTE: model for shared camera is a bit different (NOT much!) but potentially will have
                        // different reprojection error (if clipping occurs for both calibrations)
                        var firstCameraModel = _firstSharedCameraModel
                                               ?? ComputeCameraModel(gridSelectionFlags, true);
                        // The flags come from the graph; ComputeStereoPose throws if their count
                        // differs from the accepted positions.
                        var secondCameraModel = _secondSharedCameraModel
                                                ?? ComputeCameraModel(gridSelectionFlags, false);

                        if (firstCameraModel.ImageReprojectionErrorsPx == null
                            || secondCameraModel.ImageReprojectionErrorsPx == null)
                        {
                            throw new InvalidOperationException(
                                "Logic error - camera models are computed, but no image reprojection errors are provided.");
                        }

                        _computedCameraModels[SelectedPairIndex] = (firstCameraModel, secondCameraModel);

                        var computedCalibration = ComputeStereoPose(gridSelectionFlags);
                        // A null pose is turned into an exception, so the previous pose stays
                        // stored; only non-null results reach the assignment below.
                        if (computedCalibration == null)
                        {
                            throw new InvalidOperationException(
                                "Logic error - calibration is not computed.");
                        }

                        if (computedCalibration.ImageReprojectionErrorsPx == null)
                        {
                            throw new InvalidOperationException(
                                "Logic error - calibration is computed, but no image reprojection errors are provided.");
                        }

                        // Stored only after both checks pass, unlike in the finish handler.
                        _computedStereoPoses[SelectedPairIndex] = computedCalibration;

                        // NOTE: it is not possible to clip all images!
                        // there were more than two images initially (X images - valid and Y images - invalid) but when
                        // clipping a minimum of 3 images from X will be kept anyway to calculate different angles.
                        // This should be a reason not to display errors vs angle graph if less than 3 images are left!!
                        DetectionResultsGraphVm.UpdateErrors(
                            computedCalibration.ImageReprojectionErrorsPx, computedCalibration.RmsReprojectionErrorPx,
                            gridSelectionFlags);
                    });
                }
            }
            catch (Exception e)
            {
                // Here the message omits the exception text, which goes only to the log.
                await _dialogService.ShowInfo(
                    title: Privenex.WpfUtils.Resources.Strings.Error, message: Strings.ComputationFailed);
                Log.Error("Failed to compute calibration.", e);
            }

            // Raised after success or failure, so the displayed results and the clip command's
            // state always match the stored pose.
            OnPropertyChanged(nameof(CalibrationErrorPx));
            OnPropertyChanged(nameof(DistanceBetweenCamerasInfo));
            OnPropertyChanged(nameof(StereoAngleInfo));
        }

        #endregion

        /// <summary>
        /// Called for each new camera frame: it may start a detection on the frame, then shows the
        /// frame when the step is active. It throws without a canvas or a selected pair, returns
        /// false only when starting a detection fails, and returns true otherwise.
        /// </summary>
        public async Task<bool> RefreshShownImagesAsync(bool isNewSecond)
        {
            if (ImageCanvas == null)
            {
                throw new ArgumentNullException(nameof(ImageCanvas));
            }

            if (SelectedCameraPair == null)
            {
                throw new ArgumentNullException(nameof(SelectedCameraPair));
            }

            var cameraIds = SelectedCameraPair.GetCameraIds();
            // The using declaration disposes the image collection when this method returns, which
            // is why detection gets retained images.
            using var images = await _mediator.Send(new GetLastCameraImages(true, cameraIds)).ConfigureAwait(true);
            // No available frames counts as success, with nothing detected or shown.
            if (images == null)
            {
                return true;
            }

            // Each pair needs exactly two frames, one per camera.
            if (images.Count != 2)
            {
                throw new InvalidOperationException("Logic error - two cameras are expected.");
            }

            try
            {
                // At most one detection runs at a time, and none starts while the held validity is
                // Valid. After an accepted position, detection pauses until the retention timer
                // resets the validity to Unknown 3 s later.
                if (IsDetectionInProgress && _detectGridTask.IsCompleted
                                          && BestRecentDetectionValidity != DetectedGridValidityType.Valid)
                {
                    // IMPORTANT: avoid using debug flag while previous computationw was not done! Removing
                    // this will result in images recorded from the middle of calibration!
                    _detectGridTask = NotifyTask
                        .Create(DetectGridAsync(
                            images[0].Retain(), images[1].Retain(), saveInvalidImages: IsDebugModeActive && isNewSecond))
                        .WithLogger(Log);
                }
            }
            catch (Exception e)
            {
                // Failures are published as a UI notification and the frame is not shown, because
                // this path returns early.
                EventNotifier.Publish(new UiUpdateErrorNotification(
                    Strings.FailedToDetectCalibrationGrids + " " + e.Message));
                Log.Error("Failed to detect calibration grids.", e);
                return false;
            }

            // IMPORTANT: stop execution BEFORE setting detected images to canvas!
            if (!IsActivated)
            {
                // Detection above has already been launched, so it continues even when the step is
                // not active, but the canvas is left untouched.
                return true;
            }

            var imagesArray = images.Select(img => img.Image).ToArray();
            // The bare images are shown; any overlays stay in the bound collections.
            ImageCanvas.UpdateImages(imagesArray);

            if (_isSaveVisibleImagesRequested)
            {
                // Cleared before awaiting the save, so a single request saves one frame.
                _isSaveVisibleImagesRequested = false;

                await _visibleImagesStorageService.SaveImagesAsync(imagesArray);
            }

            return true;
        }

        /// <summary>
        /// Detects the grid in both frames and rates each against the previous frame and this
        /// pair's accepted positions. It stores the pair if both are valid, updates rotation
        /// progress and overlays, and always disposes the two retained images.
        /// </summary>
        private async Task DetectGridAsync(CameraImageB firstCameraImage, CameraImageB secondCameraImage,
            bool saveInvalidImages)
        {
            try
            {
                // These checks throw inside the try, so the finally still disposes both images.
                if (_cameraImageSizes == null)
                {
                    throw new ArgumentNullException(nameof(_cameraImageSizes));
                }

                if (_selectedCameraPair == null)
                {
                    throw new ArgumentNullException(nameof(_selectedCameraPair));
                }

                var gridInfo = GetGridInfo();

                // A shared model, if any, is passed to detection; otherwise the argument is null.
                var (firstDetectedGrid, firstMarkerResult) =
                    await _gridDetectionService.TryDetectAsync(
                        firstCameraImage.Image,
                        gridInfo,
                        _firstSharedCameraModel, CancellationToken.None).ConfigureAwait(true);

                var (secondDetectedGrid, secondMarkerResult) =
                    await _gridDetectionService.TryDetectAsync(
                        secondCameraImage.Image,
                        gridInfo,
                        _secondSharedCameraModel, CancellationToken.None).ConfigureAwait(true);

                // The list of the pair selected when this line runs; the pair setter throws during
                // detection, so it cannot change while a detection is in progress.
                var detectedGridDtos = _detectedGridDtos[SelectedPairIndex];

                // NOTE: could be possible to simplify a bit (use arrays and indices etc), but these lists have a
                // NOTE: very small size in general, and overall number of operations will be very small, so no remarkable speed-up.
                var firstCalibDtos = detectedGridDtos.Select(item => item.Item1).ToList();
                // The first camera is compared against the previous frame's first grid and the
                // first-camera grids already accepted for this pair.
                var firstParams = GetEvaluationParameters(
                    firstDetectedGrid,
                    _lastDetectedGridDtos?.first,
                    firstCalibDtos,
                    _cameraImageSizes[0]);
                var firstValidity = _gridDetectionService.EvaluateDetectedGridValidity(firstParams);

                var secondCalibDtos = detectedGridDtos.Select(item => item.Item2).ToList();
                // The second camera is compared against its own previous grid, the item named
                // last, and its own accepted grids.
                var secondParams = GetEvaluationParameters(
                    secondDetectedGrid,
                    _lastDetectedGridDtos?.last,
                    secondCalibDtos,
                    _cameraImageSizes[1]);
                var secondValidity = _gridDetectionService.EvaluateDetectedGridValidity(secondParams);

                // both detected grids should be valid "at the same time"
                var minValidity = (DetectedGridValidityType)Math.Min((int)firstValidity, (int)secondValidity);
                // Images are saved before the identical-frame check, so a valid rating always
                // saves images; an invalid one is saved only when requested.
                await SaveGridImages(firstCameraImage.Image, secondCameraImage.Image, minValidity, saveInvalidImages)
                    .ConfigureAwait(true);

                // Updated on every run, whatever the validity, so the next frame is compared with
                // this one.
                _lastDetectedGridDtos = (firstDetectedGrid, secondDetectedGrid);

                // An unchanged frame keeps the current overlays and held validity and is not
                // counted.
                if (minValidity == DetectedGridValidityType.InvalidIdenticalToLast)
                {
                    return;
                }

                // Old overlays are removed before new ones are drawn for this frame.
                ClearCanvasDetectedGridInfo();

                // Only a better result replaces the held one, and it restarts the 3 s hold. A
                // worse result within the hold does not change the displayed validity.
                if (minValidity > BestRecentDetectionValidity)
                {
                    _detectionValidityRetentionTimer.Stop();
                    BestRecentDetectionValidity = minValidity;
                    LastKnownRotationInfo = null;
                    _detectionValidityRetentionTimer.Start();

                    // stop failure warning timer when first valid
                    if (minValidity > DetectedGridValidityType.InvalidNotDetected)
                    {
                        // Any rating above InvalidNotDetected counts as finding the grid and
                        // cancels the 30 s warning.
                        _detectionFailureWarningTimer.Stop();
                    }
                }

                // For example, averages of 0.8 px and 1.3 px give 1.3 px, and a missing grid on
                // either camera gives 0.
                CurrentMaxDetectedRmsErrorPx = firstDetectedGrid != null && secondDetectedGrid != null
                    ? Math.Max(firstDetectedGrid.AvgReprojectionError, secondDetectedGrid.AvgReprojectionError)
                    : 0;

                if (firstDetectedGrid != null && secondDetectedGrid != null
                                              && minValidity == DetectedGridValidityType.Valid)
                {
                    // Appended in detection order; this index becomes the position's index for the
                    // selection flags and graph bars.
                    detectedGridDtos.Add((firstDetectedGrid, secondDetectedGrid));

                    OnPropertyChanged(nameof(DetectedGridPositionCount));
                    OnPropertyChanged(nameof(HasAnyDetectedGrid));
                    OnPropertyChanged(nameof(HasEnoughDetectedGrids));

                    // Hulls grow with each accepted position and show which parts of each image
                    // have been covered.
                    CameraDetectedGridHulls[0].AddDetectedGridHull(firstDetectedGrid, _cameraImageSizes[0]);
                    CameraDetectedGridHulls[1].AddDetectedGridHull(secondDetectedGrid, _cameraImageSizes[1]);
                    OnPropertyChanged(nameof(CameraDetectedGridHulls));

                    // Rotation targets are set once, from the first accepted position of the
                    // session.
                    if (DetectedGridPositionCount == 1)
                    {
                        InitNumberOfRotationPositionsNeeded(firstDetectedGrid, secondDetectedGrid);
                    }

                    // Progress counts only the first camera's angles, and a new angle counts only
                    // if it is more than MinRotationDeltaDeg from every angle already collected.
                    if (firstDetectedGrid.AngleXDeg is double angleX
                        && AddDetectedAngleIfUnique(angleX, _detectedXAngles))
                    {
                        OnPropertyChanged(nameof(RotationXProgressValue));
                        OnPropertyChanged(nameof(RotationXProgressFull));
                    }

                    if (firstDetectedGrid.AngleYDeg is double angleY
                        && AddDetectedAngleIfUnique(angleY, _detectedYAngles))
                    {
                        OnPropertyChanged(nameof(RotationYProgressValue));
                        OnPropertyChanged(nameof(RotationYProgressFull));
                    }
                }

                // Updated from any frame where the first grid has both angles, even one that was
                // not accepted.
                if (firstDetectedGrid is { AngleXDeg: not null, AngleYDeg: not null })
                {
                    LastKnownRotationInfo =
                        $"(X = {firstDetectedGrid.AngleXDeg:F3}°; Y = {firstDetectedGrid.AngleYDeg:F3}°)";
                }

                // Grids are drawn for every rating except moving too fast and not detected; a
                // missing grid on one camera is skipped.
                if (minValidity != DetectedGridValidityType.InvalidMovesTooFast
                    && minValidity != DetectedGridValidityType.InvalidNotDetected)
                {
                    DisplayDetectedCalibrationGrids(
                        firstDetectedGrid, secondDetectedGrid);
                }

                // IMPORTANT: it is "partially" useful to always visualize coordinate systems "as much as possible"
                DisplayDetectedCoordinateSystems(
                    firstDetectedGrid?.CoordInfo, secondDetectedGrid?.CoordInfo);
            }
            finally
            {
                // Both retained images are disposed here whatever path the method took.
                firstCameraImage.Dispose();
                secondCameraImage.Dispose();
            }
        }

        /// <summary>
        /// Sets how many distinct X and Y angles make each progress value full, from the difference
        /// between the two grids' angles. Each axis's target is 8 minus the number of whole 5°
        /// steps in that difference, and never less than 1.
        /// </summary>
        private void InitNumberOfRotationPositionsNeeded(
            DetectedGridDto firstDetectedGrid, DetectedGridDto lastDetectedGrid)
        {
            // Every grid used here must carry both angles; if one is missing this throws, and the
            // exception is logged by the detection task's wrapper.
            if (firstDetectedGrid.AngleXDeg == null || firstDetectedGrid.AngleYDeg == null ||
                lastDetectedGrid.AngleXDeg == null || lastDetectedGrid.AngleYDeg == null)
            {
                throw new InvalidOperationException("Logic error - some of the angles are missing.");
            }

            // IMPORTANT: there's a question: how many positions need to be detected to know 
            // stereo angle or distance between cameras sufficiently accurately? The more, the better.

            // angle X
            var angleXDeltaDeg = Math.Abs(firstDetectedGrid.AngleXDeg.Value - lastDetectedGrid.AngleXDeg.Value);

            // Example: X angles of 12° and 2° differ by 10°, Floor(10/5) = 2, so 8 - 2 = 6
            // positions are needed. A difference of 40° or more gives 0 or less, which is clamped
            // to 1.
            var numberOfNeededPositionsX = MaxNumberOfRotationPositionsNeeded - (int)Math.Floor(angleXDeltaDeg / MinRotationDeltaDeg);
            _numberOfRotationXPositionsNeeded = Math.Max(numberOfNeededPositionsX, 1);

            // angle Y
            var angleYDeltaDeg = Math.Abs(firstDetectedGrid.AngleYDeg.Value - lastDetectedGrid.AngleYDeg.Value);

            // Same rule for Y: a difference of 3° gives Floor(0.6) = 0, so 8 positions are needed.
            var numberOfNeededPositionsY = MaxNumberOfRotationPositionsNeeded - (int)Math.Floor(angleYDeltaDeg / MinRotationDeltaDeg);
            _numberOfRotationYPositionsNeeded = Math.Max(numberOfNeededPositionsY, 1);
        }

        /// <summary>
        /// Adds the angle only if it differs by more than MinRotationDeltaDeg from every stored
        /// angle and reports whether it did. With 10° stored, 14° is rejected because the gap is 4
        /// ≤ 5, while 16° is accepted.
        /// </summary>
        private static bool AddDetectedAngleIfUnique(double angleDeg, List<double> detectedAnglesDeg)
        {
            foreach (var detectedAngleDeg in detectedAnglesDeg)
            {
                if (Math.Abs(detectedAngleDeg - angleDeg) <= MinRotationDeltaDeg)
                {
                    return false;
                }
            }

            detectedAnglesDeg.Add(angleDeg);
            return true;
        }

        /// <summary>
        /// Builds one camera's model from the selected pair's accepted grids whose flag is true.
        /// The first or second element of each stored pair is used, together with that camera's
        /// info, image size and the distortion setting.
        /// </summary>
        private IComputedCameraModel ComputeCameraModel(
            IReadOnlyList<bool> gridSelectionFlags, bool isFirstNotSecond)
        {
            if (_selectedCameraPair == null)
            {
                throw new ArgumentNullException(nameof(_selectedCameraPair));
            }

            if (_cameraImageSizes == null)
            {
                throw new ArgumentNullException(nameof(_cameraImageSizes));
            }

            if (_calibrationSettings == null)
            {
                throw new ArgumentNullException(nameof(_calibrationSettings));
            }

            // NOTE: single camera calibration is performed here!
            var availableGridDtos = _detectedGridDtos[SelectedPairIndex]
                .Where((_, id) => gridSelectionFlags[id])
                .Select(item => isFirstNotSecond ? item.Item1 : item.Item2)
                .ToArray();
            // The flag chooses both the camera info and the image size index, so the two always
            // refer to the same camera.
            var cameraInfo = isFirstNotSecond
                ? _selectedCameraPair.FirstCameraInfo
                : _selectedCameraPair.SecondCameraInfo;
            var gridInfo = GetGridInfo();
            var cameraImageSize = _cameraImageSizes[isFirstNotSecond ? 0 : 1];

            // Runs on the worker thread started by the command handlers.
            return _modelCalibrationService.Compute(
                availableGridDtos,
                cameraInfo,
                gridInfo,
                cameraImageSize,
                _calibrationSettings.UseComplexDistortions);
        }

        /// <summary>
        /// Computes the stereo pose from the flagged accepted grid pairs and the camera models
        /// stored for the selected pair, so the models must be stored first.
        /// </summary>
        private IComputedCalibration3D ComputeStereoPose(IReadOnlyList<bool> gridSelectionFlags)
        {
            if (_selectedCameraPair == null)
            {
                throw new ArgumentNullException(nameof(_selectedCameraPair));
            }

            if (_cameraImageSizes == null)
            {
                throw new ArgumentNullException(nameof(_cameraImageSizes));
            }

            var detectedGridDtos = _detectedGridDtos[SelectedPairIndex];
            // The flags must match the accepted positions one to one, or their indexes would refer
            // to other grids.
            if (gridSelectionFlags.Count != detectedGridDtos.Count)
            {
                throw new InvalidOperationException(
                    "Logic error - grid selection flags count mismatch detected grid count.");
            }

            var cameraModels = _computedCameraModels[SelectedPairIndex];
            // Both models come from the same stored entry, which may combine one shared model with
            // one newly computed model.
            if (cameraModels == null)
            {
                throw new InvalidOperationException("Logic error - camera models need to be computed first before stereo pose.");
            }

            // NOTE: stereo pose calibration is performed here!
            var availableStereoGridDtos = detectedGridDtos.Where((_, id) => gridSelectionFlags[id]).ToArray();

            var gridInfo = GetGridInfo();

            // The first model and image size go with the first camera, the second with the second.
            return _poseCalibrationService.Compute(
                availableStereoGridDtos, gridInfo,
                cameraModels.Value.First, cameraModels.Value.Second,
                _cameraImageSizes[0], _cameraImageSizes[1]);
        }

        /// <summary>
        /// Builds a new grid description on each call from the stored settings. The current
        /// decimation and unit distance replace the stored ones, so edits to either take effect on
        /// the next detection or computation.
        /// </summary>
        private CalibrationGridInfoDto GetGridInfo()
        {
            if (_calibrationSettings == null)
            {
                throw new ArgumentNullException(nameof(_calibrationSettings));
            }

            // A new copy on each call leaves the stored settings unchanged.
            var gridInfo = CalibrationGridInfoDto.CreateFrom(_calibrationSettings.GridInfo);
            gridInfo.ResolutionDecimationFactor = (int)DecimationType;
            gridInfo.UnitDistance = GridUnitDistance;
            return gridInfo;
        }

        private GridValidityEvaluationParams GetEvaluationParameters(
            DetectedGridDto currentDetectedGrid,
            DetectedGridDto previousDetectedGrid,
            IReadOnlyList<DetectedGridDto> previousValidDetectedGrids,
            Size2I imageSize)
        {
            // The same limits are used for both cameras; only the grids and the image size differ.
            var result = new GridValidityEvaluationParams
            {
                CurrentDetectedGrid = currentDetectedGrid,
                PreviousDetectedGrid = previousDetectedGrid,
                PreviousValidDetectedGrids = previousValidDetectedGrids,
                MaxReprojectionErrorPx = (double)MaxReprojectionErrorPx,
                MinRotationDeltaDeg = MinRotationDeltaDeg,
                ImageSize = imageSize,
                AcceptFastMovement = AcceptFastMovement
            };
            return result;
        }

        /// <summary>
        /// Saves both frames when the pair is valid, or when invalid saving was requested. An
        /// invalid pair gets its validity name in parentheses in the file name, for example
        /// "(InvalidMovesTooFast)", while a valid pair gets none.
        /// </summary>
        private async Task SaveGridImages(ImageB firstImage, ImageB secondImage,
            DetectedGridValidityType validity, bool saveInvalidImages)
        {
            // NOTE: images are either valid or debug mode is on and images saving delay required passed
            if (validity == DetectedGridValidityType.Valid || saveInvalidImages)
            {
                var imageNamePart = validity != DetectedGridValidityType.Valid
                    ? $"({validity})"
                    : string.Empty;

                await _imageStorageService.SaveImagesAsync(
                    firstImage,
                    secondImage,
                    imageNamePart);
            }
        }

        /// <summary>
        /// When a bar of the error graph is picked outside a detection session, it redraws that
        /// accepted position's grids and coordinate systems on the canvas.
        /// </summary>
        private void DetectionResultsGraphVmOnGridErrorBarSelected(object sender, int selectedBarIndex)
        {
            // CAUTION: displaying grid hulls while calibration is in progress is not supported!
            if (IsDetectionInProgress)
            {
                // During a session the overlays belong to live detection, so the selection is
                // ignored.
                return;
            }

            // hide the hull visualization, if any, to eliminate the reason of misleading
            ClearCanvasDetectedGridInfo();

            var detectedGridPositions = _detectedGridDtos[SelectedPairIndex];

            // The bar index is used as an index into the accepted positions; an out-of-range index
            // leaves the canvas empty.
            if (selectedBarIndex < 0 || selectedBarIndex >= detectedGridPositions.Count)
            {
                return;
            }

            var (firstGrid, secondGrid) = detectedGridPositions[selectedBarIndex];

            // The first grid gets overlay index 0 and the second index 1, just as in live
            // detection.
            DisplayDetectedCalibrationGrids(firstGrid, detectedGridPositions[selectedBarIndex].Item2);
            DisplayDetectedCoordinateSystems(firstGrid.CoordInfo, secondGrid.CoordInfo);
        }

        /// <summary>
        /// Returns the step to the state before InitializeAsync: results, settings, timers, canvas,
        /// selection and overlays. The order matters because the pair setter throws during
        /// detection and indexes the per-pair lists when given a non-null pair.
        /// </summary>
        public void Cleanup()
        {
            DetectionResultsGraphVm.ClearErrors();

            // The per-pair lists are emptied first; later getters stay safe because their index
            // checks return null or 0.
            _alignmentGrids.Clear();
            _computedCameraModels.Clear();
            _computedStereoPoses.Clear();
            _detectedGridDtos.Clear();
            _calibrationSettings = null;
            _lastDetectedGridDtos = null;

            DecimationType = ImageDecimationType.None;
            // Cleared before the pair is set to null below, because that setter throws while
            // detection is in progress.
            IsDetectionInProgress = false;
            IsGraphExpanded = false;
            MaxReprojectionErrorPx = DefaultMaxReprojectionErrorPx;
            BestRecentDetectionValidity = DetectedGridValidityType.Unknown;

            _detectionValidityRetentionTimer.Stop();
            _detectionFailureWarningTimer.Stop();
            _numberOfRotationXPositionsNeeded = _numberOfRotationYPositionsNeeded = 0;

            _cameraImageSizes = null;
            // Passing no sizes clears the canvas images, and _cameraImageSizes is null so
            // SetCanvas does not restore them.
            ImageCanvas?.InitializeImages(Array.Empty<Size2I>(), false);
            ImageCanvas?.ResetToolbarToDefault();

            // The null pair takes the setter's early return, so the emptied lists are not indexed.
            SelectedCameraPair = null;
            AvailableCameraPairs = null;
            IsModificationOfExisting = false;
            GridUnitDistance = 0;

            // Clears overlays, hulls and angle lists; the accepted grids were already dropped with
            // _detectedGridDtos above.
            ClearAllDetectedGridInfo();
            _originalCoordinateSystemDtos = null;
            _originalCoordinateSystemVms.Clear();
            IsOriginalCoordinateSystemAvailable = false;
            IsOriginalCoordinateSystemVisible = false;

            // Nulled last; the next pair selection looks for shared models again.
            _firstSharedCameraModel = null;
            _secondSharedCameraModel = null;
        }

        /// <summary>
        /// Resets the visual progress of a session: overlays, both cameras' hulls and the collected
        /// angles. The accepted grids are kept, so graph selection and clipping still work
        /// afterwards.
        /// </summary>
        private void ClearAllDetectedGridInfo()
        {
            ClearCanvasDetectedGridInfo();

            foreach (var detectedGridHulls in CameraDetectedGridHulls)
            {
                detectedGridHulls.Clear();
            }

            _detectedXAngles.Clear();
            _detectedYAngles.Clear();

            // Both progress values drop to 0 only once the targets are also 0, since the lists are
            // now empty.
            OnPropertyChanged(nameof(RotationXProgressValue));
            OnPropertyChanged(nameof(RotationXProgressFull));
            OnPropertyChanged(nameof(RotationYProgressValue));
            OnPropertyChanged(nameof(RotationYProgressFull));
        }

        /// <summary>
        /// Looks up a reusable model for each camera of the selected pair. The pair setter calls it
        /// after the image sizes are set, so the models are known before detection starts.
        /// </summary>
        private void UpdateSharedCameraModels()
        {
            if (SelectedCameraPair == null)
            {
                throw new ArgumentNullException(nameof(SelectedCameraPair));
            }

            _firstSharedCameraModel = FindSharedCameraModel(SelectedCameraPair.FirstCameraInfo.CameraId);
            _secondSharedCameraModel = FindSharedCameraModel(SelectedCameraPair.SecondCameraInfo.CameraId);
        }

        /// <summary>
        /// Returns the model of the first other pair, in list order, that is computed and contains
        /// the camera, or null. Example: with pairs (A,B) and (B,C), and (A,B) computed, selecting
        /// (B,C) reuses B's model from the second slot of (A,B), while C has none and is computed.
        /// </summary>
        private IComputedCameraModel FindSharedCameraModel(string cameraId)
        {
            if (AvailableCameraPairs == null)
            {
                throw new ArgumentNullException(nameof(AvailableCameraPairs));
            }

            // IMPORTANT: sharing model is only possible if some other configuration contains this camera,
            // and it is already computed.
            for (var i = 0; i < AvailableCameraPairs.Count; i++)
            {
                // The selected pair is skipped, so recomputing a pair never reuses its own models.
                if (i == SelectedPairIndex)
                {
                    continue;
                }

                var calibModel = _computedCameraModels[i];
                if (calibModel == null)
                {
                    continue;
                }

                var availablePair = AvailableCameraPairs[i];
                // The camera's position in the other pair decides which model of that pair is
                // returned.
                if (availablePair.FirstCameraInfo.CameraId == cameraId)
                {
                    return calibModel.Value.First;
                }

                if (availablePair.SecondCameraInfo.CameraId == cameraId)
                {
                    return calibModel.Value.Second;
                }
            }

            return null;
        }


        #region INotifyPropertyChanged

        /// <summary>
        /// Passing null through OnErrorMessageRequested clears any message shown; the start and
        /// finish handlers do this.
        /// </summary>
        public event EventHandler<ErrorMessageRequestedEventArgs> ErrorMessageRequested;
        private void OnErrorMessageRequested(string errorMessage)
        {
            var args = new ErrorMessageRequestedEventArgs(errorMessage);
            ErrorMessageRequested?.Invoke(this, args);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var args = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, args);
        }

        #endregion

        #region Visualization

        /// <summary>
        /// Adds an overlay for each non-null grid, using its position in the argument list as the
        /// camera index; a second-camera grid keeps index 1 even when the first is null.
        /// </summary>
        private void DisplayDetectedCalibrationGrids(params DetectedGridDto[] detectedGrids)
        {
            for (var i = 0; i < detectedGrids.Length; i++)
            {
                var detectedGrid = detectedGrids[i];
                if (detectedGrid == null)
                {
                    continue;
                }

                var gridVm = new CalibrationGridViewModel(detectedGrid, i);
                _detectedCalibGridVms.Add(gridVm);
            }
        }

        /// <summary>
        /// New coordinate systems are added on top of whatever the overlay already holds, so
        /// callers clear it first.
        /// </summary>
        private void DisplayDetectedCoordinateSystems(params CoordinateSystemPointsDto[] coordInfos)
        {
            DisplayCoordinateSystems(coordInfos, _detectedCoordinateSystemVms);
        }

        /// <summary>
        /// Shows the original coordinate systems of the selected pair, taken from the two entries
        /// at 2*index and 2*index+1; for pair 1 these are entries 2 and 3.
        /// </summary>
        private void RefreshOriginalCoordinateSystemsIfAny()
        {
            if (_originalCoordinateSystemDtos == null)
            {
                return;
            }

            // The loaded list needs at least 2*(index+1) entries for the selected pair, otherwise
            // indexing throws.
            var subrange = new[]
            {
                _originalCoordinateSystemDtos[0 + SelectedPairIndex * 2], // first
                _originalCoordinateSystemDtos[1 + SelectedPairIndex * 2] // second
            };

            // Cleared before filling, so switching pairs replaces the shown systems instead of
            // adding to them.
            _originalCoordinateSystemVms.Clear();
            DisplayCoordinateSystems(subrange, _originalCoordinateSystemVms);
        }

        /// <summary>
        /// Adds one view model per non-null entry to the given collection, keeping the entry's
        /// position as its camera index so a skipped null does not shift the other camera.
        /// </summary>
        private static void DisplayCoordinateSystems(
            IReadOnlyList<CoordinateSystemPointsDto> coordInfos,
            ICollection<ICoordinateSystemViewModel> overlay)
        {
            for (var i = 0; i < coordInfos.Count; i++)
            {
                var coordInfo = coordInfos[i];
                if (coordInfo == null)
                {
                    continue;
                }

                var coordSysVm = new CoordinateSystemViewModel(coordInfo, i);
                overlay.Add(coordSysVm);
            }
        }

        /// <summary>
        /// Removes only the canvas overlays; hulls and angles are left for
        /// ClearAllDetectedGridInfo.
        /// </summary>
        private void ClearCanvasDetectedGridInfo()
        {
            _detectedCalibGridVms.Clear();
            _detectedCoordinateSystemVms.Clear();
        }

        #endregion
    }
}
