/*
 * Detects feature points on a cylindrical specimen in the first camera image of each stereo pair
 * and maps them to 3D world points through CoordinatesMapper. For each pair it keeps the largest
 * spatial cluster of those points, triangulates it into a textured mesh, and fits a cylinder to
 * the points the visuals mark as inliers. When the user confirms, it saves calibrations derived
 * from that cylinder. Per-pair results sit in _lastDetectedPoints and DetectionResultVisuals,
 * which share pair indexes. Changing ClusteringFactor, SpecimenDiameter or AutomaticDiameter
 * re-runs the meshing or fitting on the stored points. CoordinatesMapper, the stereo camera
 * accessor and AvailableCameraPairs must be set before detection, or OnDetectPointsAsync throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Common;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using MideNia.Common.Options;
using MideNia.Common.Services;
using Privenex.WpfUtils.Tasks;
using HelixHelper.Tools;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.PolygonArea;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;
using MediatR;
using Nito.Mvvm;
using Prism.Commands;
using Prism.Regions;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels;

/// <inheritdoc />
public partial class CylinderDetectionPageViewModel : ICylinderDetectionPageViewModel
{
    /// <summary>
    /// Default key-point spacing in pixels. It is also the starting value of
    /// _lastMinPointSpacingPx, so clustering has a spacing to use even before any detection has
    /// run.
    /// </summary>
    private const int MinPointSpacingPxDefault = 30;
    /// <summary>
    /// Default multiplier in the clustering distance. For an average pixel size of 0.05, a spacing
    /// of 30 px and this factor of 4, points within 0.05 * 30 * 4 = 6 world units belong to the
    /// same cluster.
    /// </summary>
    private const double ClusteringFactorDefault = 4.0;

    private static readonly ILogger Log = LogManager.GetLogger(typeof(CylinderDetectionPageViewModel));

    private readonly IMediator _mediator;

    private readonly IDialogService _dialogService;

    private readonly IUiUpdateTimer _uiTimer;

    private readonly IApiCommandAvailabilityService _apiCommandAvailabilityService;

    private readonly IComputationOptionsFactory _optionsFactory;

    private readonly IStereoCameraAccessorFactory _stereoCameraAccessorFactory;

    private readonly ICylinderDetectionService _cylinderDetectionService;

    private readonly IDebugImagesStorageService _visibleImagesStorageService;

    /// <summary>
    /// Canvas overlay points, one PointCloudViewModel for each pair whose entry in
    /// _lastDetectedPoints is non-null. Pairs with null entries are skipped, so list positions can
    /// be fewer than the pair count.
    /// </summary>
    private readonly ObservableCollection<IPointCloudViewModel> _detectedPoints = [];

    /// <summary>
    /// One entry per processed pair, appended in pair order. A null entry stands for a pair with no
    /// mapped points, so that later pairs keep their pair index.
    /// </summary>
    private readonly ObservableCollection<PointDetectionResultVisual3dVm> _detectionResultVisuals = [];

    /// <summary>
    /// Image sizes of the AoIs currently shown on the canvas: only primary cameras, or every camera
    /// when secondary cameras are shown.
    /// </summary>
    private Size2I[]? _cameraImageSizes;

    /// <summary>
    /// Exists only while OnDetectPointsAsync runs; CancelDetectPointsCommand cancels it and the
    /// method's finally block disposes it and clears it.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;

    private IRegionNavigationJournal? _journal;

    private IStereoCameraAccessor? _stereoCameraAccessor;

    /// <summary>
    /// World points of the last detection, one slot per camera pair. A slot stays null when the
    /// loop stopped before reaching that pair.
    /// </summary>
    private IReadOnlyList<Point3D>[] _lastDetectedPoints = [];

    /// <summary>
    /// Spacing captured when detection starts, so re-clustering the stored points uses the spacing
    /// they were detected with rather than the current MinPointSpacingPx.
    /// </summary>
    private int _lastMinPointSpacingPx = MinPointSpacingPxDefault;

    private bool _areSecondaryCamerasShown;

    /// <summary>
    /// Set by a failed timer refresh; from then on UiTimerOnTick skips every refresh.
    /// </summary>
    private bool _loopErrorOccurred;

    /// <summary>
    /// Target calibration id passed to SaveComputedCalibrations3D in FinalizeCalibrationAsync; must
    /// be set before OkCommand runs.
    /// </summary>
    private string? _calibrationId;

    /// <summary>
    /// Per-pair calibrations that GetCalibration combines with the fitted cylinder; must be set
    /// before finalizing.
    /// </summary>
    private IReadOnlyList<IComputedCalibration3D>? _calibrations;

    /// <summary>
    /// Consumed by the next refresh that receives images, which saves exactly the images it
    /// displayed and clears the flag.
    /// </summary>
    private bool _isSaveVisibleImagesRequested;

    private double _clusteringFactor = ClusteringFactorDefault;

    /// <summary>
    /// Fixed diameter used when AutomaticDiameter is false. Each successful fit overwrites it with
    /// the fitted diameter.
    /// </summary>
    private double _specimenDiameter = 10;

    /// <summary>
    /// When true, TryFitCylinder passes no diameter and the service estimates one.
    /// </summary>
    private bool _automaticDiameter = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="CylinderDetectionPageViewModel"/> class.
    /// </summary>
    public CylinderDetectionPageViewModel(
        IMediator mediator,
        IDialogService dialogService,
        IUiUpdateTimer uiTimer,
        ICameraControlViewModel cameraControlViewModel,
        IDeviceControlViewModel deviceControlViewModel,
        IApiCommandAvailabilityService apiCommandAvailabilityService,
        IComputationOptionsFactory optionsFactory,
        IStereoCameraAccessorFactory stereoCameraAccessorFactory,
        ICylinderDetectionService cylinderDetectionService,
        IDebugImagesStorageService visibleImagesStorageService)
    {
        _mediator = mediator;
        _dialogService = dialogService;
        _uiTimer = uiTimer;
        _apiCommandAvailabilityService = apiCommandAvailabilityService;
        _optionsFactory = optionsFactory;
        _stereoCameraAccessorFactory = stereoCameraAccessorFactory;
        _cylinderDetectionService = cylinderDetectionService;
        _visibleImagesStorageService = visibleImagesStorageService;

        CameraControlViewModel = cameraControlViewModel;
        CameraControlViewModel.IsAoiSelectionVisible = false;
        CameraControlViewModel.IsIndependentShutterAvailable = true;
        DeviceControlViewModel = deviceControlViewModel;
        DeviceControlViewModel.IsSynchronizationControlAvailable = true;
        CorrespondenceFinderOptions = new CorrespondenceFinderOptions(dialogService, optionsFactory);

        // Starts as an already-completed task so that the first DetectPointsCommand is allowed to
        // start a run.
        DetectPointsTask = NotifyTask.Create(Task.CompletedTask);

        DetectPointsCommand = new DelegateCommand(() =>
        {
            // A new detection starts only when the previous one has finished; while one is running
            // the command does nothing.
            if (DetectPointsTask.IsCompleted)
            {
                DetectPointsTask = NotifyTask.Create(OnDetectPointsAsync).WithLogger(Log);
            }
        });

        CancelDetectPointsCommand = new DelegateCommand(() =>
        {
            // Does nothing when no detection is running, because the source exists only during a
            // run.
            _cancellationTokenSource?.Cancel();
        });

        OkCommand = new DelegateCommand(() =>
        {
            // Runs without awaiting; a failure is logged and shown in a dialog with the given
            // message.
            FinalizeCalibrationAsync().WithLogger(Log, dialogService, Strings.FailedToFinalizeCylinderDetection);
        }, () => IsActivated && IsDetected)
            .ObservesProperty(() => IsActivated)
            .ObservesProperty(() => IsDetected);
        CancelCommand = new DelegateCommand(() =>
        {
            _journal?.GoBack();
        }, () => IsActivated)
            .ObservesProperty(() => IsActivated);

        // Read-only views over the private collections, so bindings see every Clear, Add and
        // replacement.
        DetectedPoints = new ReadOnlyObservableCollection<IPointCloudViewModel>(_detectedPoints);
        DetectionResultVisuals = new ReadOnlyObservableCollection<PointDetectionResultVisual3dVm>(_detectionResultVisuals);
    }

    /// <summary>
    /// Gates OkCommand, CancelCommand and the timer-driven image refresh.
    /// </summary>
    private bool IsActivated { get; set; }

    /// <inheritdoc />
    public bool IsCanvasHidden { get; private set; }

    /// <summary>
    /// Minumum distance between the two neighboring points.
    /// </summary>
    [PublicAPI]
    public int MinPointSpacingPx { get; set; } = MinPointSpacingPxDefault;

    /// <summary>
    /// ClusteringFactor is used to determine same points in different camera images.
    /// The points are assumed to be the same when distance between then is less than
    /// AveragePixelSize * MinPointSpacingPx * ClusteringFactor
    /// </summary>
    [PublicAPI]
    public double ClusteringFactor
    {
        get => _clusteringFactor;
        set
        {
            // The comparison is exact, so only a changed value triggers re-meshing, re-masking and
            // refitting.
            if (_clusteringFactor != value)
            {
                _clusteringFactor = value;

                // Rebuilds the mesh of each pair that has a visual, using the new clustering
                // distance. This relies on _lastDetectedPoints having at least as many slots as
                // DetectionResultVisuals has entries.
                for (int idxPair = 0; idxPair < DetectionResultVisuals.Count; idxPair++)
                {
                    IReadOnlyList<Point3D>? pointCloud = _lastDetectedPoints[idxPair];
                    PointDetectionResultVisual3dVm? visual = DetectionResultVisuals[idxPair];
                    if (pointCloud != null && visual != null)
                        UpdatePointDetectionResultVisual(pointCloud, visual, idxPair);
                }

                // Must follow the mesh updates, because the inlier flags that colour the canvas
                // points come from the visuals just changed.
                UpdateDetectedPointMasks();

                // Refits on the inlier set produced by the new clustering.
                TryFitCylinder();

                ZoomExtents?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// True if the cylinder was successfully detected.
    /// </summary>
    [PublicAPI]
    private bool IsDetected => DetectedCylinder != null;

    /// <summary>
    /// Result of the cylinder detection.
    /// </summary>
    [PublicAPI]
    public ParametricCylinderDto? DetectedCylinder { get; private set; }

    /// <summary>
    /// Mapper used to interpolate world coordinates for a given image point. Single Stereo3DCameraMapper per bundle.
    /// </summary>
    [PublicAPI]
    [field: MaybeNull]
    public IDisplayCoordinatesMapperWithOptions3D CoordinatesMapper { get; private set; }

    /// <summary>
    /// Length unit name.
    /// </summary>
    [PublicAPI]
    public string LengthUnitName => CoordinatesMapper?.UnitName ?? "";

    /// <summary>
    /// Specimen diameter.
    /// </summary>
    [PublicAPI]
    public double SpecimenDiameter
    {
        get => _specimenDiameter;
        set
        {
            if (_specimenDiameter != value)
            {
                _specimenDiameter = value;

                // TryFitCylinder writes the fitted diameter back through this setter. A changed
                // value triggers one more fit, and the chain ends once the fitted diameter equals
                // the stored one.
                TryFitCylinder();
            }
        }
    }

    /// <summary>
    /// Flag if the calibration should compute the specimen diameter automatically.
    /// </summary>
    [PublicAPI]
    public bool AutomaticDiameter
    {
        get => _automaticDiameter;
        set
        {
            if (_automaticDiameter != value)
            {
                _automaticDiameter = value;

                // Refits because switching mode changes whether the diameter is fixed or
                // estimated.
                TryFitCylinder();

                ZoomExtents?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Camera control.
    /// </summary>
    public ICameraControlViewModel CameraControlViewModel { get; }

    /// <summary>
    /// Device control.
    /// </summary>
    public IDeviceControlViewModel DeviceControlViewModel { get; }

    /// <summary>
    /// Builds a new array on every access; it holds the camera and device controls.
    /// </summary>
    private IReadOnlyList<IActivatableViewModel> ActivatableViewModels => new IActivatableViewModel[] { CameraControlViewModel, DeviceControlViewModel };

    /// <summary>
    /// Correspondence finder options.
    /// </summary>
    public CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }

    /// <summary>
    /// Pairs of the cameras that are to be calibrated together.
    /// </summary>
    [PublicAPI]
    [field: MaybeNull]
    public IReadOnlyList<ICameraInfo> AvailableCameraPairs { get; private set; }

    /// <summary>
    /// Defines if secondary cameras are shown.
    /// By default, now only primary cameras are shown.
    /// </summary>
    [PublicAPI]
    public bool AreSecondaryCamerasShown
    {
        get => _areSecondaryCamerasShown;
        set
        {
            // Leaving early when the value is unchanged avoids re-initialising the canvas and
            // re-reading images for nothing.
            if (_areSecondaryCamerasShown == value)
                return;

            _areSecondaryCamerasShown = value;

            // Canvas can edit markers by mouse if only primary cameras are shown.
            if (ImageCanvas != null)
                ImageCanvas.CanEditMarkersByMouse = !value;

            if (_stereoCameraAccessor != null)
            {
                // Passing true asks for primary cameras only, so the sizes follow the new display
                // mode.
                _cameraImageSizes =
                    _stereoCameraAccessor
                        .GetImageAoIs(!AreSecondaryCamerasShown)
                        .Select(o => o.Size)
                        .ToArray();
                if (ImageCanvas != null)
                    ImageCanvas.InitializeImages(_cameraImageSizes, true);

                // With only primary cameras shown, world points are projected into each pair's
                // first camera.
                if (CoordinatesMapper != null)
                    CoordinatesMapper.MapToFirstPairedCamera = !value;

                // Reprojects the stored results so the overlay matches the new image layout.
                DisplayDetectedPoints(_lastDetectedPoints);

                // Refreshes right away instead of waiting for the next timer tick; a failure is
                // logged and shown in a dialog.
                RefreshShownImagesAsync()
                    .WithLogger(
                        Log,
                        _dialogService,
                        Common.Resources.Strings.UpdateImagesFailed);
            }
        }
    }

    /// <summary>
    /// True if the cylinder detection result has an error.
    /// </summary>
    [PublicAPI]
    [MemberNotNullWhen(true, nameof(ErrorMessage))]
    public bool HasErrors => !string.IsNullOrWhiteSpace(ErrorMessage);

    /// <summary>
    /// Error message that is set when cylinder detection failed.
    /// </summary>
    [PublicAPI]
    public string? ErrorMessage { get; private set; }

    /// <summary>
    /// Shortened camera id of the currently detecting camera pair.
    /// </summary>
    public string? CurrentlyDetectingPair { get; private set; }

    /// <summary>
    /// Command used to detect points.
    /// </summary>
    public ICommand DetectPointsCommand { get; }

    /// <summary>
    /// Command used to cancel point detection.
    /// </summary>
    public ICommand CancelDetectPointsCommand { get; }

    /// <summary>
    /// Command used to confirm the calibration.
    /// </summary>
    public ICommand OkCommand { get; }

    /// <summary>
    /// Cancel command.
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Tile is expanded after successful detection of the point set. Indicator is used
    /// to prevent tile from collapsing after reset of the point set clears the results.
    /// </summary>
    public bool IsDetectionResultExpanded { get; set; }

    /// <summary>
    /// Point detection task.
    /// </summary>
    [PublicAPI]
    public NotifyTask DetectPointsTask { get; private set; }

    /// <summary>
    /// Detected points.
    /// </summary>
    [PublicAPI]
    public ReadOnlyObservableCollection<IPointCloudViewModel> DetectedPoints { get; }

    /// <summary>
    /// Mesh geometry displayed in 3D view.
    /// </summary>
    [PublicAPI]
    public ReadOnlyObservableCollection<PointDetectionResultVisual3dVm> DetectionResultVisuals { get; }

    /// <summary>
    /// Mapping progress.
    /// </summary>
    [PublicAPI]
    public int MappingProgress { get; private set; }

    /// <summary>
    /// Attached image canvas.
    /// </summary>
    [PublicAPI]
    [field: MaybeNull]
    public IImageCanvasView ImageCanvas { get; private set; }

    /// <summary>
    /// Makes request to save visible images.
    /// </summary>
    public void RequestSaveVisibleImages()
    {
        // Only sets a flag; RefreshShownImagesAsync does the saving on its next run that receives
        // images.
        _isSaveVisibleImagesRequested = true;
    }

    public void SetCanvas(IImageCanvasView imageCanvas)
    {
        // Mouse editing follows the display mode. Image sizes are applied only if they are already
        // known; otherwise the AreSecondaryCamerasShown setter applies them later.
        ImageCanvas = imageCanvas;
        ImageCanvas.CanEditMarkersByMouse = !AreSecondaryCamerasShown;

        if (_cameraImageSizes != null)
            ImageCanvas.InitializeImages(_cameraImageSizes, false);
    }

    /// <summary>
    /// Throws when the number of pairs differs from the number of calibrations, or when either
    /// camera's maximum resolution in a pair differs from the full image size of the matching
    /// calibration model.
    /// </summary>
    private static void CheckSameResolutions(
        IReadOnlyList<ICameraInfo> cameraImageSizes,
        IReadOnlyList<IComputedCalibration3D> calibrations)
    {
        if (cameraImageSizes.Count != calibrations.Count)
            throw new InvalidOperationException("Number of camera pairs and calibrations must match.");

        for (int idxPair = 0; idxPair < cameraImageSizes.Count; idxPair++)
        {
            // Element 0 is compared with Model0 and element 1 with Model1, so the order of cameras
            // in a pair must match the order of the models.
            Size2I[] pairResolutions = cameraImageSizes[idxPair].GetMaxResolutionsPx();
            IComputedCalibration3D calibration = calibrations[idxPair];

            if (pairResolutions[0] != calibration.Model0.FullImageSizePx
                || pairResolutions[1] != calibration.Model1.FullImageSizePx)
                throw new InvalidOperationException($"Camera resolution does not match calibration resolution for pair {idxPair}.");
        }
    }

    /// <inheritdoc />
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // Returning true makes navigation reuse this instance for every request.
        return true;
    }

    /// <summary>
    /// Throws rather than returning null when the options ask for the mapper before it exists.
    /// </summary>
    IDisplayCoordinatesMapperWithOptions3D ICorrespondenceFinderOptionsOwner.Mapper3D =>
        CoordinatesMapper ?? throw new InvalidOperationException("Mapper should be initialized.");

    /// <summary>
    /// This page exposes no probes, so the sequence is empty.
    /// </summary>
    IEnumerable<ITemplatedMarkerViewModel> ICorrespondenceFinderOptionsOwner.GetAllProbes()
    {
        yield break;
    }

    void ICorrespondenceFinderOptionsOwner.CustomizeOptionsOnUpdate(CorrespondenceFinderOptionsDto optionsDto)
    {
        // Nothing.
    }

    void ICorrespondenceFinderOptionsOwner.RefreshCanvas()
    {
        // Throws because a canvas refresh requested through the options has no meaning before
        // SetCanvas.
        if (ImageCanvas == null)
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");

        ImageCanvas.RefreshCanvas();
    }

    private async Task OnDetectPointsAsync()
    {
        // Preconditions: the camera accessor, mapper and camera pairs must all be set.
        if (_stereoCameraAccessor == null)
            throw new ArgumentNullException(nameof(_stereoCameraAccessor));
        if (CoordinatesMapper == null)
            throw new ArgumentNullException(nameof(CoordinatesMapper));
        if (AvailableCameraPairs == null)
            throw new ArgumentNullException(nameof(AvailableCameraPairs));

        // Asks for confirmation only when every pair already has a non-empty result. A partial
        // earlier result is overwritten without asking.
        if (_lastDetectedPoints.Length != 0
            && _lastDetectedPoints.All(item => item is { Count: > 0 }))
        {
            // Detection continues unless the user gives a negative answer.
            bool proceed = !(await _dialogService.ShowQuestion(Strings.CylinderPointsAlreadyDetected, Strings.CylinderPointsAlreadyDetectedMsg).ConfigureAwait(true)).IsNegative();
            if (!proceed)
                return;
        }

        ErrorMessage = null;

        int cameraPairCount = AvailableCameraPairs.Count;

        _cancellationTokenSource = new CancellationTokenSource();

        // New all-null slots, one per pair. Displaying them clears the canvas points before the
        // new run.
        _lastDetectedPoints = new IReadOnlyList<Point3D>[cameraPairCount];
        DisplayDetectedPoints(_lastDetectedPoints);
        _detectionResultVisuals.Clear();

        // Clearing the cylinder disables OkCommand until a new fit succeeds.
        DetectedCylinder = null;

        IsDetectionResultExpanded = true;
        // Snapshots the spacing used by this run for later re-clustering.
        _lastMinPointSpacingPx = MinPointSpacingPx;

        try
        {
            // The loop and the background work use this run's source through a local copy,
            // independent of the field that finally clears.
            CancellationTokenSource cts = _cancellationTokenSource;

            // Ids of the first camera of each pair, indexed by pair index.
            List<string> firstCameraIds = _stereoCameraAccessor.GetCameraIds(true);

            for (int index = 0;
                 index < cameraPairCount;
                 index++)
            {
                // On cancellation the remaining slots stay null and get no visual, so
                // DetectionResultVisuals can end up shorter than _lastDetectedPoints.
                if (cts.IsCancellationRequested)
                    break;

                // Copied into a local so the background lambda captures this iteration's pair
                // index.
                int i = index;

                CurrentlyDetectingPair = AvailableCameraPairs[i].CameraIdShortened;

                // Only the first camera image of the pair is used; the mapper supplies the 3D
                // position of each point in it.
                GetLastCameraImages queryStereo1GridImages =
                    new(true, [firstCameraIds[i]]);
                using DisposableList<CameraImageB>? detectionImages =
                    await _mediator.Send(queryStereo1GridImages, cts.Token).ConfigureAwait(true);

                // A missing image also ends the loop, leaving the later pairs undetected.
                if (detectionImages == null || cts.IsCancellationRequested)
                    break;

                (List<Point3D> pointCloud, List<Point2D> imagePoints) =
                    await Task.Run(() =>
                    {
                        // Runs on a worker thread with the current MinPointSpacingPx, which equals
                        // the snapshot unless it is changed during the run.
                        Point2D[] keyPointsPx = _cylinderDetectionService.DetectKeyPoints(detectionImages[0].Image, MinPointSpacingPx);

                        // Task.FromResult wraps the synchronous result, and Task.Run unwraps it on
                        // completion.
                        return Task.FromResult(GetDetectedWorldPoints(
                            keyPointsPx: keyPointsPx,
                            stereoPairIndex: i,
                            ct: cts.Token));
                    }, cts.Token).ConfigureAwait(true);

                _lastDetectedPoints[i] = pointCloud;

                // Only a non-empty point cloud gets a textured mesh built from the images fetched
                // for this pair.
                if (pointCloud.Count > 0)
                {
                    TextureMaterialCache textureMaterialCache = new(
                        detectionImages.Select(img => img.Image)
                            .ToArray());

                    PointDetectionResultVisual3dVm poseDetectionResultVisual =
                        GetPointDetectionResultVisual(imagePoints, pointCloud, textureMaterialCache, i);
                    _detectionResultVisuals.Add(poseDetectionResultVisual);
                }
                else
                {
                    // The null placeholder keeps the visuals aligned with the pair indexes.
                    _detectionResultVisuals.Add(null);
                }
            }

            DisplayDetectedPoints(_lastDetectedPoints);

            // The not-found message is set only when no pair produced points and the run was not
            // cancelled.
            if (_lastDetectedPoints.All(item => item == null || item.Count == 0)
                && !cts.IsCancellationRequested)
                ErrorMessage = Strings.CylinderPointsNotDetected;
            ImageCanvas?.RefreshCanvas();

            // Fits on whatever inliers the new visuals mark; TryFitCylinder may replace the
            // message set above.
            TryFitCylinder();
        }
        catch (Exception ex)
        {
            // Shows any partial results, prefers the inner exception's message for the user, then
            // rethrows so the task records the failure.
            if (_lastDetectedPoints.Any(item => item != null))
                DisplayDetectedPoints(_lastDetectedPoints);
            Log.Error("Failed to detect camera pose.", ex);
            ErrorMessage = ex.InnerException?.Message ?? ex.Message;
            throw;
        }
        finally
        {
            // Runs on success, cancellation and failure alike, so the next run starts with no
            // source and zero progress.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
            MappingProgress = 0;
            CurrentlyDetectingPair = null;
            ZoomExtents?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Maps each key point through the mapper and drops any point that returns null. Both returned
    /// lists keep the same order, so index j of one matches index j of the other.
    /// </summary>
    private (List<Point3D> Points, List<Point2D> OriginalImagePoints) GetDetectedWorldPoints(
        IReadOnlyList<Point2D> keyPointsPx,
        int stereoPairIndex,
        CancellationToken ct)
    {
        if (CoordinatesMapper == null)
            throw new ArgumentNullException(nameof(CoordinatesMapper));

        List<Point2D> actualImagePoints = new(keyPointsPx.Count);
        List<Point3D> pointCloud = new(keyPointsPx.Count);

        MappingProgress = 0;
        for (int index = 0; index < keyPointsPx.Count; index++)
        {
            // Integer progress. With 40 points, index 2 gives 5 and index 3 gives 7; only
            // multiples of 5 that exceed the current value are published.
            int newProgress = (index * 100) / keyPointsPx.Count;
            if (newProgress > MappingProgress && newProgress % 5 == 0)
                MappingProgress = newProgress;

            // Cancellation returns the points mapped so far.
            if (ct.IsCancellationRequested)
                break;

            Point2D imagePt = keyPointsPx[index];
            // The pair index chooses which stereo pair the mapper uses.
            CameraPointPx cameraPointPx = new(stereoPairIndex, imagePt, WorldMappingResult.Found);
            (Point3D, bool)? worldAndSuccess =
                CoordinatesMapper.SingleImageToWorld(cameraPointPx);
            if (worldAndSuccess != null)
            {
                actualImagePoints.Add(imagePt);
                pointCloud.Add(worldAndSuccess.Value.Item1);
            }
        }

        // Set to 100 even when the loop ended early through cancellation.
        MappingProgress = 100;

        return (pointCloud, actualImagePoints);
    }

    /// <summary>
    /// The handler is async void, so errors are caught here; no caller could observe them
    /// otherwise.
    /// </summary>
    private async void UiTimerOnTick(object? sender, UiUpdateTimerEventArgs eventArgs)
    {
        // Refreshes stop when the page is inactive, when there is no canvas, or after a refresh
        // has failed.
        if (!IsActivated || _loopErrorOccurred || ImageCanvas == null)
            return;

        // The deferral is held until the refresh below completes.
        using (eventArgs.GetDeferral())
        {
            try
            {
                await RefreshShownImagesAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                EventNotifier.Publish(new UiUpdateErrorNotification(
                    $"{Common.Resources.Strings.UpdateImagesFailed} {ex.Message}"));
                Log.Error("Update images failed.", ex);
                // Stops all later timer refreshes, so one failure raises one notification rather
                // than one per tick.
                _loopErrorOccurred = true;
            }
        }
    }

    /// <summary>
    /// Fetches the latest images of the shown cameras, pushes them to the canvas and disposes them
    /// afterwards. It returns true on every path that does not throw.
    /// </summary>
    private async Task<bool> RefreshShownImagesAsync()
    {
        if (ImageCanvas == null)
            throw new ArgumentNullException(nameof(ImageCanvas));
        if (_stereoCameraAccessor == null)
            throw new ArgumentNullException(nameof(_stereoCameraAccessor));

        // True when secondary cameras are hidden, so only each pair's primary camera is queried.
        string[] cameraIds =
            _stereoCameraAccessor.GetCameraIds(!AreSecondaryCamerasShown).ToArray();
        GetLastCameraImages queryImages = new(
            true,
            cameraIds);
        DisposableList<CameraImageB>? images =
            await _mediator.Send(queryImages).ConfigureAwait(true);
        try
        {
            // A null result leaves the canvas unchanged; the finally block still runs.
            if (images == null)
                return true;
            ImageB[] imagesB = images.Select(img => img.Image).ToArray();
            ImageCanvas.UpdateImages(imagesB);

            if (_isSaveVisibleImagesRequested)
            {
                // The flag is cleared before the save, so a failed save is not retried on later
                // refreshes.
                _isSaveVisibleImagesRequested = false;
                await _visibleImagesStorageService.SaveImagesAsync(imagesB);
            }

            return true;
        }
        finally
        {
            // Disposed after the save, so the images stay valid while SaveImagesAsync reads them.
            images?.Dispose();
        }
    }

    /// <summary>
    /// Rebuilds every canvas point cloud by projecting each pair's world points into image
    /// coordinates. The current MapToFirstPairedCamera setting decides the target camera. Each pair
    /// with a non-null slot needs a matching entry in DetectionResultVisuals.
    /// </summary>
    private void DisplayDetectedPoints(IReadOnlyList<Point3D>[] results)
    {
        if (CoordinatesMapper == null)
            throw new ArgumentNullException(nameof(CoordinatesMapper));

        _detectedPoints.Clear();

        for (int pairIndex = 0; pairIndex < results.Length; pairIndex++)
        {
            IReadOnlyList<Point3D>? pointCloud = results[pairIndex];
            if (pointCloud != null)
            {
                CameraPointPx[] imagePoints =
                    pointCloud
                        .Select(item =>
                        {
                            // Any world point that cannot be projected back aborts the whole
                            // display with an exception.
                            CameraPointPx? cpMap = CoordinatesMapper.WorldToCameraImage(item, pairIndex);
                            if (cpMap == null)
                                throw new InvalidOperationException("Logic error - world point does not map back to camera.");
                            return cpMap.Value;
                        })
                        .ToArray();

                // Without a visual for the pair, every point is flagged false.
                IReadOnlyList<bool>? flags = DetectionResultVisuals[pairIndex]?.ShownInlierPointsFlags
                                             ?? new bool[imagePoints.Length];
                PointCloudViewModel pointCloudViewModel = new(imagePoints, flags);
                _detectedPoints.Add(pointCloudViewModel);
            }
        }
    }

    /// <summary>
    /// Keeps the projected image points and replaces only the inlier flags, using the visual at the
    /// same list position.
    /// </summary>
    private void UpdateDetectedPointMasks()
    {
        // Update detected points visuals for new masks.
        for (int index = 0; index < DetectedPoints.Count; index++)
        {
            IPointCloudViewModel pointCloudVm = DetectedPoints[index];
            IReadOnlyList<bool>? flags = DetectionResultVisuals[index]?.ShownInlierPointsFlags
                                          ?? new bool[pointCloudVm.ImagePointsPx.Count];
            // Replacing the item rather than mutating it raises a collection change the canvas can
            // react to.
            _detectedPoints[index] = new PointCloudViewModel(pointCloudVm.ImagePointsPx, flags);
        }
    }

    /// <summary>
    /// Clusters the world points with a distance scaled from the pair's average pixel size, then
    /// triangulates the largest cluster using the 2D image points at the same indexes.
    /// </summary>
    private PlaneIndexedTriangle[] GetLargestTriangleMesh(
        IReadOnlyList<Point2D> cameraPointsPx,
        IReadOnlyList<Point3D> worldPoints,
        int cameraPairIndex)
    {
        if (cameraPointsPx.Count != worldPoints.Count)
            throw new ArgumentException("Camera points and world points must have the same number of elements.");

        if (CoordinatesMapper == null)
            throw new ArgumentNullException(nameof(CoordinatesMapper));

        // For example, an average pixel size of 0.1, a spacing snapshot of 30 and a factor of 4
        // give 0.1 * 30 * 4 = 12 world units.
        double pixelSizeLocal = CoordinatesMapper.GetAveragePixelSize(cameraPairIndex) * _lastMinPointSpacingPx * ClusteringFactor;

        List<int> idxsInLargestCluster = _cylinderDetectionService.GetLargestCluster(worldPoints, pixelSizeLocal);

        return _cylinderDetectionService.TriangulateCluster(idxsInLargestCluster, cameraPointsPx);
    }

    private PointDetectionResultVisual3dVm GetPointDetectionResultVisual(
        IReadOnlyList<Point2D> cameraPointsPx,
        IReadOnlyList<Point3D> worldPoints,
        TextureMaterialCache textureMaterialCache,
        int cameraIndex)
    {
        // Meshes the detected points of the pair's first camera, using the images in the cache as
        // texture.
        PlaneIndexedTriangle[] mesh = GetLargestTriangleMesh(cameraPointsPx, worldPoints, cameraIndex);
        return new PointDetectionResultVisual3dVm(
            cameraPointsPx,
            worldPoints,
            mesh,
            textureMaterialCache,
            true);
    }

    /// <summary>
    /// Recomputes a visual's mesh for the current clustering distance. Errors are logged and shown
    /// in ErrorMessage rather than rethrown, so ClusteringFactor still updates the other pairs.
    /// </summary>
    private void UpdatePointDetectionResultVisual(
        IReadOnlyList<Point3D> worldPoints,
        PointDetectionResultVisual3dVm visual,
        int pairIndex)
    {
        if (CoordinatesMapper == null)
            throw new ArgumentNullException(nameof(CoordinatesMapper));

        try
        {
            bool tmpMap3d = CoordinatesMapper.MapToFirstPairedCamera;
            // Temporarily forces projection into the first camera of the pair, which is the camera
            // the points were detected in, regardless of display mode.
            CoordinatesMapper.MapToFirstPairedCamera = true;
            Point2D[] pointsBackproject = worldPoints
                .Select(item =>
                {
                    CameraPointPx? cpMap = CoordinatesMapper.WorldToCameraImage(item, pairIndex);
                    if (cpMap == null)
                        throw new InvalidOperationException("Logic error - world point does not map back to camera.");
                    return cpMap.Value.PointPx;
                })
                .ToArray();

            // Restores the display-mode setting before meshing.
            CoordinatesMapper.MapToFirstPairedCamera = tmpMap3d;

            PlaneIndexedTriangle[] mesh = GetLargestTriangleMesh(pointsBackproject, worldPoints, pairIndex);

            // Create index list from mesh.
            int[] idxsMesh = mesh.SelectMany(item => new[] { item.IdxA, item.IdxB, item.IdxC })
                .ToArray();

            // Update images on 3D.
            visual.MeshGeometry.ImageMeshGeometryVisible = idxsMesh.Length != 0;
            // Indexes are flattened three per triangle, in A, B, C order.
            visual.MeshGeometry.UpdateTriangles(idxsMesh);
        }
        catch (Exception ex)
        {
            Log.Error("UpdatePoseResultVisual", ex);
            ErrorMessage = ex.InnerException?.Message ?? ex.Message;
        }
    }

    /// <summary>
    /// Collects the world points the visuals flag as inliers across all pairs. Pairs without points
    /// or flags are skipped, and the loop stops at the shorter of the two collections.
    /// </summary>
    private List<Point3D> GetInlierWorldPoints()
    {
        List<Point3D> inlierWorldPoints = new List<Point3D>();

        // Bounded by both counts, because a cancelled run leaves fewer visuals than point slots.
        for (int index = 0; index < _lastDetectedPoints.Length && index < DetectionResultVisuals.Count; index++)
        {
            IReadOnlyList<Point3D>? points = _lastDetectedPoints[index];
            IReadOnlyList<bool>? flags = DetectionResultVisuals[index]?.ShownInlierPointsFlags;
            // Flags are matched to points by position, so each flag list is indexed like its point
            // list.
            if (points != null && flags != null)
                inlierWorldPoints.AddRange(
                    points.Where(
                        ( pt, j ) => flags[j]));
        }

        return inlierWorldPoints;
    }

    private void TryFitCylinder()
    {
        // Nothing to fit before the first detection run.
        if (_lastDetectedPoints.Length == 0)
            return;

        List<Point3D> inlierWorldPoints = GetInlierWorldPoints();
        // Null asks the service to estimate the diameter; otherwise the specimen diameter is held
        // fixed.
        double? diameter= AutomaticDiameter ? null : SpecimenDiameter;

        CylinderDetectionError error;
        // The service returns a null cylinder on failure and reports the reason through the error
        // code.
        ParametricCylinderDto? cylinder =
            _cylinderDetectionService.DetectCylinder(inlierWorldPoints,  diameter, out error);

        // Update initial guess of the standard cylinder diameter.
        if (cylinder != null)
            SpecimenDiameter = cylinder.Diameter;

        // Each error code maps to a user message; Ok clears it, and an unknown code throws.
        ErrorMessage = error switch
        {
            CylinderDetectionError.Ok => null,
            CylinderDetectionError.TooFewPoints => Strings.CylinderDetectedTooFewPoints,
            CylinderDetectionError.FailedToEstimate => Strings.CylinderFailedToEstimate,
            CylinderDetectionError.FailedToOptimize => Strings.CylinderFailedToOptimize,
            _ => throw new ArgumentOutOfRangeException()
        };

        // A non-null cylinder enables OkCommand through IsDetected.
        DetectedCylinder = cylinder;
    }

    /// <summary>
    /// Checks its preconditions, derives new calibrations from the cylinder, saves them under
    /// _calibrationId, confirms to the user and navigates back. If saving throws, no confirmation
    /// is shown and the page stays open.
    /// </summary>
    private async Task FinalizeCalibrationAsync()
    {
        if (_calibrationId == null)
            throw new InvalidOperationException("CalibrationId must be initialized.");
        if (_journal == null)
            throw new InvalidOperationException("IRegionNavigationJournal must be initialized.");
        if (_calibrations == null || CoordinatesMapper == null)
            throw new InvalidOperationException("Initial calibrations must be specified.");
        if (DetectedCylinder == null)
            throw new InvalidOperationException("Cylinder must be detected.");

        // The mapper is passed along with the initial calibrations and the fitted cylinder.
        IComputedCalibration3D[] calibration3Ds =
             _cylinderDetectionService.GetCalibration(DetectedCylinder, _calibrations, CoordinatesMapper);

            SaveComputedCalibrations3D command =
            new(_calibrationId,
                calibration3Ds.Cast<IComputedCalibration>().ToArray());
        await _mediator.Send(command).ConfigureAwait(true);

        await _dialogService.ShowInfo(Common.Resources.Strings.Info, Strings.CylindricalCoordinateSystemSaved).ConfigureAwait(true);
        _journal.GoBack();
    }

    private void OnPossibleAirspaceProblemNotification(PossibleAirspaceProblemNotification ntx)
    {
        // Hides the canvas while any modal dialog is open, as reported by the notification.
        IsCanvasHidden = ntx.AnyModalDialogOpen;
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <inheritdoc />
    public event EventHandler ZoomExtents;
}
