/*
 * Guides a wizard step that places a coordinate system on each selected stereo camera pair. It
 * detects a calibration grid seen by both cameras of the pair, and can then check and compensate
 * the scale against a certified length. InitializeAsync must run first: it takes the selected
 * pairs and their stereo poses from the shared wizard data, builds the camera accessor and the
 * image batch collector, loads the global calibration settings and, when an existing calibration
 * is edited, its original coordinate systems. The detect command grabs one image per camera and
 * detects the grid for each pair. When all marker results are Ok and the orientations agree, it
 * turns the stereo poses into ComputedCalibrations. The apply-scale and validate commands can only
 * execute once ComputedCalibrations is set; they reuse _lastDetectionResults by pair index.
 * Failures reach the view through ErrorsChanged, and Cleanup clears the shared state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Calibration.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.DataTypes;
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.Options;
using MideNia.Common.Resources;
using MideNia.Common.Wizard;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MaterialDesignThemes.Wpf;
using MediatR;
using Prism.Commands;
using Utils.Common.Extensions;
using Utils.Logger;
using Utils.Wpf.Interfaces;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels;
using Strings = MideNia.Calibration.Resources.Strings;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// Step for the creation of a coordinate system in form of a co-planar stereo pair of grids.
    /// </summary>
    public class StereoCoordinateSystemGridStrategyVm : IStereoCoordinateSystemGridStrategyVm
    {
        /// <summary>
        /// Prefix for grid coordinates image file to distinguish between Stereo and standalone calibrations.
        /// </summary>
        private const string ImageFilePrefix = "_grid-cs";

        /// <summary>
        /// Class-wide logger, used by the catch blocks and passed to WithLogger for the
        /// fire-and-forget command tasks.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(StereoCoordinateSystemGridStrategyVm));

        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly IGridDetectionService _gridDetectionService;
        private readonly IStereoCameraAccessorFactory _stereoCameraAccessorFactory;
        private readonly IStereoCoordinateSystemService _stereoCoordinateSystemService;
        private readonly IStereoCalibrationImageStorageService _imageStorageService;
        private readonly IImageBatchCollectorFactory _imageBatchCollectorFactory;
        private readonly ISuccessfulCoordinateSystemDetectionFinder _successfulCoordinateSystemDetectionFinder;
        private readonly IScaleValidationService _scaleValidationService;
        private readonly IDebugImagesStorageService _visibleImagesStorageService;

        /// <summary>
        /// Created in InitializeAsync from the selected pairs and set to null by Cleanup. While it
        /// is null the command handlers throw, and AreSecondaryCamerasShown only flips its flag.
        /// </summary>
        private IStereoCameraAccessor? _stereoCameraAccessor;
        /// <summary>
        /// A new collector is created on every InitializeAsync. Only ValidateAsync reads it, to
        /// gather the image batches for scale validation.
        /// </summary>
        private IImageBatchCollector? _imageBatchCollector;
        /// <summary>
        /// Pair infos in selection order. Their Count sizes the marker result array (two slots per
        /// pair) and decides whether NotifyErrors checks orientation consistency.
        /// </summary>
        private IReadOnlyList<StereoCameraInfoDto> _pairInfos;
        /// <summary>
        /// Filled only when an existing calibration is modified. It is read as interleaved: even
        /// indices belong to the primary view and odd indices to the secondary view, as
        /// GetShownOriginalCoordinateSystems filters them.
        /// </summary>
        private IReadOnlyList<CoordinateSystemPointsDto> _originalCoordinateSystems;
        /// <summary>
        /// Holds one entry per pair where both grids were found, in pair order. Each entry also
        /// keeps the UniformScale returned by the last DetectCoordinateSystems call, so the next
        /// call can start from it.
        /// </summary>
        private readonly ObservableCollection<DetectionResultVm> _lastDetectionResults = new();
        /// <summary>
        /// The canvas overlay collections are exposed only through ReadOnlyObservableCollection
        /// wrappers, so the view sees every Clear and Add while only this class changes them.
        /// </summary>
        private readonly ObservableCollection<ICalibrationGridViewModel> _detectedCalibGrids = new();
        private readonly ObservableCollection<ICoordinateSystemViewModel> _detectedCoordinateSystems = new();
        /// <summary>
        /// Rebuilt in full by RefreshOriginalCoordinateSystemsIfAny whenever the original systems
        /// are loaded or the shown camera set changes.
        /// </summary>
        private readonly ObservableCollection<ICoordinateSystemViewModel> _originalCoordinateLines = new();
        /// <summary>
        /// One computed pose per selected pair, index-aligned with _pairInfos. It supplies the
        /// camera models for grid detection and the input of the first DetectCoordinateSystems
        /// call.
        /// </summary>
        private IReadOnlyList<IComputedCalibration3D> _stereoPoses;
        private CalibrationSettingsDto? _calibrationSettings;
        /// <summary>
        /// Image sizes of the currently shown cameras. A non-null value tells SetCanvas that
        /// InitializeAsync has already run, so a canvas attached later still gets images and
        /// rotation.
        /// </summary>
        private Size2I[]? _cameraImageSizes;
        /// <summary>
        /// Taken from the stereo pose step so that a canvas attached after initialization shows the
        /// same rotation. Cleanup resets it to None.
        /// </summary>
        private ImageCanvasRotationDto _initialCanvasRotation;
        private bool _isActivated;
        private bool _isCanvasHidden;
        private bool _isProgressDialogShown;
        private bool _isOriginsDistanceShown;
        private bool _isOriginalCoordinateSystemAvailable;
        private bool _isOriginalCoordinateSystemVisible;
        private bool _areSecondaryCamerasShown;
        private bool _isModificationOfExisting;
        /// <summary>
        /// Set only after a validation has finished. A new detection and the start of each
        /// validation clear it, so ValidateAsync asks before overriding an earlier result.
        /// </summary>
        private bool _isCalibrationValidated;
        /// <summary>
        /// One-shot flag: the next RefreshShownImagesAsync that gets images saves them and clears
        /// the flag.
        /// </summary>
        private bool _isSaveVisibleImagesRequested;
        private bool _isScaleValidationEnabled;
        private string? _lengthUnitName;
        private string? _workingDistancesInfo;
        private string? _pixelSizesInfo;
        private CalibrationGridBackgroundType _gridBackground;
        private double _gridUnitDistance;
        private double _originsDistance;
        private GridPositionViewModel? _selectedGridPosition;
        /// <summary>
        /// Null until the first successful detection. Through HasComputedCalibration it controls
        /// whether the apply-scale and validate commands can execute, and whether
        /// GetValidationErrors reports the step as incomplete.
        /// </summary>
        private IReadOnlyList<IComputedCalibration3D>? _computedCalibrations;
        private IReadOnlyList<Rectangle2I>? _alignmentGrids;
        private IImageCanvasView? _imageCanvas;

        /// <summary>
        /// Creates an instance of <see cref="StereoCoordinateSystemGridStrategyVm"/>.
        /// </summary>
        /// <param name="mediator">Application mediator.</param>
        /// <param name="dialogService">Dialog service.</param>
        /// <param name="visibleImagesStorageService">Service for debugging images storage.</param>
        /// <param name="gridDetectionService">Service for calibration grid detection.</param>
        /// <param name="stereoCameraAccessorFactory">Factory for stereo camera accessor.</param>
        /// <param name="stereoCoordinateSystemService">Service for coordinate system detection.</param>
        /// <param name="imageStorageService">Service for temporary storage of images for stereo calibration.</param>
        /// <param name="imageBatchCollectorFactory">Factory for image batch collector used during validation.</param>
        /// <param name="successfulCoordinateSystemDetectionFinder">Finder of stereo camera pairs whose grids were detected for all images.</param>
        /// <param name="scaleValidationService">Service for scale validation.</param>
        public StereoCoordinateSystemGridStrategyVm(IMediator mediator,
            IDialogService dialogService,
            IGridDetectionService gridDetectionService,
            IStereoCameraAccessorFactory stereoCameraAccessorFactory,
            IStereoCoordinateSystemService stereoCoordinateSystemService,
            IStereoCalibrationImageStorageService imageStorageService,
            IImageBatchCollectorFactory imageBatchCollectorFactory,
            ISuccessfulCoordinateSystemDetectionFinder successfulCoordinateSystemDetectionFinder,
            IScaleValidationService scaleValidationService,
            IDebugImagesStorageService visibleImagesStorageService)
        {
            _mediator = mediator;
            _dialogService = dialogService;
            _gridDetectionService = gridDetectionService;
            _stereoCameraAccessorFactory = stereoCameraAccessorFactory;
            _stereoCoordinateSystemService = stereoCoordinateSystemService;
            _imageStorageService = imageStorageService;
            // The prefix is set on the injected storage service before any detection saves images
            // through it, so every image pair saved by OnDetectCalibrationGridCommandAsync carries
            // it.
            _imageStorageService.SetFilePrefix(ImageFilePrefix);
            _imageBatchCollectorFactory = imageBatchCollectorFactory;
            _successfulCoordinateSystemDetectionFinder = successfulCoordinateSystemDetectionFinder;
            _scaleValidationService = scaleValidationService;
            _visibleImagesStorageService = visibleImagesStorageService;
            // Empty arrays instead of null let GetShownOriginalCoordinateSystems and the Any
            // checks in InitializeAsync run safely before or after a session.
            _pairInfos = Array.Empty<StereoCameraInfoDto>();
            _originalCoordinateSystems = Array.Empty<CoordinateSystemPointsDto>();
            _stereoPoses = Array.Empty<IComputedCalibration3D>();
            // The wrappers are created once over the private collections, so bindings keep the
            // same instances while the contents are cleared and refilled.
            LastDetectionResults = new ReadOnlyObservableCollection<DetectionResultVm>(_lastDetectionResults);
            DetectedCalibGrids = new ReadOnlyObservableCollection<ICalibrationGridViewModel>(_detectedCalibGrids);
            DetectedCoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_detectedCoordinateSystems);
            OriginalCoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_originalCoordinateLines);
            ScaleValidationOptions = new ScaleValidationOptions(mediator, true);
            // DelegateCommand takes a synchronous action, so the async handler is started without
            // being awaited. The returned task goes to WithLogger(Log), which also covers the
            // Logic error exceptions thrown by the handler.
            DetectCalibrationGridCommand = new DelegateCommand(() => OnDetectCalibrationGridCommandAsync().WithLogger(Log));
            // Enabled only once a calibration exists. ObservesProperty re-queries CanExecute when
            // PropertyChanged names HasComputedCalibration. The ComputedCalibrations setter raises
            // that name explicitly, because HasComputedCalibration has no setter of its own.
            ApplyDetectedScaleCommand = new DelegateCommand(() => OnApplyDetectedScaleAsync().WithLogger(Log), () => HasComputedCalibration)
                .ObservesProperty(() => HasComputedCalibration);

            // Uses the same gating as apply-scale, because validation measures and rescales the
            // ComputedCalibrations produced by detection.
            ValidateCommand = new DelegateCommand(() => ValidateAsync().WithLogger(Log),
                    () => HasComputedCalibration)
                .ObservesProperty(() => HasComputedCalibration);

            // Starts from the dialog service's current state, then follows every
            // PossibleAirspaceProblemNotification. The subscription runs the handler through
            // SubscribeUi, so the view is notified from that path.
            IsCanvasHidden = dialogService.IsDialogOpen;
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(nt => IsCanvasHidden = nt.AnyModalDialogOpen);
        }

        /// <summary>
        /// Returns whether 2D calibration has been computed.
        /// </summary>
        public bool HasComputedCalibration => ComputedCalibrations != null;

        /// <summary>
        /// Specifies whether the canvas is hidden by containing window.
        /// </summary>
        public bool IsCanvasHidden
        {
            get => _isCanvasHidden;
            private set
            {
                // Equality guard: each backing-field setter in this class raises PropertyChanged
                // only on a real change, which avoids redundant binding updates.
                if (_isCanvasHidden == value)
                    return;

                _isCanvasHidden = value;
                // CallerMemberName in OnPropertyChanged fills in the property name, here
                // IsCanvasHidden.
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public event EventHandler<string>? ErrorsChanged;

        /// <inheritdoc />
        public bool ConfirmDiscard => true;

        /// <inheritdoc />
        public bool IsActivated
        {
            get => _isActivated;
            set
            {
                if (_isActivated == value)
                    return;

                _isActivated = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public bool IsProgressDialogShown
        {
            get => _isProgressDialogShown;
            private set
            {
                // Set to true for the whole detection run and reset in its finally block, so the
                // indicator disappears on every exit path.
                if (_isProgressDialogShown == value)
                    return;

                _isProgressDialogShown = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Specifies whether origins distance is shown in the UI.
        /// </summary>
        public bool IsOriginsDistanceShown
        {
            get => _isOriginsDistanceShown;
            private set
            {
                // Set by InitializeAsync to true only when more than one pair is selected, because
                // OriginsDistance then feeds the baseline offset passed to ConfigureLayout.
                if (_isOriginsDistanceShown == value)
                    return;

                _isOriginsDistanceShown = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Specifies whether the <see cref="OriginalCoordinateLines"/> are present, i.e. if coordinate system is modified and contains original coordinate system.
        /// </summary>
        public bool IsOriginalCoordinateSystemAvailable
        {
            get => _isOriginalCoordinateSystemAvailable;
            private set
            {
                if (_isOriginalCoordinateSystemAvailable == value)
                    return;

                _isOriginalCoordinateSystemAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Specifies if original coordinate system should be visible.
        /// </summary>
        public bool IsOriginalCoordinateSystemVisible
        {
            get => _isOriginalCoordinateSystemVisible;
            set
            {
                if (_isOriginalCoordinateSystemVisible == value)
                    return;

                _isOriginalCoordinateSystemVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Specifies whether calibration is being modified from already existing one.
        /// </summary>
        public bool IsModificationOfExisting
        {
            get => _isModificationOfExisting;
            set
            {
                if (_isModificationOfExisting == value)
                    return;

                _isModificationOfExisting = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public bool AreSecondaryCamerasShown
        {
            get => _areSecondaryCamerasShown;
            set
            {
                // Switching between the primary and secondary camera sets rebuilds the canvas from
                // stored data; it does not detect again.
                if (_areSecondaryCamerasShown == value)
                    return;

                _areSecondaryCamerasShown = value;
                OnPropertyChanged();

                // Skipped while no accessor exists. Cleanup sets the accessor to null before
                // resetting this flag, so its reset does not touch the canvas or request images.
                if (_stereoCameraAccessor != null)
                {
                    // The negated flag is passed here just as in the detection-result queries
                    // below, so one argument value selects the same camera set in every call. The
                    // canvas is then re-initialized with that set's sizes.
                    _cameraImageSizes = _stereoCameraAccessor.GetImageAoIs(!AreSecondaryCamerasShown)
                        .Select(o => o.Size)
                        .ToArray();

                    ImageCanvas?.InitializeImages(_cameraImageSizes, true);

                    // Overlays are redrawn only if detection has produced results. Each stored
                    // pair result supplies the grid and coordinate system for the camera set now
                    // shown.
                    if (_lastDetectionResults.Any())
                    {
                        _detectedCalibGrids.Clear();
                        _detectedCoordinateSystems.Clear();

                        CalibrationUtils.DisplayDetectedCalibrationGrids(
                            _lastDetectionResults.Select(res => res.GetDetectedGrid(!AreSecondaryCamerasShown)).ToArray(),
                            _detectedCalibGrids);
                        // The current OriginsDistance is passed in, so redrawn coordinate systems
                        // use its present value rather than the value at detection time.
                        CalibrationUtils.DisplayDetectedCoordinateSystems(
                            _lastDetectionResults.Select(res => res.GetCoordinateSystemPoints(!AreSecondaryCamerasShown)).ToArray(),
                            _detectedCoordinateSystems,
                            OriginsDistance);
                    }

                    // Re-filters the original coordinate systems by index parity so that they
                    // match the newly shown camera set.
                    RefreshOriginalCoordinateSystemsIfAny();

                    // Started without awaiting. A failure is logged and reported through the
                    // dialog service with the UpdateImagesFailed text.
                    RefreshShownImagesAsync().WithLogger(Log, _dialogService, MideNia.Common.Resources.Strings.UpdateImagesFailed);

                    // AlignmentGrids is notified again only when switching back to the primary
                    // set; its value itself is not changed here.
                    if (!_areSecondaryCamerasShown)
                    {
                        OnPropertyChanged(nameof(AlignmentGrids));
                    }
                }
            }
        }

        /// <inheritdoc />
        public string? LengthUnitName
        {
            get => _lengthUnitName;
            private set
            {
                // Ordinal comparison: any difference in characters, including case, counts as a
                // change and raises PropertyChanged.
                if (string.Equals(_lengthUnitName, value, StringComparison.Ordinal))
                    return;

                _lengthUnitName = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public string? WorkingDistancesInfo
        {
            get => _workingDistancesInfo;
            private set
            {
                if (string.Equals(_workingDistancesInfo, value, StringComparison.Ordinal))
                    return;

                _workingDistancesInfo = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public string? PixelSizesInfo
        {
            get => _pixelSizesInfo;
            private set
            {
                if (string.Equals(_pixelSizesInfo, value, StringComparison.Ordinal))
                    return;

                _pixelSizesInfo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Short header text for help region. 
        /// </summary>
        public string InstructionsHeaderText => Strings.PlaceGridIntoFoV;

        /// <summary>
        /// Represents the icon that should be shown in help region.
        /// </summary>
        public PackIconKind InstructionsIconKind => PackIconKind.InformationOutline;

        /// <inheritdoc />
        public CalibrationGridBackgroundType GridBackground
        {
            get => _gridBackground;
            set
            {
                if (_gridBackground == value)
                    return;

                _gridBackground = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public double GridUnitDistance
        {
            get => _gridUnitDistance;
            set
            {
                // Exact double comparison: any differing value raises PropertyChanged, and
                // GetGridInfo picks the new value up at the next detection.
                if (_gridUnitDistance == value)
                    return;

                _gridUnitDistance = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public double OriginsDistance
        {
            get => _originsDistance;
            set
            {
                if (_originsDistance == value)
                    return;

                _originsDistance = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Currently selected type of the calibration grid.
        /// </summary>
        public GridPositionViewModel? SelectedGridPosition
        {
            get => _selectedGridPosition;
            private set
            {
                if (Equals(_selectedGridPosition, value))
                    return;

                _selectedGridPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Specifies whether validation through the scale compensation factor will be enabled.
        /// </summary>
        public bool IsScaleValidationEnabled
        {
            get => _isScaleValidationEnabled;
            private set
            {
                if (_isScaleValidationEnabled == value)
                    return;

                _isScaleValidationEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Options for the scale validation.
        /// </summary>
        public ScaleValidationOptions ScaleValidationOptions { get; }

        /// <inheritdoc />
        public ReadOnlyObservableCollection<DetectionResultVm> LastDetectionResults { get; }

        /// <inheritdoc />
        public ReadOnlyObservableCollection<ICalibrationGridViewModel> DetectedCalibGrids { get; }

        /// <inheritdoc />
        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> DetectedCoordinateLines { get; }

        /// <inheritdoc />
        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> OriginalCoordinateLines { get; }

        /// <summary>
        /// Specifies computed calibrations for camera pairs.
        /// </summary>
        public IReadOnlyList<IComputedCalibration3D>? ComputedCalibrations
        {
            get => _computedCalibrations;
            private set
            {
                // Every value assigned here is either null or a new array from
                // DetectCoordinateSystems. Arrays compare by reference, so each recomputation
                // notifies.
                if (Equals(_computedCalibrations, value))
                    return;

                _computedCalibrations = value;
                // HasComputedCalibration is derived from this value, so its notification is raised
                // explicitly. This also triggers the ObservesProperty re-query of both gated
                // commands.
                OnPropertyChanged(nameof(HasComputedCalibration));
                OnPropertyChanged(nameof(ComputedCalibrations));
            }
        }

        /// <summary>
        /// Rectangles (one per image) representing the alignment grid region, while skipping pads.
        /// </summary>
        public IReadOnlyList<Rectangle2I>? AlignmentGrids
        {
            get => _alignmentGrids;
            set
            {
                if (Equals(_alignmentGrids, value))
                    return;

                _alignmentGrids = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Image canvas.
        /// </summary>
        public IImageCanvasView? ImageCanvas
        {
            get => _imageCanvas;
            private set
            {
                if (Equals(_imageCanvas, value))
                    return;

                _imageCanvas = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public ICommand DetectCalibrationGridCommand { get; }

        /// <inheritdoc />
        public ICommand ApplyDetectedScaleCommand { get; }

        /// <inheritdoc />
        public ICommand ValidateCommand { get; }

        /// <inheritdoc />
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <inheritdoc />
        public void RequestSaveVisibleImages()
        {
            // Nothing is saved here; RefreshShownImagesAsync saves the images it displays next and
            // then clears the flag.
            _isSaveVisibleImagesRequested = true;
        }

        /// <inheritdoc />
        public void SetCanvas(IImageCanvasView imageCanvas)
        {
            // The canvas may arrive before or after InitializeAsync. If it arrives after, the
            // stored rotation and image sizes are applied here. If it arrives before,
            // InitializeAsync applies them to the already attached canvas.
            ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));

            if (_cameraImageSizes != null)
            {
                ImageCanvas.CanvasRotation = _initialCanvasRotation;
                ImageCanvas.InitializeImages(_cameraImageSizes, false);
            }
        }

        /// <inheritdoc />
        public async Task InitializeAsync(SharedStereoCalibrationWizardData sharedData)
        {
            // The strategy selection and stereo pose steps must have run, because their selected
            // strategy, poses, rotation and grid unit distance are read below.
            if (sharedData.CoordinateSystemStrategySelectionStep == null)
                throw new InvalidOperationException("Logic error - coordinate system strategy selection step is not set.");

            if (sharedData.StereoPoseStep == null)
                throw new InvalidOperationException("Logic error - stereo pose step is not set."); 

            // A fresh collector for each initialization, used later only by ValidateAsync.
            _imageBatchCollector = _imageBatchCollectorFactory.Create();

            var selectedCameraPairs = sharedData.CameraSelectionStep?.SelectedPairInfo;
            if (selectedCameraPairs == null)
                throw new InvalidOperationException("Logic error - cameras is not selected.");

            var stereoPoses = sharedData.StereoPoseStep.ComputedStereoPoses;
            // Poses are indexed by pair index during detection and validation, so there must be
            // exactly one pose per selected pair. A null entry is rejected below for the same
            // reason.
            if (stereoPoses.Count != selectedCameraPairs.Count)
                throw new InvalidOperationException("Logic error - number of stereo poses must match number of selected camera pairs.");

            if (stereoPoses.Any(o => o == null))
                throw new InvalidOperationException("Logic error - stereo poses is not defined.");

            _stereoPoses = stereoPoses.Where(o => o != null).ToArray();

            // Pairs keep their selection order and their first/second camera order. The accessor's
            // pair index i therefore matches _pairInfos[i] and _stereoPoses[i].
            var cameraPairs = selectedCameraPairs
                .Select(o => new StereoCameraPair(o.FirstCameraInfo.CameraId, o.SecondCameraInfo.CameraId)).ToList();
            _pairInfos = selectedCameraPairs;
            _stereoCameraAccessor = _stereoCameraAccessorFactory.Create(cameraPairs);

            // Sizes are taken for the camera set selected by the current AreSecondaryCamerasShown
            // value. SetCanvas reuses them if the canvas is attached later.
            _cameraImageSizes = _stereoCameraAccessor.GetImageAoIs(!AreSecondaryCamerasShown)
                .Select(o => o.Size).ToArray();

            ImageCanvas?.InitializeImages(_cameraImageSizes, false);

            _initialCanvasRotation = sharedData.StereoPoseStep.CanvasRotation;
            if (ImageCanvas != null)
            {
                ImageCanvas.CanvasRotation = _initialCanvasRotation;
            }
            
            LengthUnitName = sharedData.UnitName;

            // Grid, thickness and distance defaults come from the DefaultSettings of the global
            // calibration settings. The scale validation defaults come from the same response.
            var globalSettings = await _mediator.Send(new GetGlobalCalibrationSettings());
            _calibrationSettings = globalSettings.DefaultSettings;
            GridBackground = _calibrationSettings.GridInfo.LightBackground
                ? CalibrationGridBackgroundType.Light
                : CalibrationGridBackgroundType.Dark;
            IsOriginsDistanceShown = selectedCameraPairs.Count > 1;
            // The settings value is only a default. For example, settings giving 10 and a stereo
            // pose step with GridUnitDistance 12.5 leave 12.5, so both steps use the same grid
            // spacing.
            GridUnitDistance = _calibrationSettings.GridInfo.UnitDistance;
            OriginsDistance = _calibrationSettings.CamerasDistance;
            if (sharedData.StereoPoseStep.GridUnitDistance.HasValue)
            {
                GridUnitDistance = sharedData.StereoPoseStep.GridUnitDistance.Value;
            }

            // Combines the chosen strategy with the grid and specimen thicknesses. Its
            // GetGridOffset is the reference-plane distance used for loading the originals, for
            // detection and for validation.
            SelectedGridPosition = new GridPositionViewModel(sharedData.CoordinateSystemStrategySelectionStep.SelectedStrategy)
            {
                GridThickness = _calibrationSettings.GridThickness, SpecimenThickness = _calibrationSettings.SpecimenThickness,
            };

            IsModificationOfExisting = sharedData.IsModificationOfExisting;

            if (IsModificationOfExisting)
            {
                // The original coordinate systems are loaded with the grid offset converted to
                // decimal, then turned into overlay lines for the shown camera set.
                _originalCoordinateSystems = await _mediator.Send(new GetCoordinateSystems3dForFile(sharedData.CalibrationId, (decimal)SelectedGridPosition.GetGridOffset(), null, null));

                RefreshOriginalCoordinateSystemsIfAny();
            }

            // Available only if at least one original entry is non-null. Visibility starts equal
            // to availability, so the original lines are shown by default when they exist.
            IsOriginalCoordinateSystemAvailable = _originalCoordinateSystems.Any(o => o != null);
            IsOriginalCoordinateSystemVisible = IsOriginalCoordinateSystemAvailable;
            
            // Scale validation is enabled only for a fiducial grid combined with the
            // certified-grid default. Either flag being false disables it.
            IsScaleValidationEnabled = _calibrationSettings.GridInfo.IsGridFiducial
                && globalSettings.ScaleValidationDefaultSettings.UseCertifiedGrid;
            ScaleValidationOptions.UpdateFromDto(globalSettings.ScaleValidationDefaultSettings.Options);
        }

        /// <inheritdoc />
        public Task CommitAsync()
        {
            // The step has nothing to persist at commit; its result stays available through
            // ComputedCalibrations.
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public async Task OnActivateAsync()
        {
            // On activation the options finish their async activation before IsActivated is set.
            // Deactivation clears the flag first, in the reverse order.
            await ScaleValidationOptions.OnActivateAsync();
            ScaleValidationOptions.IsActivated = true;
        }

        /// <inheritdoc />
        public async Task OnDeactivateAsync()
        {
            ScaleValidationOptions.IsActivated = false;
            await ScaleValidationOptions.OnDeactivateAsync();
        }

        /// <inheritdoc />
        public string GetValidationErrors()
        {
            // An empty string means the step may be left. Only a missing calibration blocks it.
            if (HasComputedCalibration)
                return string.Empty;

            return Strings.CalibrationNotComputed;
        }

        /// <inheritdoc />
        public async Task RefreshShownImagesAsync()
        {
            // Both the canvas and the accessor are required, because the shown camera IDs come
            // from the accessor and the images go to the canvas.
            if (ImageCanvas == null)
                throw new ArgumentNullException($"{nameof(ImageCanvas)}");

            if (_stereoCameraAccessor == null)
                throw new ArgumentNullException($"{nameof(_stereoCameraAccessor)}");

            // Requests images only for the camera set that is currently shown, in the accessor's
            // order, to match the sizes the canvas was initialized with.
            var cameraIds = _stereoCameraAccessor.GetCameraIds(!AreSecondaryCamerasShown).ToArray();
            using var images = await _mediator.Send(new GetLastCameraImages(true, cameraIds));
            // When no images come back, the method returns silently, and a pending save request
            // stays set for the next refresh.
            if (images == null)
                return;

            var imagesToDisplay = images.Select(img => img.Image).ToArray();
            ImageCanvas.UpdateImages(imagesToDisplay);

            // The flag is cleared before the await, so a refresh that overlaps the save does not
            // save the images a second time.
            if (_isSaveVisibleImagesRequested)
            {
                _isSaveVisibleImagesRequested = false;
                await _visibleImagesStorageService.SaveImagesAsync(imagesToDisplay);
            }
        }

        /// <inheritdoc />
        public void Cleanup()
        {
            // The accessor is set to null first. That makes the AreSecondaryCamerasShown reset at
            // the end a plain flag change, without resizing the canvas or requesting images.
            _stereoCameraAccessor = null;
            _imageBatchCollector = null;
            _calibrationSettings = null;
            LengthUnitName = null;
            SelectedGridPosition = null;
            ComputedCalibrations = null;
            WorkingDistancesInfo = null;
            PixelSizesInfo = null;

            _lastDetectionResults.Clear();
            _detectedCalibGrids.Clear();
            _detectedCoordinateSystems.Clear();

            _initialCanvasRotation = ImageCanvasRotationDto.None;
            _pairInfos = Array.Empty<StereoCameraInfoDto>();
            _originalCoordinateSystems = Array.Empty<CoordinateSystemPointsDto>();
            _cameraImageSizes = null;
            _stereoPoses = Array.Empty<IComputedCalibration3D>();
            _isCalibrationValidated = false;

            // Empty sizes clear the canvas images before the toolbar is reset.
            ImageCanvas?.InitializeImages(Array.Empty<Size2I>(), false);
            ImageCanvas?.ResetToolbarToDefault();

            AreSecondaryCamerasShown = false;
        }

        /// <summary>
        /// The overlay index i is the position within the shown subset, not within the full
        /// interleaved list. A null entry is skipped but still uses up its index, so later entries
        /// keep their positions.
        /// </summary>
        private void RefreshOriginalCoordinateSystemsIfAny()
        {
            _originalCoordinateLines.Clear();
            var shownCoordinateSystems = GetShownOriginalCoordinateSystems();
            for (var i = 0; i < shownCoordinateSystems.Count; i++)
            {
                var coordinateSystem = shownCoordinateSystems[i];
                if (coordinateSystem != null)
                {
                    _originalCoordinateLines.Add(new CoordinateSystemViewModel(coordinateSystem, i));
                }
            }
        }

        /// <summary>
        /// Parity filter example: for originals [A0, B0, A1, B1], the primary view yields [A0, A1]
        /// and the secondary view yields [B0, B1].
        /// </summary>
        private IReadOnlyList<CoordinateSystemPointsDto> GetShownOriginalCoordinateSystems()
        {
            return _originalCoordinateSystems
                .Where((item, id) => AreSecondaryCamerasShown ? id % 2 == 1 : id % 2 == 0)
                .ToArray();
        }

        private async Task OnDetectCalibrationGridCommandAsync()
        {
            if (_stereoCameraAccessor == null)
                throw new InvalidOperationException("Logic error - StereoCameraAccessor must be initialized.");
            if (SelectedGridPosition == null)
                throw new InvalidOperationException("Logic error - selected grid position is not set.");

            // Asks for confirmation only when grids are already shown. A negative answer keeps the
            // previous results untouched.
            if (_detectedCalibGrids.Any()
                && (await _dialogService.ShowQuestion(Strings.GridAlreadyDetected, Strings.GridAlreadyDetectedForPairs)).IsNegative())
            {
                return;
            }

            IsProgressDialogShown = true;

            try
            {
                // Previously saved temporary images are cleared before this run saves a new image
                // pair for each camera pair.
                await _imageStorageService.ClearImagesAsync();

                // Old results and overlays are cleared, and an empty ErrorsChanged message clears
                // the shown error, before any new image is acquired. This happens even if the run
                // later stops early.
                _lastDetectionResults.Clear();
                _detectedCalibGrids.Clear();
                _detectedCoordinateSystems.Clear();
                ErrorsChanged?.Invoke(this, string.Empty);

                // Images are fetched for every unique camera, not just the shown set.
                // GetCameraIndex maps a pair index and side to a position in that image list.
                var cameraIdsList = _stereoCameraAccessor.UniqueCameraIds.ToArray();
                using var images = await _mediator.Send(new GetLastCameraImages(false, cameraIdsList));
                // Returning here still runs the finally block, so the progress indicator is
                // hidden; no error is raised.
                if (images == null)
                    return;

                // Two status slots per pair: slot 2i holds the first camera and slot 2i+1 the
                // second. Pair 1, for example, fills slots 2 and 3.
                var markerDetectionResults = new MarkerDetectionResultDto[_pairInfos.Count * 2];
                for (var pairIndex = 0; pairIndex < _pairInfos.Count; pairIndex++)
                {
                    var firstImage = images[_stereoCameraAccessor.GetCameraIndex(pairIndex, true)].Image;
                    var secondImage = images[_stereoCameraAccessor.GetCameraIndex(pairIndex, false)].Image;

                    await _imageStorageService.SaveImagesAsync(firstImage, secondImage, string.Empty);

                    // Built again for each pair from the current UI values, so changes to
                    // background or unit distance apply to the next detection.
                    var gridInfo = GetGridInfo();

                    // Both cameras of the pair are detected concurrently, each with its own camera
                    // model from that pair's stereo pose. Awaiting WhenAll returns the results in
                    // argument order.
                    var detectResults = await Task.WhenAll(
                        _gridDetectionService.TryDetectAsync(firstImage, gridInfo, _stereoPoses[pairIndex].Model0, CancellationToken.None),
                        _gridDetectionService.TryDetectAsync(secondImage, gridInfo, _stereoPoses[pairIndex].Model1, CancellationToken.None)
                    );

                    // Item1 is the detected grid, tested for null below. Item2 is the marker
                    // detection status, collected for NotifyErrors.
                    var detectedGridFirst = detectResults[0].Item1;
                    var detectedGridSecond = detectResults[1].Item1;

                    markerDetectionResults[pairIndex * 2] = detectResults[0].Item2;
                    markerDetectionResults[pairIndex * 2 + 1] = detectResults[1].Item2;
                    // A pair gets a detection result only when both grids were found, so
                    // _lastDetectionResults can hold fewer entries than there are pairs.
                    if (detectedGridFirst != null && detectedGridSecond != null)
                    {
                        var detectedGridVms = new DetectionResultVm(_pairInfos[pairIndex].CameraIdShortened, detectedGridFirst, detectedGridSecond);
                        _lastDetectionResults.Add(detectedGridVms);
                    }
                }

                // Overlays are drawn before the error check, so whatever was detected is visible
                // even when the run stops on errors.
                CalibrationUtils.DisplayDetectedCalibrationGrids(
                    _lastDetectionResults.Select(res => res.GetDetectedGrid(!AreSecondaryCamerasShown)).ToArray(),
                    _detectedCalibGrids);
                CalibrationUtils.DisplayDetectedCoordinateSystems(
                    _lastDetectionResults.Select(res => res.GetCoordinateSystemPoints(!AreSecondaryCamerasShown)).ToArray(),
                    _detectedCoordinateSystems,
                    OriginsDistance);

                // A marker error or mismatched orientation stops the run here, after ErrorsChanged
                // has reported the reason.
                if (NotifyErrors(markerDetectionResults, _lastDetectionResults))
                    return;

                var gridOffset = SelectedGridPosition.GetGridOffset();

                // The first computation always starts from the stereo poses, with the selected
                // grid offset as the distance to the reference plane.
                var computedCalibrations = DetectCoordinateSystems(_stereoPoses, gridOffset);

                // The orientation comes from the first pair; NotifyErrors has already required
                // agreement across pairs. Left or Right give a positive offset and other
                // orientations a negative one. For example, OriginsDistance 200 with Up gives
                // -200.
                var orientation = _lastDetectionResults[0].GetOrientation();
                var baselineOffset = orientation == CoordinateSystemOrientation.Left
                    || orientation == CoordinateSystemOrientation.Right
                    ? OriginsDistance
                    : -OriginsDistance;
                // Receives the new calibrations, the pair infos and the signed offset before the
                // array is published. Its return value is not used; the same array is assigned
                // next.
                _stereoCoordinateSystemService.ConfigureLayout(computedCalibrations, _pairInfos, baselineOffset);

                ComputedCalibrations = computedCalibrations;
                UpdateInfos(computedCalibrations, _stereoCameraAccessor);
                // A newly computed calibration has not been validated, so a later ValidateAsync
                // does not ask about overriding.
                _isCalibrationValidated = false;
            }
            catch (Exception exc)
            {
                Log.Error("The computation of 3D calibration from the detected grid failed.", exc);
                ErrorsChanged?.Invoke(this, Strings.ComputationFailed + " " + exc.Message);
            }
            finally
            {
                // Runs on the early image return, on the error return and after exceptions alike.
                IsProgressDialogShown = false;
            }
        }

        /// <summary>
        /// Re-runs the coordinate system detection on the current ComputedCalibrations instead of
        /// the stereo poses, reusing the stored grids and each pair's last UniformScale; no new
        /// images are taken.
        /// </summary>
        private async Task OnApplyDetectedScaleAsync()
        {
            if (_stereoCameraAccessor == null)
                throw new InvalidOperationException("Logic error - StereoCameraAccessor must be initialized.");
            if (ComputedCalibrations == null)
                throw new InvalidOperationException("Logic error - calibration has not been computed yet.");
            if (SelectedGridPosition == null)
                throw new InvalidOperationException("Logic error - selected grid position is not set.");

            // A negative answer to the confirmation leaves the calibrations unchanged.
            if ((await _dialogService.ShowQuestion(Strings.ApplyDetectedScale, Strings.ApplyDetectedScaleToAllCameras)).IsNegative())
                return;

            try
            {
                var gridOffset = SelectedGridPosition.GetGridOffset();

                // Replaces ComputedCalibrations with a new array, which raises the change
                // notifications; the working distances and pixel sizes are then recomputed.
                ComputedCalibrations = DetectCoordinateSystems(ComputedCalibrations, gridOffset);
                UpdateInfos(ComputedCalibrations, _stereoCameraAccessor);
            }
            catch (Exception exc)
            {
                Log.Error("Applying detected scale to the computed 3D calibration failed.", exc);
                ErrorsChanged?.Invoke(this, Strings.ApplyDetectedScaleFailed + " " + exc.Message);
            }
        }

        private async Task ValidateAsync()
        {
            if (_stereoCameraAccessor == null)
                throw new InvalidOperationException("Logic error - StereoCameraAccessor must be initialized.");
            if (_imageBatchCollector == null)
                throw new InvalidOperationException("Logic error - ImageBatchCollector must be initialized.");
            if (ComputedCalibrations == null)
                throw new InvalidOperationException("Logic error - calibration has not been computed yet.");
            if (SelectedGridPosition == null)
                throw new InvalidOperationException("Logic error - selected grid position is not set.");

            // Asks before repeating a validation that already finished. A negative answer keeps
            // the current scale factor.
            if (_isCalibrationValidated
                && (await _dialogService.ShowQuestion(Strings.ScaleAlreadyApplied, Strings.ScaleAlreadyAppliedOverride)).IsNegative())
            {
                return;
            }

            // Warns when the configured acquisition would take too long, and continues only on a
            // positive answer.
            if (ScaleValidationOptions.IsAcquisitionTimeTooLong)
            {
                string message = ScaleValidationOptions.AcquisitionTimeTooltip + " " + MideNia.Common.Resources.Strings.DoYouWantToContinue;
                if ((await _dialogService.ShowQuestion(MideNia.Common.Resources.Strings.Warning, message)).IsNegative())
                {
                    return;
                }
            }

            // Cleared before any work, so a cancelled or failed validation leaves the calibration
            // marked unvalidated.
            _isCalibrationValidated = false;

            // Every calibration's factor goes back to 1.0 before new images are measured. It stays
            // 1.0 if the user cancels, the validation fails or the apply dialog is declined.
            foreach (var calibration in ComputedCalibrations)
            {
                calibration.ChangeScaleCompensationFactor(1.0);
            }
            UpdateInfos(ComputedCalibrations, _stereoCameraAccessor);

            ErrorsChanged?.Invoke(this, string.Empty);

            try
            {
                // The same token source goes to the progress dialog and the batch collector, so
                // cancelling in the dialog can end the image wait.
                var cts = new CancellationTokenSource();
                ScaleValidationResultDto validationResult;

                using (_dialogService.ShowProgressDialog(MideNia.Common.Resources.Strings.ScaleValidationInProgress, true, cts))
                {
                    // Waits for ImageCount images from every unique camera. The batch is disposed
                    // when this block ends, after validation has used it.
                    using var imagesByCamera = await _imageBatchCollector.WaitForImagesAsync(_stereoCameraAccessor.UniqueCameraIds, ScaleValidationOptions.ImageCount, cts.Token);

                    // A cancelled wait returns silently, without an error message.
                    if (cts.IsCancellationRequested)
                        return;

                    // A null batch means fewer images than required arrived before the wait ended;
                    // this is reported as an acquisition failure.
                    if (imagesByCamera == null)
                    {
                        Log.Error("Image acquisition timed out before the required number of images was collected.");
                        ErrorsChanged?.Invoke(this, MideNia.Common.Resources.Strings.ImageAcquisitionFailed);
                        return;
                    }

                    // Pair i combines the two camera models of pose i with its two cameras' image
                    // lists, located in the batch through GetCameraIndex.
                    var imagesPerPair = _stereoPoses.Select((p, i) =>
                        new StereoCameraPairImagesWithModelsDto(p.Model0,
                            p.Model1,
                            imagesByCamera[_stereoCameraAccessor.GetCameraIndex(i, true)],
                            imagesByCamera[_stereoCameraAccessor.GetCameraIndex(i, false)])).ToList();
                    var gridInfo = GetGridInfo();
                    // Only one pair is validated: the first pair whose grid was found in all of
                    // its images. Its CameraPairIndex selects the matching calibration below.
                    var successfulCoordinateSystemDetectionCameraPairDto = await _successfulCoordinateSystemDetectionFinder.FindFirstValidCameraPairAsync(imagesPerPair, gridInfo);

                    if (successfulCoordinateSystemDetectionCameraPairDto == null)
                    {
                        Log.Error("Grid was not successfully detected in all images for any camera pair.");
                        ErrorsChanged?.Invoke(this, MideNia.Common.Resources.Strings.ScaleValidationInsufficientMeasurements);
                        return;
                    }

                    var gridOffset = SelectedGridPosition.GetGridOffset();
                    // Measures the found coordinate infos against the certified length at the grid
                    // offset. The result says whether compensation is needed, whether it is within
                    // limits, and the factor.
                    validationResult = _scaleValidationService.Validate(
                        ComputedCalibrations[successfulCoordinateSystemDetectionCameraPairDto.CameraPairIndex],
                        successfulCoordinateSystemDetectionCameraPairDto.FirstCoordInfos,
                        successfulCoordinateSystemDetectionCameraPairDto.SecondCoordInfos,
                        gridOffset,
                        ScaleValidationOptions.CertifiedLength
                    );
                }

                // Three outcomes: compensation is needed but out of limits (info, return, factor
                // stays 1.0); compensation is needed and valid (the user confirms, then the factor
                // is applied); no compensation is needed (success info).
                if (validationResult.IsScaleCompensationRequired)
                {
                    if (!validationResult.IsValid)
                    {
                        await _dialogService.ShowInfo(MideNia.Common.Resources.Strings.ScaleValidationFailed, Strings.ScaleValidationErrorExceedsAllowedLimit);
                        return;
                    }

                    var dialogVm = new ScaleValidationResultDialogViewModel(validationResult, MideNia.Common.Resources.Strings.ApplyComputedScaleCompensationFactorQuestion);
                    var dialogSettings = new DialogSettings
                    {
                        OkButtonText = MideNia.Common.Resources.Strings.Apply,
                    };
                    if ((await _dialogService.ShowCustomDialog(dialogVm, dialogSettings)).IsNegative())
                    {
                        return;
                    }

                    // The single factor measured on one pair is applied to every pair's
                    // calibration.
                    foreach (var calibration in ComputedCalibrations)
                    {
                        calibration.ChangeScaleCompensationFactor(validationResult.ScaleCompensationFactor);
                    }
                    UpdateInfos(ComputedCalibrations, _stereoCameraAccessor);
                }
                else
                {
                    await _dialogService.ShowInfo(MideNia.Common.Resources.Strings.ScaleValidationResults, MideNia.Common.Resources.Strings.ScaleValidationSuccessfulInfo);
                }

                // Reached only after the success info or after the compensation factor was
                // applied; every other path returns earlier.
                _isCalibrationValidated = true;
            }
            catch (Exception exc)
            {
                // Failures in collection, detection or validation are logged and shown, with the
                // exception message on a new line.
                Log.Error("The scale validation of 2D calibration from the detected grid failed.", exc);
                ErrorsChanged?.Invoke(this, Strings.ScaleValidationFailedDot + Environment.NewLine + exc.Message);
            }
        }

        /// <summary>
        /// Both info texts need the unit name set by InitializeAsync; without it the method throws.
        /// Every caller runs it after a calibration change so the displayed values follow the
        /// current scale.
        /// </summary>
        private void UpdateInfos(IReadOnlyList<IComputedCalibration3D> calibrations, IStereoCameraAccessor accessor)
        {
            if (LengthUnitName == null)
                throw new InvalidOperationException("Logic error - length unit name is not set.");

            WorkingDistancesInfo = CalibrationUtils.GetWorkingDistancesInfo(calibrations, LengthUnitName);
            PixelSizesInfo = CalibrationUtils.GetPixelSizeInfo(calibrations, accessor, LengthUnitName);
        }

        /// <summary>
        /// Pair i uses _lastDetectionResults[i], so the method expects one stored detection result
        /// per calibration, in pair order. The first call passes 1.0 when no UniformScale is
        /// stored. The scale the service used is stored back, so apply-scale starts from it. The
        /// input list is not replaced; a new array is returned.
        /// </summary>
        private IReadOnlyList<IComputedCalibration3D> DetectCoordinateSystems(IReadOnlyList<IComputedCalibration3D> calibrations, double gridDistanceToReferencePlane)
        {
            var gridInfo = GetGridInfo();
            var computedCalibrations = new IComputedCalibration3D[calibrations.Count];

            for (var i = 0; i < calibrations.Count; i++)
            {
                var calibration = calibrations[i];
                var firstGrid = _lastDetectionResults[i].FirstDetectedGrid;
                var secondGrid = _lastDetectionResults[i].SecondDetectedGrid;
                var previousScale = _lastDetectionResults[i].UniformScale ?? 1.0;

                var (coordinateSystem, usedScale) = _stereoCoordinateSystemService.DetectCoordinateSystem(calibration, firstGrid, secondGrid, 
                    gridInfo, gridDistanceToReferencePlane, previousScale);

                _lastDetectionResults[i].UniformScale = usedScale;

                computedCalibrations[i] = coordinateSystem;
            }

            return computedCalibrations;
        }

        /// <summary>
        /// The current background, unit distance and unit name are set on a DTO created from the
        /// stored grid settings, so UI edits reach detection without changing _calibrationSettings.
        /// </summary>
        private CalibrationGridInfoDto GetGridInfo()
        {
            if (_calibrationSettings == null)
                throw new InvalidOperationException("Logic error - calibration settings are not set.");

            var gridInfo = CalibrationGridInfoDto.CreateFrom(_calibrationSettings.GridInfo);
            gridInfo.LightBackground = GridBackground == CalibrationGridBackgroundType.Light;
            gridInfo.UnitDistance = GridUnitDistance;
            gridInfo.UnitName = LengthUnitName;
            return gridInfo;
        }

        private bool NotifyErrors(IReadOnlyList<MarkerDetectionResultDto> markerDetectionResults, ObservableCollection<DetectionResultVm> detectionResults)
        {
            // Non-Ok statuses are de-duplicated, so the same status from several cameras is listed
            // once. For example, [Ok, X, Ok, X] reports a single line for X.
            var errors = markerDetectionResults
                .Where(r => r != MarkerDetectionResultDto.Ok)
                .Distinct()
                .ToArray();
            if (errors.Length != 0)
            {
                var errMessage = string.Join(Environment.NewLine,
                    errors.Select(r => r.GetDescription()));

                ErrorsChanged?.Invoke(this, errMessage);
                return true;
            }

            // With several pairs, every pair's first-grid orientation must agree; a missing
            // CoordInfo counts as Unknown. Traces: [Left, Left] passes; [Left, Right] fails;
            // [Left, Unknown] fails; [Unknown, Right] passes, because a previous Unknown is not
            // compared.
            if (_pairInfos.Count > 1)
            {
                var lastOrientation = CoordinateSystemOrientation.Unknown;
                foreach (var detectionResultVm in detectionResults)
                {
                    var currentOrientation =
                        detectionResultVm.FirstDetectedGrid.CoordInfo?.Orientation ??
                        CoordinateSystemOrientation.Unknown;

                    if (lastOrientation != CoordinateSystemOrientation.Unknown && lastOrientation != currentOrientation)
                    {
                        ErrorsChanged?.Invoke(this, Strings.CannotFinishWrongCameraXAxisOrientation);
                        return true;
                    }

                    lastOrientation = currentOrientation;
                }
            }

            return false;
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name. The ComputedCalibrations setter
        /// and AreSecondaryCamerasShown pass names explicitly to notify other properties.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            var args = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, args);
        }
    }
}
