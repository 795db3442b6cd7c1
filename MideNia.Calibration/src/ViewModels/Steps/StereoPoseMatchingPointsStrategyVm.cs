/*
 * Drives a stereo pose calibration step in which the relative pose of each selected camera pair is
 * detected from matching points and then given a physical scale. InitializeAsync must run first:
 * it stores the camera pairs and camera models, creates the stereo camera accessor and resets the
 * correspondence-finder options. OnDetectStereoPoseAsync then walks the pairs in order. For each
 * pair it fetches the latest image of both cameras, asks the calibration service for a pose, and
 * stores the outcome in parallel arrays indexed by pair. When every pair has a pose,
 * InitializeCaliperInput builds a 3D coordinate mapper and one caliper line with a physical length
 * per pair, kept in collections that share the same index. Editing a caliper length or line calls
 * ApplyScale, which rebuilds the scaled pose from the unscaled one, and the scaled poses are
 * exposed through ComputedStereoPoses.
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
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Options;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.PolygonArea;
using GalriNor.Types.Utilities;
using MathNet.Numerics;
using MediatR;
using Nito.Mvvm;
using Prism.Commands;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using CommonStrings = MideNia.Common.Resources.Strings;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// Serves both as the step's view model and as the owner that the correspondence-finder options
/// query for the 3D mapper, the probes and canvas refreshes.
/// </summary>
public class StereoPoseMatchingPointsStrategyVm : IStereoPoseMatchingPointsStrategyVm, ICorrespondenceFinderOptionsOwner
{
    /// <summary>
    /// Starting value of ClusteringFactor, and the value Cleanup restores.
    /// </summary>
    private const double ClusteringFactorDefault = 2;

    /// <summary>
    /// Handed to the image storage service in the constructor, so every image pair this step saves
    /// carries this prefix.
    /// </summary>
    private const string ImageFilePrefix = "_stereoPose";

    private static readonly ILogger Log = LogManager.GetLogger(typeof(StereoPoseMatchingPointsStrategyVm));

    private readonly IDialogService _dialogService;

    private readonly IMediator _mediator;

    private readonly IStereoCameraAccessorFactory _stereoCameraAccessorFactory;

    private readonly IStereoCalibrationImageStorageService _imageStorageService;

    private readonly IStereoPoseCalibrationService _calibrationService;

    private readonly ICaliper3dViewModelFactory _caliper3dViewModelFactory;

    private readonly IComputationOptionsFactory _optionsFactory;

    private readonly IDebugImagesStorageService _visibleImagesStorageService;

    /// <summary>
    /// One point cloud per pair that has a detection result, rebuilt by DisplayDetectionResults
    /// each time the results or the camera view change.
    /// </summary>
    private readonly ObservableCollection<IPointCloudViewModel> _detectedPoints = [];

    /// <summary>
    /// Caliper markers, one per camera pair, in the same order as _caliperLengths and
    /// _lastValidCaliperLines; InitializeCaliperInput fills the three together and
    /// ClearCaliperInput empties them together.
    /// </summary>
    private readonly ObservableCollection<ILineMarkerViewModel> _caliperLines = [];

    private readonly ObservableCollection<PhysicalLengthViewModel> _caliperLengths = [];

    /// <summary>
    /// Last accepted 3D line of each caliper. CommitCaliper uses it as the baseline for rescaling,
    /// and switching the camera view uses it to restore the markers.
    /// </summary>
    private readonly IList<Line3D> _lastValidCaliperLines = new List<Line3D>();

    /// <summary>
    /// One tuple per pair: Item1 is the model of the primary camera and Item2 that of the secondary
    /// camera, both passed to DetectAndComputeAsync.
    /// </summary>
    private IReadOnlyList<(IComputedCameraModel, IComputedCameraModel)>? _cameraModels;

    /// <summary>
    /// Image AoI sizes of the camera set now on screen, either the primary or the secondary
    /// cameras, depending on AreSecondaryCamerasShown.
    /// </summary>
    private Size2I[]? _cameraImageSizes;

    /// <summary>
    /// Exists only while a detection runs: created at its start and disposed and set to null in its
    /// finally block, so cancel calls use a null check.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;

    private IDisplayCoordinatesMapperWithOptions3D? _caliperCoordinatesMapperRaw;

    private IStereoCameraAccessor? _stereoCameraAccessor;

    private int _selectedPairIndex;

    /// <summary>
    /// Template side from the options of the last detection, reused when the clustering factor
    /// changes and the triangulation is redone.
    /// </summary>
    private int _usedTemplateSide;

    private bool _isCanvasHidden;

    private bool _areSecondaryCamerasShown;

    private double _clusteringFactor = ClusteringFactorDefault;

    /// <summary>
    /// Set in InitializeCaliperInput and injected into every options update through
    /// CustomizeOptionsOnUpdate.
    /// </summary>
    private double _idealMaxEpipolarErrorPx;

    private bool _isActivated;

    /// <summary>
    /// One-shot flag read and cleared by the next RefreshShownImagesAsync.
    /// </summary>
    private bool _isSaveVisibleImagesRequested;

    private string? _distancesBetweenCamerasInfo;

    private string? _stereoAnglesInfo;

    /// <summary>
    /// Poses exactly as detected, kept unscaled so each rescale starts from the same base and scale
    /// factors never build on each other.
    /// </summary>
    private IComputedCalibration3D?[] _computedStereoPosesNoScale = [];

    /// <summary>
    /// Holds the same objects as the unscaled array right after detection; ApplyScale then replaces
    /// an entry with a scaled clone.
    /// </summary>
    private IComputedCalibration3D?[] _computedStereoPosesWithScale = [];

    private IReadOnlyList<ICameraInfo>? _availableCameraPairs;

    /// <summary>
    /// Allocated together with _poseResultVisuals and both pose arrays, one slot per camera pair; a
    /// null slot means that pair failed or was never reached.
    /// </summary>
    private StereoPoseDetectionResultDto?[] _lastDetectionResults = [];

    private PointDetectionResultVisual3dVm?[] _poseResultVisuals = [];

    private string? _currentlyDetectingPair;

    private string? _lengthUnitName;

    private int _detectionProgress;

    private NotifyTask? _detectStereoPoseTask;

    private IReadOnlyList<DetectedCalibrationInfo>? _detectedCalibrationInfos;

    private IReadOnlyList<Rectangle2I>? _alignmentGrids;

    private IImageCanvasView? _imageCanvas;

    public StereoPoseMatchingPointsStrategyVm(
        IDialogService dialogService,
        IMediator mediator,
        IStereoCameraAccessorFactory stereoCameraAccessorFactory,
        IStereoCalibrationImageStorageService imageStorageService,
        IStereoPoseCalibrationService calibrationService,
        ICaliper3dViewModelFactory caliper3dViewModelFactory,
        IComputationOptionsFactory optionsFactory,
        IDebugImagesStorageService visibleImagesStorageService)
    {
        _dialogService = dialogService;
        _mediator = mediator;
        _stereoCameraAccessorFactory = stereoCameraAccessorFactory;
        _imageStorageService = imageStorageService;
        _calibrationService = calibrationService;
        _caliper3dViewModelFactory = caliper3dViewModelFactory;
        _optionsFactory = optionsFactory;
        _visibleImagesStorageService = visibleImagesStorageService;
        // Must be set before any image is saved, which is why it happens in the constructor.
        _imageStorageService.SetFilePrefix(ImageFilePrefix);

        CaliperLines = new ReadOnlyObservableCollection<ILineMarkerViewModel>(_caliperLines);
        CaliperLengths = new ReadOnlyObservableCollection<PhysicalLengthViewModel>(_caliperLengths);
        CorrespondenceFinderOptions = new CorrespondenceFinderOptions(dialogService, optionsFactory);

        // Starts as a completed task, so the command, ConfirmDiscard and GetValidationErrors all
        // see no detection running before the first one.
        DetectStereoPoseTask = NotifyTask.Create(Task.CompletedTask);

        DetectStereoPoseCommand = new DelegateCommand(() =>
        {
            // A new detection starts only once the previous one has finished; clicks while it runs
            // are ignored.
            if (DetectStereoPoseTask.IsCompleted)
                DetectStereoPoseTask = NotifyTask.Create(OnDetectStereoPoseAsync).WithLogger(Log);
        });

        // Only signals the token; the detection loop checks it between steps and stops at the next
        // check.
        CancelDetectStereoPoseCommand = new DelegateCommand(() => _cancellationTokenSource?.Cancel());

        DetectedPoints = new ReadOnlyObservableCollection<IPointCloudViewModel>(_detectedPoints);
        // The canvas is hidden while a modal dialog is open. The initial state is read here, and
        // later changes arrive through the notification.
        IsCanvasHidden = dialogService.IsDialogOpen;
        EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(ntx => IsCanvasHidden = ntx.AnyModalDialogOpen);
    }

    public event EventHandler<ErrorMessageRequestedEventArgs>? ErrorMessageRequested;

    public event EventHandler? ZoomExtents;

    public event PropertyChangedEventHandler? PropertyChanged;

    private IDisplayCoordinatesMapperWithOptions3D? CaliperCoordinatesMapperRaw
    {
        get => _caliperCoordinatesMapperRaw;
        set
        {
            // Equals stops repeated assignments of the same mapper from raising change
            // notifications again.
            if (Equals(_caliperCoordinatesMapperRaw, value))
            {
                return;
            }

            _caliperCoordinatesMapperRaw = value;
            // HasCaliperInput and InstructionsHeaderText both derive from the mapper, so they are
            // re-announced with it.
            OnPropertyChanged(nameof(HasCaliperInput));
            OnPropertyChanged(nameof(InstructionsHeaderText));
            // The explicit interface property is announced under its full name, because an
            // explicit implementation has no plain member name to bind to.
            OnPropertyChanged("MideNia.Common.Canvas.ViewModels.ICorrespondenceFinderOptionsOwner.Mapper3D");
            OnPropertyChanged();
        }
    }

    public bool HasCaliperInput => CaliperCoordinatesMapperRaw != null;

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

    public double ClusteringFactor
    {
        get => _clusteringFactor;
        set
        {
            // Exact floating-point equality is enough here: it only suppresses notifications when
            // the very same value is assigned again.
            if (_clusteringFactor == value)
                return;

            _clusteringFactor = value;
            OnPropertyChanged();

            // Update only the visual result objects.
            for (var i = 0; i < _poseResultVisuals.Length; i++)
            {
                // Results and visuals are allocated together with the same length, so index i
                // refers to the same pair in both. Each update is started without awaiting and has
                // its errors logged.
                var detectionResult = _lastDetectionResults[i];
                var visual = _poseResultVisuals[i];
                if (detectionResult != null && visual != null)
                    UpdatePoseResultVisual(detectionResult, visual).WithLogger(Log, _dialogService);
            }
        }
    }

    /// <summary>
    /// True while a detection is running or once any pair holds a result, so leaving the step can
    /// ask the user to confirm.
    /// </summary>
    public bool ConfirmDiscard => DetectStereoPoseTask.IsNotCompleted || _lastDetectionResults.Any(item => item != null);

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

    /// <summary>
    /// Activation and deactivation need no work in this step.
    /// </summary>
    public Task OnActivateAsync() => Task.CompletedTask;
    
    public Task OnDeactivateAsync() => Task.CompletedTask;

    /// <summary>
    /// Before a mapper exists, the header asks the user to position the cameras and detect the
    /// pose; afterwards it asks for caliper placement and its length.
    /// </summary>
    public string InstructionsHeaderText => HasCaliperInput
        ? string.Join(" ",
            Strings.PositionCaliperToCoverPhysLength,
            Strings.InputCaliperLineLength)
        : string.Join(" ",
            Strings.EnsureCorrectCameraPositionMsg,
            Strings.PressDetectPoseButtonMsg);

    public string? DistancesBetweenCamerasInfo
    {
        get => _distancesBetweenCamerasInfo;
        private set
        {
            // Ordinal comparison with string.Equals also treats two nulls as equal, so clearing an
            // already empty value raises nothing.
            if (string.Equals(_distancesBetweenCamerasInfo, value, StringComparison.Ordinal))
                return;

            _distancesBetweenCamerasInfo = value;
            OnPropertyChanged();
        }
    }

    public string? StereoAnglesInfo
    {
        get => _stereoAnglesInfo;
        private set
        {
            if (string.Equals(_stereoAnglesInfo, value, StringComparison.Ordinal))
                return;

            _stereoAnglesInfo = value;
            OnPropertyChanged();
        }
    }

    public CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }

    /// <summary>
    /// Returns null when the index is outside the visuals array, for example index 0 after Cleanup
    /// has emptied the array.
    /// </summary>
    public PointDetectionResultVisual3dVm? SelectedPoseResultVisual => SelectedPairIndex < 0 || SelectedPairIndex >= _poseResultVisuals.Length
        ? null
        : _poseResultVisuals[SelectedPairIndex];

    public int SelectedPairIndex
    {
        get => _selectedPairIndex;
        set
        {
            if (_selectedPairIndex == value)
                return;

            _selectedPairIndex = value;
            OnPropertyChanged(nameof(SelectedPoseResultVisual));
            OnPropertyChanged();

            // The zoom is reset only when a visual exists for the newly selected pair.
            if (SelectedPoseResultVisual != null)
            {
                // Reset view when changing visual poses
                ZoomExtents?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// False while the pair list is null or holds a single pair.
    /// </summary>
    public bool HasMultiplePairs => AvailableCameraPairs != null && AvailableCameraPairs.Count > 1;

    public IReadOnlyList<ICameraInfo>? AvailableCameraPairs
    {
        get => _availableCameraPairs;
        private set
        {
            if (Equals(_availableCameraPairs, value))
            {
                return;
            }

            _availableCameraPairs = value;
            OnPropertyChanged(nameof(HasMultiplePairs));
            OnPropertyChanged();
        }
    }

    public bool AreSecondaryCamerasShown
    {
        get => _areSecondaryCamerasShown;
        set
        {
            if (_areSecondaryCamerasShown == value)
                return;

            _areSecondaryCamerasShown = value;
            OnPropertyChanged();

            // Markers can be edited with the mouse only while the primary cameras are shown.
            if (ImageCanvas is not null)
                ImageCanvas.CanEditMarkersByMouse = !value;

            // Before InitializeAsync, or after Cleanup, only the flag and the mouse mode change.
            if (_stereoCameraAccessor is null)
                return;

            // Sizes are read again for the other camera set, and the canvas is rebuilt with them.
            _cameraImageSizes = [.. _stereoCameraAccessor.GetImageAoIs(!AreSecondaryCamerasShown).Select(o => o.Size)];

            if (ImageCanvas != null)
                ImageCanvas.InitializeImages(_cameraImageSizes, true);

            // Handle change of the original calibration for the caliper
            if (CaliperCoordinatesMapperRaw != null)
                CaliperCoordinatesMapperRaw.MapToFirstPairedCamera = !AreSecondaryCamerasShown;

            // Each marker is reset from its stored 3D line so it is drawn again in the newly shown
            // camera. This needs an entry in _lastValidCaliperLines for every marker, which
            // InitializeCaliperInput keeps by adding both in the same iteration.
            var caliperLines = _caliperLines.Cast<Caliper3dViewModel>().ToArray();
            for (var i = 0; i < caliperLines.Length; i++)
                caliperLines[i].SetFromDto(_lastValidCaliperLines[i]);

            // Points are redrawn using the coordinates that belong to the newly shown camera of
            // each pair.
            DisplayDetectionResults(_lastDetectionResults);
            // Started without awaiting; a failure is logged and reported as an image update
            // failure.
            RefreshShownImagesAsync(isNewSecond: false).WithLogger(Log, _dialogService, CommonStrings.UpdateImagesFailed);

            // Show alignment grids only in the primary camera:
            // At this moment, it will not be possible to draw them in the secondary camera,
            // because the linear transformation which holds within one image would not hold anymore in the other one.
            if (!_areSecondaryCamerasShown)
                OnPropertyChanged(nameof(AlignmentGrids));
        }
    }

    public string? CurrentlyDetectingPair
    {
        get => _currentlyDetectingPair;
        private set
        {
            if (string.Equals(_currentlyDetectingPair, value, StringComparison.Ordinal))
                return;

            _currentlyDetectingPair = value;
            OnPropertyChanged();
        }
    }

    public string? LengthUnitName
    {
        get => _lengthUnitName;
        private set
        {
            if (string.Equals(_lengthUnitName, value, StringComparison.Ordinal))
                return;

            _lengthUnitName = value;
            OnPropertyChanged();
        }
    }

    public ICommand DetectStereoPoseCommand { get; }

    public ICommand CancelDetectStereoPoseCommand { get; }

    public ReadOnlyObservableCollection<IPointCloudViewModel> DetectedPoints { get; }

    public int DetectionProgress
    {
        get => _detectionProgress;
        private set
        {
            if (_detectionProgress == value)
                return;

            _detectionProgress = value;
            OnPropertyChanged();
        }
    }

    public NotifyTask? DetectStereoPoseTask
    {
        get => _detectStereoPoseTask;
        private set
        {
            if (Equals(_detectStereoPoseTask, value))
                return;

            _detectStereoPoseTask = value;
            OnPropertyChanged(nameof(ConfirmDiscard));
            OnPropertyChanged();
        }
    }

    public IReadOnlyList<DetectedCalibrationInfo>? DetectedCalibrationInfos
    {
        get => _detectedCalibrationInfos;
        private set
        {
            if (Equals(_detectedCalibrationInfos, value))
                return;

            _detectedCalibrationInfos = value;
            OnPropertyChanged();
        }
    }

    public ReadOnlyObservableCollection<ILineMarkerViewModel> CaliperLines { get; }

    public ReadOnlyObservableCollection<PhysicalLengthViewModel> CaliperLengths { get; }

    public IReadOnlyList<IComputedCalibration3D?> ComputedStereoPoses => _computedStereoPosesWithScale;

    /// <summary>
    /// The view reads this; the camera-view setter announces it again only when the primary cameras
    /// come back.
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

    /// <summary>
    /// Only sets the flag; the save happens during the next image refresh.
    /// </summary>
    public void RequestSaveVisibleImages()
    {
        _isSaveVisibleImagesRequested = true;
    }

    /// <summary>
    /// Can run before or after InitializeAsync: if the image sizes are already known the canvas is
    /// initialized here, otherwise InitializeAsync does it.
    /// </summary>
    public void SetCanvas(IImageCanvasView imageCanvas)
    {
        if (imageCanvas is null)
            throw new ArgumentNullException(nameof(imageCanvas));

        ImageCanvas = imageCanvas;
        ImageCanvas.CanEditMarkersByMouse = !AreSecondaryCamerasShown;

        if (_cameraImageSizes != null)
            ImageCanvas.InitializeImages(_cameraImageSizes);
    }

    /// <summary>
    /// Must run before detection. It records the length unit and the pairs, selects the first pair,
    /// creates the camera accessor and resets the correspondence options to their defaults, all
    /// synchronously.
    /// </summary>
    public Task InitializeAsync(
        IReadOnlyList<StereoCameraInfoDto> selectedCameraPairs,
        IReadOnlyList<(IComputedCameraModel, IComputedCameraModel)> cameraModels,
        CalibrationSettingsDto calibrationSettings,
        string? originalCalibrationId)
    {
        if (cameraModels is null)
            throw new ArgumentNullException(nameof(cameraModels));

        LengthUnitName = calibrationSettings.GridInfo.UnitName;
        AvailableCameraPairs = selectedCameraPairs;
        SelectedPairIndex = 0;

        // The accessor is built from the camera ids of each pair, first camera first, which fixes
        // the camera order used by GetCameraIds and GetImageAoIs.
        var cameraPairs = selectedCameraPairs.Select(o => new StereoCameraPair(o.FirstCameraInfo.CameraId, o.SecondCameraInfo.CameraId)).ToList();
        _stereoCameraAccessor = _stereoCameraAccessorFactory.Create(cameraPairs);
        _cameraModels = cameraModels;
        _cameraImageSizes = [.. _stereoCameraAccessor.GetImageAoIs(!AreSecondaryCamerasShown).Select(o => o.Size)];
        ImageCanvas?.InitializeImages(_cameraImageSizes);

        // Every initialization starts from the factory defaults, so options left over from an
        // earlier run are replaced.
        var optionsDto = _optionsFactory.CreateCorrespondenceFinderDefault();
        CorrespondenceFinderOptions.UpdateFromDto(optionsDto);

        return Task.CompletedTask;
    }

    public async Task CommitAsync()
    {
        // Warns without blocking the commit when any scaled pose reports a camera distance almost
        // equal to 1. MathNet's AlmostEqual lets rounding error pass the check.
        if (_computedStereoPosesWithScale.Any(item => item != null && MathNet.Numerics.Precision.AlmostEqual(item.DistanceBetweenCameras, 1)))
        {
            var infoWarning = Strings.CaliperLengthNotModified;
            await _dialogService.ShowInfo(CommonStrings.Warning, infoWarning).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Lets the options read the caliper mapper; it is null until caliper input is built.
    /// </summary>
    IDisplayCoordinatesMapperWithOptions3D? ICorrespondenceFinderOptionsOwner.Mapper3D => CaliperCoordinatesMapperRaw;

    IEnumerable<ITemplatedMarkerViewModel> ICorrespondenceFinderOptionsOwner.GetAllProbes()
        => _caliperLines.Cast<ITemplatedMarkerViewModel>();

    /// <summary>
    /// Each options update gets the caliper's epipolar limit instead of the user's value.
    /// </summary>
    void ICorrespondenceFinderOptionsOwner.CustomizeOptionsOnUpdate(CorrespondenceFinderOptionsDto optionsDto)
        => optionsDto.MaxFinalEpipolarUndistPx = _idealMaxEpipolarErrorPx;

    void ICorrespondenceFinderOptionsOwner.RefreshCanvas()
    {
        // The options may only trigger a refresh once a canvas has been set.
        if (ImageCanvas is null)
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");

        ImageCanvas.RefreshCanvas();
    }

    /// <summary>
    /// Returns the first blocking problem as a message, or null when the step can proceed. The
    /// order of checks is: detection running, then each caliper in index order, then whether every
    /// pair has a pose.
    /// </summary>
    public string? GetValidationErrors()
    {
        if (DetectStereoPoseTask.IsNotCompleted)
        {
            return Strings.CannotProceedDetectionInProgress;
        }

        for (var i = 0; i < _caliperLines.Count; i++)
        {
            // Messages are formatted with the caliper index, so the first caliper is reported as
            // 0.
            var caliper3dMarkerVm = (Caliper3dViewModel)_caliperLines[i];
            var lineDto = caliper3dMarkerVm.TryCreateDto();
            var physicalLength = CaliperLengths[i];

            if (lineDto == null)
            {
                return string.Format(Strings.CaliperCannotBeMappedTo3D, i);
            }

            if (caliper3dMarkerVm.LengthPx <= 0)
            {
                return string.Format(Strings.CaliperLengthZero, i);
            }

            if (physicalLength.Value <= 0)
            {
                return string.Format(Strings.CaliperLengthMustBePositive, i);
            }
        }

        // Needs one pose slot per pair with none of them null. With two pairs and the second pose
        // null, the result is the not-computed message.
        if (_computedStereoPosesNoScale.Length == AvailableCameraPairs?.Count)
        {
            if (_computedStereoPosesNoScale.All(item => item != null))
            {
                return null;
            }
        }

        return Strings.CannotProceedCalibrationNotComputed;
    }

    /// <summary>
    /// Fetches the latest image of each camera now on screen and puts the images on the canvas.
    /// When the request returns null, the canvas is left as it is and true is still returned.
    /// </summary>
    public async Task<bool> RefreshShownImagesAsync(bool isNewSecond)
    {
        if (ImageCanvas == null)
            throw new ArgumentNullException(nameof(ImageCanvas));

        if (_stereoCameraAccessor == null)
            throw new ArgumentNullException(nameof(_stereoCameraAccessor));

        var cameraIds = _stereoCameraAccessor.GetCameraIds(!AreSecondaryCamerasShown).ToArray();
        var getLastImages = new GetLastCameraImages(true, cameraIds);
        // The image set is disposed when the method ends, after the canvas update and the optional
        // save.
        using var images = await _mediator.Send(getLastImages).ConfigureAwait(true);

        if (images is null)
            return true;

        var imagesOnly = images.Select(img => img.Image).ToArray();
        ImageCanvas.UpdateImages(imagesOnly);

        if (_isSaveVisibleImagesRequested)
        {
            // The flag is cleared before saving, so one request saves at most once.
            _isSaveVisibleImagesRequested = false;
            await _visibleImagesStorageService.SaveImagesAsync(imagesOnly);
        }

        return true;
    }

    /// <summary>
    /// Only usable after caliper input has been built, because the estimates come from the caliper
    /// mapper.
    /// </summary>
    public IReadOnlyList<IStereoEstimates> GetStereoEstimates()
    {
        if (CaliperCoordinatesMapperRaw is null)
            throw new ArgumentNullException(nameof(CaliperCoordinatesMapperRaw));

        return CaliperCoordinatesMapperRaw.GetStereoEstimates();
    }

    /// <summary>
    /// Accepts a finished caliper edit only if the line maps to 3D and both end points are valid
    /// for the camera with that caliper's index. Otherwise the stored line and length stay as they
    /// were.
    /// </summary>
    public void CommitCaliper(ILineMarkerViewModel lineMarkerViewModel)
    {
        if (lineMarkerViewModel is null)
            throw new ArgumentNullException(nameof(lineMarkerViewModel));

        var index = _caliperLines.IndexOf(lineMarkerViewModel);

        var caliper3dMarkerVm = (Caliper3dViewModel)lineMarkerViewModel;
        var lineDto = caliper3dMarkerVm.TryCreateDto();

        if (_cameraImageSizes != null && lineDto != null && CalibrationUtils.IsCameraPointValid(lineMarkerViewModel.StartPoint, index, _cameraImageSizes) && CalibrationUtils.IsCameraPointValid(lineMarkerViewModel.EndPoint, index, _cameraImageSizes))
        {
            // Rescale the current physical length to the new calibrated caliper length.
            var lastTotalLengthPx = _lastValidCaliperLines[index].Length;
            // The ratio of physical length to line length is kept. For example, a previous line of
            // 200 with a physical length of 50 gives 0.25, so a new line of 240 gets 60;
            // ApplyScale then computes 60 / 240 = 0.25 again and the pose scale stays unchanged.
            var scaleFactor = _caliperLengths[index].Value / lastTotalLengthPx;
            var totalLengthPx = lineDto.Value.Length;

            _lastValidCaliperLines[index] = lineDto.Value;
            _caliperLengths[index].Value = totalLengthPx * scaleFactor;

            ApplyScale(index);
            // The distance text is rebuilt after the scaled pose has been replaced.
            DistancesBetweenCamerasInfo = GetDistancesBetweenCamerasInfo();
        }
    }

    /// <summary>
    /// Checks that initialization has happened, asks before replacing a complete earlier result,
    /// resets all per-pair state, and then detects the pairs one at a time until all are done, one
    /// fails to return images, or the user cancels.
    /// </summary>
    private async Task OnDetectStereoPoseAsync()
    {
        if (LengthUnitName is null)
            throw new ArgumentNullException(nameof(LengthUnitName));

        if (_cameraModels is null)
            throw new ArgumentNullException(nameof(_cameraModels));

        if (_stereoCameraAccessor is null)
            throw new ArgumentNullException(nameof(_stereoCameraAccessor));

        if (AvailableCameraPairs is null)
            throw new ArgumentNullException(nameof(AvailableCameraPairs));

        // The question appears only when every pair has a result; after a partial or empty run,
        // detection starts again without asking.
        if (_lastDetectionResults.Length > 0 && _lastDetectionResults.All(item => item != null))
        {
            var msg = Strings.StereoPoseAlreadyDetectedMsg;
            var msgResult = await _dialogService.ShowQuestion(Strings.StereoPoseAlreadyDetected, msg).ConfigureAwait(true);
            if (msgResult.IsNegative())
            {
                return;
            }
        }

        // A null message clears any error still shown from a previous run.
        OnErrorMessageRequested(null);
        DetectedCalibrationInfos = null;

        // Clear the previous images
        await _imageStorageService.ClearImagesAsync().ConfigureAwait(true);

        // Stored images are cleared just before this, so the storage holds only the images saved
        // by this run.
        var size = AvailableCameraPairs.Count;
        _cancellationTokenSource = new CancellationTokenSource();
        var optionsDto = CorrespondenceFinderOptions.CreateDto();
        var detectedCalibrationInfos = AvailableCameraPairs.Select(o => new DetectedCalibrationInfo(o.CameraIdShortened)).ToArray();

        // Fresh arrays keep results from the previous run out of this one and make
        // SelectedPoseResultVisual null until a new visual exists.
        _lastDetectionResults = new StereoPoseDetectionResultDto?[size];
        _computedStereoPosesNoScale = new IComputedCalibration3D?[size];
        _computedStereoPosesWithScale = new IComputedCalibration3D?[size];
        _poseResultVisuals = new PointDetectionResultVisual3dVm?[size];
        DisplayDetectionResults(_lastDetectionResults);

        OnPropertyChanged(nameof(SelectedPoseResultVisual));
        // Calipers belong to the previous poses, so they are removed before new poses are
        // computed.
        ClearCaliperInput();

        try
        {
            // Progress<int> delivers each report through the context captured when it is created,
            // so DetectionProgress changes where the step was started.
            var progress = new Progress<int>(i => DetectionProgress = i);
            // Local copy of the token source, because the finally block nulls the field and a
            // later run may replace it.
            var cancellationTokenSource = _cancellationTokenSource;
            // Both id lists are indexed by pair, so element i of each gives the two cameras of
            // pair i.
            var cameraIds = _stereoCameraAccessor.GetCameraIds(true);
            var cameraSecondaryIds = _stereoCameraAccessor.GetCameraIds(false);
            // Breaking out of the loop leaves the remaining slots null, which later makes the
            // all-pairs checks fail.
            for (var i = 0; i < size; i++)
            {
                if (cancellationTokenSource.IsCancellationRequested)
                    break;

                // Select the appropriate camera models
                CurrentlyDetectingPair = detectedCalibrationInfos[i].CameraPairName;

                // Get the images and the initial camera models
                var getLastImages = new GetLastCameraImages(true, [cameraIds[i], cameraSecondaryIds[i]]);
                // The request lists the primary id first, so images[0] belongs to the primary
                // camera and images[1] to the secondary camera.
                using var images = await _mediator.Send(getLastImages, cancellationTokenSource.Token).ConfigureAwait(true);

                if (images is null || cancellationTokenSource.IsCancellationRequested)
                    break;

                // Each AoI covers the whole image that was received.
                var imageAoI1 = new Rectangle2I(images[0].Image.Size);
                var imageAoI2 = new Rectangle2I(images[1].Image.Size);

                // Attempt to detect the calibration and compute the registration
                var result = await _calibrationService.DetectAndComputeAsync(
                    images[0].Image,
                    images[1].Image,
                    imageAoI1,
                    imageAoI2,
                    _cameraModels[i].Item1,
                    _cameraModels[i].Item2,
                    optionsDto,
                    LengthUnitName,
                    progress,
                    cancellationTokenSource.Token).ConfigureAwait(true);

                // A result that arrives after cancellation is dropped.
                if (cancellationTokenSource.IsCancellationRequested)
                    break;

                // A null result leaves every slot for this pair null. Otherwise both pose arrays
                // get the same object until a scale is applied.
                _lastDetectionResults[i] = result?.Item1;
                _usedTemplateSide = optionsDto.TemplateSide;
                detectedCalibrationInfos[i].ReprojectionErrorPx = result?.Item2.RmsReprojectionErrorPx;
                detectedCalibrationInfos[i].CoveragePercent = result?.Item1.CoveragePercent;
                _computedStereoPosesNoScale[i] = result?.Item2;
                _computedStereoPosesWithScale[i] = result?.Item2;

                // Images are saved and a visual is built only for pairs that returned a result.
                if (result != null)
                {
                    // Save the images with stereo pose,
                    // which will be used later in fitting the models.
                    await _imageStorageService.SaveImagesAsync(images[0].Image, images[1].Image, string.Empty).ConfigureAwait(true);

                    // Create common texture material cache
                    var textureMaterialCache = new HelixHelper.Tools.TextureMaterialCache(images.Select(img => img.Image).ToArray());

                    // Create visuals
                    _poseResultVisuals[i] = await GetPoseResultVisual(result.Value.Item1, result.Value.Item2, textureMaterialCache, i).ConfigureAwait(true);
                }

                // A null coverage never passes this comparison, so a failed pair does not raise
                // the coverage message; a coverage of 42 does.
                if (detectedCalibrationInfos[i].CoveragePercent < 50)
                {
                    var errorCoverage = Strings.StereoPoseCoverageLessThanHalf;
                    OnErrorMessageRequested(errorCoverage);
                }
            }

            DisplayDetectionResults(_lastDetectionResults);

            DistancesBetweenCamerasInfo = GetDistancesBetweenCamerasInfo();
            StereoAnglesInfo = GetStereoAnglesInfo();

            // Caliper input is built only when every pair has a pose. Otherwise the not-detected
            // message appears, unless the run was cancelled.
            if (_computedStereoPosesNoScale.All(o => o != null))
            {
                await InitializeCaliperInput().ConfigureAwait(true);
            }
            else if (!cancellationTokenSource.IsCancellationRequested)
            {
                var errorNotDetected = Strings.StereoPoseNotDetected;
                OnErrorMessageRequested(errorNotDetected);
            }

            ImageCanvas?.RefreshCanvas();
        }
        catch (Exception ex)
        {
            // Delete all computed poses
            for (var i = 0; i < _computedStereoPosesNoScale.Length; i++)
                _computedStereoPosesNoScale[i] = null;

            // The pose array has just been emptied, so this check finds no pose.
            if (_computedStereoPosesNoScale.Any(item => item != null))
                DisplayDetectionResults(_lastDetectionResults);

            // The inner exception's message is preferred because it is usually the more specific
            // one. The rethrow lets the detection task fault and its logger record the error.
            Log.Error("Failed to detect camera pose.", ex);
            OnErrorMessageRequested(ex.InnerException?.Message ?? ex.Message);
            throw;
        }
        finally
        {
            // Runs on success, cancellation and failure alike, so the UI always leaves the busy
            // state and shows whatever calibration info was collected.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
            DetectionProgress = 0;
            CurrentlyDetectingPair = null;
            DetectedCalibrationInfos = detectedCalibrationInfos;
            OnPropertyChanged(nameof(SelectedPoseResultVisual));

            // Reset view
            ZoomExtents?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Builds a 3D coordinate mapper from the unscaled poses and their estimates. Then, for each
    /// pair, it adds a physical length, a caliper marker and that marker's 3D line, in that order.
    /// It throws if any pose, estimate or line is missing.
    /// </summary>
    private async Task InitializeCaliperInput()
    {
        if (AvailableCameraPairs is null)
            throw new ArgumentNullException(nameof(AvailableCameraPairs));

        if (_computedStereoPosesNoScale == null || _computedStereoPosesNoScale.Any(item => item == null))
            throw new ArgumentNullException(nameof(_computedStereoPosesNoScale));

        // The first and second camera ids of each pair are used in the same order as in the camera
        // accessor.
        var cameraPairs = AvailableCameraPairs
            .Select(o => new StereoCameraPair(o.GetCameraIds()[0], o.GetCameraIds()[1])).ToList();

        var optionsDto = CorrespondenceFinderOptions.CreateDto();

        // Unlike in the standard correspondence finder, we do not need margin
        // around AoI validation, hence we will use ideal or slightly adjusted AoI:
        _idealMaxEpipolarErrorPx = GetIdealMaxEpipolarErrorPxForCaliper();
        // The caliper limit is stored as well, so later option updates can apply it again.
        optionsDto.MaxFinalEpipolarUndistPx = _idealMaxEpipolarErrorPx;

        // Every pair must carry stereo estimates; a single missing one stops caliper creation.
        var estimates = _lastDetectionResults
            .Select(item => item?.StereoEstimates ?? throw new InvalidOperationException("No points detected."))
            .ToList();

        var coordinatesMapper = await _mediator.Send(
            new GetCoordinatesMapper3dForComputedCalibrations(_computedStereoPosesNoScale, cameraPairs, optionsDto, estimates, true)
            ).ConfigureAwait(true);

        CaliperCoordinatesMapperRaw = coordinatesMapper;
        CaliperCoordinatesMapperRaw.MapToFirstPairedCamera = !AreSecondaryCamerasShown;

        for (var i = 0; i < _computedStereoPosesNoScale.Length; i++)
        {
            var prototype = GetInitialCaliperLine(i);

            // Initialize by dummy physical length value to get a scale factor = 1.0
            var physLengthVm = new PhysicalLengthViewModel($"Cam{i}", prototype.Length, LengthUnitName);
            // The handler is removed again in ClearCaliperInput, so lengths that have been removed
            // no longer rescale anything.
            physLengthVm.PropertyChanged += LengthVmOnPropertyChanged;
            _caliperLengths.Add(physLengthVm);

            // Contrary to the counterpart in the correspondence finder,
            // the caliper options are static and cannot change during the step
            // unless new pose is detected.
            var lineVm = _caliper3dViewModelFactory.Create(prototype, CaliperCoordinatesMapperRaw, i, CorrespondenceFinderOptions.TemplateSide);
            // The line is rejected when the factory cannot position it in the camera.
            if (!lineVm.IsValid)
                throw new InvalidOperationException("An error occurred during the positioning of the caliper line in the camera.");

            // The marker's label shows the physical length text on the canvas.
            lineVm.Name = physLengthVm.GetCanvasString();

            _caliperLines.Add(lineVm);

            // This line is the baseline that CommitCaliper and the camera-view switch rely on.
            if (lineVm.TryCreateDto() is not { } dto)
                throw new InvalidOperationException("Reference DTO must be creatable.");

            _lastValidCaliperLines.Add(dto);
        }
    }

    /// <summary>
    /// Triangulates the leftmost and rightmost inlier matches of a pair with its unscaled pose, so
    /// the caliper starts out spanning the detected points horizontally.
    /// </summary>
    private Line3D GetInitialCaliperLine(int pairIndex)
    {
        if (_computedStereoPosesNoScale == null)
            throw new ArgumentNullException(nameof(_computedStereoPosesNoScale));

        if (pairIndex < 0 || pairIndex >= _computedStereoPosesNoScale.Length)
            throw new ArgumentOutOfRangeException(nameof(pairIndex));

        var stereoPose = _computedStereoPosesNoScale[pairIndex]
            ?? throw new InvalidOperationException("Calibration not computed.");

        var (start, end) = GetDetectedExtremePoints(pairIndex);
        var imageAoI1 = GetImageAoIs(pairIndex).Item1;
        var imageAoI2 = GetImageAoIs(pairIndex).Item2;

        // Both image points of each match are passed, together with the AoIs of the primary and
        // secondary camera.
        var start3d = stereoPose.TriangulateWorldPositionRaw(start.Pt0Px, start.Pt1Px, imageAoI1, imageAoI2);
        var end3d = stereoPose.TriangulateWorldPositionRaw(end.Pt0Px, end.Pt1Px, imageAoI1, imageAoI2);

        return new Line3D(start3d, end3d);
    }

    /// <summary>
    /// Scans the inliers and keeps the matches with the smallest and the largest X in the primary
    /// image. For inliers at X = 120, 400 and 85 it returns 85 as start and 400 as end. The strict
    /// comparisons keep the first match on ties.
    /// </summary>
    private (ImagePointPairPx start, ImagePointPairPx end) GetDetectedExtremePoints(int pairIndex)
    {
        if (pairIndex < 0 || pairIndex >= _lastDetectionResults.Length)
            throw new ArgumentOutOfRangeException(nameof(pairIndex));

        var detectionResult = _lastDetectionResults[pairIndex]
            ?? throw new InvalidOperationException("No points detected.");

        ImagePointPairPx? start = null, end = null;
        for (var i = 0; i < detectionResult.PointPairs.Count; i++)
        {
            if (!detectionResult.InlierMasks[i])
                continue;

            var templatePair = detectionResult.PointPairs[i];
            if (start == null || templatePair.Pt0Px.X < start.Value.Pt0Px.X) start = templatePair;
            if (end == null || templatePair.Pt0Px.X > end.Value.Pt0Px.X) end = templatePair;
        }

        // Fails when the pair has no inlier at all.
        if (start == null || end == null)
            throw new InvalidOperationException("Start and end point must be defined.");

        return (start.Value, end.Value);
    }

    /// <summary>
    /// Rebuilds the point clouds, one per pair that has a result, using the primary or secondary
    /// image coordinates depending on the camera view. The pair index serves as the camera index of
    /// each point.
    /// </summary>
    private void DisplayDetectionResults(IReadOnlyList<StereoPoseDetectionResultDto?> results)
    {
        _detectedPoints.Clear();

        for (var i = 0; i < results.Count; i++)
        {
            var result = results[i];

            if (result != null)
            {
                var templatePoints = new CameraPointPx[result.PointPairs.Count];
                for (var j = 0; j < result.PointPairs.Count; j++)
                {
                    var pt = AreSecondaryCamerasShown ? result.PointPairs[j].Pt1Px : result.PointPairs[j].Pt0Px;
                    templatePoints[j] = new(i, pt, new());
                }

                // Outliers stay in the cloud, and the inlier mask is passed along with them.
                var itemPoints = new PointCloudViewModel(templatePoints, result.InlierMasks);
                _detectedPoints.Add(itemPoints);
            }
        }
    }

    /// <summary>
    /// For each pair, multiplies the pose's maximum epipolar error by the ratio of the secondary
    /// image width to the horizontal span of the caliper's extreme points, doubles the result and
    /// keeps the largest over all pairs. For example, a width of 1920 and a span of 480 give 4;
    /// with a maximum error of 0.5 that is 2, doubled to 4 px. The result is 0 when there are no
    /// poses.
    /// </summary>
    private double GetIdealMaxEpipolarErrorPxForCaliper()
    {
        if (_computedStereoPosesNoScale == null)
            throw new ArgumentNullException(nameof(_computedStereoPosesNoScale));

        if (_stereoCameraAccessor is null)
            throw new ArgumentNullException(nameof(_stereoCameraAccessor));

        var maxRatio = 0d;
        for (var pairIndex = 0; pairIndex < _computedStereoPosesNoScale.Length; pairIndex++)
        {
            // errors in cameras could be unequal; their ratio also must be calculated 
            var computedPose = _computedStereoPosesNoScale[pairIndex];
            // Each pose must report its maximum epipolar error; otherwise the limit cannot be
            // derived.
            if (computedPose?.MaxEpipolarErrorPx == null)
                throw new InvalidOperationException("Logic error - epipolar error is not available in an adjusted calibration.");

            // The second camera's width is looked up through its position in the accessor's camera
            // order.
            var secondCameraIndex = _stereoCameraAccessor.GetCameraIndex(pairIndex, false);
            var secondCameraWidth = _stereoCameraAccessor.GetImageAoI(secondCameraIndex).Width;

            var (start, end) = GetDetectedExtremePoints(pairIndex);
            var pstDistance = Math.Abs(start.Pt0Px.X - end.Pt0Px.X);

            // Any plane which we know is perpendicular to X, Y or Z in world coordinates,
            // must map to a parallelogram in rectified image plane, 
            // whose height is no larger than max epipolar error.
            // Now this parallelogram may be located anywhere inside our search plane.
            // 
            // However, as our caliper line can only expand vertically, not horizontally,
            // it can only be Y.
            // Therefore, its image's bounding box will have
            // the epipolar error as width not as height;
            // and since we multiply max error by that ratio,
            // we are effectively scaling the bbox by epipolar error in both axes to protect the correspondence within.
            var templatePart = secondCameraWidth / pstDistance;
            // A narrower span relative to the image width gives a larger ratio and therefore a
            // wider tolerance.
            var epipolarErrorRatio = computedPose.MaxEpipolarErrorPx.Value * templatePart;
            maxRatio = Math.Max(maxRatio, epipolarErrorRatio * 2);
        }

        return maxRatio;
    }

    /// <summary>
    /// Keeps only the inlier matches, triangulates their world positions with the pose, and builds
    /// a mesh from the primary-image points using the current clustering factor and template side.
    /// </summary>
    private async Task<PointDetectionResultVisual3dVm> GetPoseResultVisual(
        StereoPoseDetectionResultDto result,
        IComputedCalibration3D computedCalibration,
        HelixHelper.Tools.TextureMaterialCache textureMaterialCache,
        int pairIndex)
    {
        // The indexed overload of Where pairs each match with its entry in the inlier mask.
        var inlierPointPairs = result.PointPairs.Where((item, id) => result.InlierMasks[id]).ToArray();
        var cameraPoints = inlierPointPairs.Select(item => item.Pt0Px).ToArray();
        var (imageAoI1, imageAoI2) = GetImageAoIs(pairIndex);
        var worldPoints = computedCalibration.TriangulateWorldPositionsRaw(inlierPointPairs, imageAoI1, imageAoI2);

        var triangles = await _mediator.Send(new TriangulatePointsWithClustering(cameraPoints, ClusteringFactor, _usedTemplateSide)).ConfigureAwait(true);
        return new PointDetectionResultVisual3dVm(cameraPoints, worldPoints, triangles, textureMaterialCache, false);
    }

    /// <summary>
    /// Reads both AoI lists from the accessor and returns the entries for the given pair, primary
    /// first.
    /// </summary>
    private (Rectangle2I primary, Rectangle2I secondary) GetImageAoIs(int pairIndex)
    {
        if (_stereoCameraAccessor is null)
            throw new InvalidOperationException("Logic error - StereoCameraAccessor must be initialized.");

        var primaryAoIs = _stereoCameraAccessor.GetImageAoIs(true);
        var secondaryAoIs = _stereoCameraAccessor.GetImageAoIs(false);
        return (primaryAoIs[pairIndex], secondaryAoIs[pairIndex]);
    }

    private async Task UpdatePoseResultVisual(StereoPoseDetectionResultDto result, PointDetectionResultVisual3dVm visual)
    {
        // Uses the same inlier selection as GetPoseResultVisual, so the new triangle indices refer
        // to the same points.
        var cameraPoints = result.PointPairs.Where((item, id) => result.InlierMasks[id]).Select(item => item.Pt0Px).ToArray();
        // Each triangle becomes three consecutive vertex indices in a flat array.
        var triangles = (await _mediator.Send(new TriangulatePointsWithClustering(cameraPoints, ClusteringFactor, _usedTemplateSide)).ConfigureAwait(true))
            .SelectMany(item => new[] { item.IdxA, item.IdxB, item.IdxC }).ToArray();

        // With no triangles left, the image mesh is hidden rather than shown empty.
        visual.MeshGeometry.ImageMeshGeometryVisible = triangles.Length != 0;
        visual.MeshGeometry.UpdateTriangles(triangles);
    }

    /// <summary>
    /// Cancels a running detection, then returns every field and collection to its state before
    /// initialization.
    /// </summary>
    public void Cleanup()
    {
        _cancellationTokenSource?.Cancel();
        ClearCaliperInput();
        AvailableCameraPairs = null;
        CaliperCoordinatesMapperRaw = null;
        DetectedCalibrationInfos = null;
        LengthUnitName = null;

        _cameraModels = null;

        _stereoCameraAccessor = null;
        _cameraImageSizes = null;
        // An empty size array clears the images from the canvas.
        ImageCanvas?.InitializeImages(Array.Empty<Size2I>());
        ImageCanvas?.ResetToolbarToDefault();

        _detectedPoints.Clear();
        _lastDetectionResults = Array.Empty<StereoPoseDetectionResultDto>();
        _computedStereoPosesNoScale = Array.Empty<IComputedCalibration3D>();
        _computedStereoPosesWithScale = Array.Empty<IComputedCalibration3D>();
        _poseResultVisuals = Array.Empty<PointDetectionResultVisual3dVm>();
        OnPropertyChanged(nameof(SelectedPoseResultVisual));
        // The accessor is already null at this point, so the setter only re-enables mouse editing
        // and returns early.
        AreSecondaryCamerasShown = false;
        // All result arrays are empty now, so resetting the factor updates no visual.
        ClusteringFactor = ClusteringFactorDefault;
        _idealMaxEpipolarErrorPx = 0;
        DistancesBetweenCamerasInfo = default;
        StereoAnglesInfo = default;
    }

    /// <summary>
    /// Handlers are removed before the lists are cleared, so removed lengths stop driving the
    /// scale.
    /// </summary>
    private void ClearCaliperInput()
    {
        foreach (var len in _caliperLengths)
        {
            len.PropertyChanged -= LengthVmOnPropertyChanged;
        }

        _caliperLines.Clear();
        _caliperLengths.Clear();
        _lastValidCaliperLines.Clear();
    }

    /// <summary>
    /// Reacts to any property change of a caliper length. It relabels the matching marker,
    /// refreshes the canvas, rescales that pair's pose and updates the distance text, relying on
    /// the caliper lists sharing one index.
    /// </summary>
    private void LengthVmOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (ImageCanvas is null)
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");

        var physicalLengthViewModel = (PhysicalLengthViewModel)sender!;
        var index = CaliperLengths.IndexOf(physicalLengthViewModel);
        var lineVm = (Caliper3dViewModel)_caliperLines[index];
        lineVm.Name = physicalLengthViewModel.GetCanvasString();

        ImageCanvas.RefreshCanvas();
        ApplyScale(index);
        DistancesBetweenCamerasInfo = GetDistancesBetweenCamerasInfo();
    }

    private void ApplyScale(int stereoPoseIndex)
    {
        // The unscaled pose is the base for every rescale, so applying the scale again replaces
        // the earlier scaling instead of adding to it.
        var stereoPoseNoScale = _computedStereoPosesNoScale[stereoPoseIndex];
        if (stereoPoseNoScale == null)
            throw new InvalidOperationException("Stereo pose must be computed.");

        var caliper3dMarkerVm = (Caliper3dViewModel)_caliperLines[stereoPoseIndex];

        if (caliper3dMarkerVm.TryCreateDto() is not { } referenceDto)
            throw new InvalidOperationException("Reference DTO must be creatable.");

        // Multiplicative scale factor to get the coordinates in the desired metric system.
        // For an original calibration, it should be equal to the baseline length. 
        var scaleFactor = _caliperLengths[stereoPoseIndex].Value / referenceDto.Length;
        _computedStereoPosesWithScale[stereoPoseIndex] = stereoPoseNoScale.CloneWithScale(scaleFactor);
    }

    private string? GetDistancesBetweenCamerasInfo()
    {
        // One entry per pair, formatted with one decimal and the unit appended without a space; a
        // pair without a pose shows "???". Entries are joined with "; ", and ToString uses the
        // current culture.
        var infoGenerator = _computedStereoPosesWithScale.Select(item => item == null ? "???" : item.DistanceBetweenCameras.ToString("F1") + LengthUnitName);
        return string.Join("; ", infoGenerator);
    }

    private string? GetStereoAnglesInfo()
    {
        // Same layout as the distance text, with each angle in degrees.
        var infoGenerator = _computedStereoPosesWithScale.Select(item => item == null ? "???" : item.StereoAngleDeg.ToString("F1") + "°");
        return string.Join("; ", infoGenerator);
    }

    private void OnErrorMessageRequested(string? errorMessage)
    {
        // A null message is passed through too, so listeners can clear what they show.
        var e = new ErrorMessageRequestedEventArgs(errorMessage);
        ErrorMessageRequested?.Invoke(this, e);
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so setters can call this without
    /// arguments.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        var e = new PropertyChangedEventArgs(propertyName);
        PropertyChanged?.Invoke(this, e);
    }
}
