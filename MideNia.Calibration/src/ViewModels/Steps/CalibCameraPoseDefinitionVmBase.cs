/*
 * View model base for a wizard step that finds the pose of one or more stereo camera pairs by
 * detecting calibration pattern points in their images. Initialize must run first: it stores the
 * grid settings, builds the camera accessor, and creates one pose calibration service per pair
 * through abstract hooks that derived classes implement. The detect command runs
 * OnDetectCameraPoseAsync, which walks the pairs in order and fills three parallel per-pair
 * arrays: raw detection results, computed calibrations and 3D visuals. When every pair has a
 * calibration, their coordinate systems are joined. A single CancellationTokenSource, alive only
 * during a run, lets the cancel command, CancelCameraPoseDetectionIfRunning and Cleanup stop the
 * loop.
 */
using System;
using MideNia.Common.Options;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Calibration.Views;
using MideNia.Common.Canvas;
using MideNia.Common.Wizard;
using Privenex.WpfUtils.Tasks;
using HelixHelper.Tools;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Utilities;
using MediatR;
using MoreLinq;
using Nito.Mvvm;
using Prism.Commands;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// Sets up calibration for determining camera pose. This consists of detecting rectangular outlines in a calibration table pattern
    /// and comparing their positions with predefined location in the calibration board.
    /// </summary>
    public abstract class CalibCameraPoseDefinitionVmBase : ICalibCameraPoseDefinitionVm
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CalibCameraPoseDefinitionVmBase));

        private readonly IDialogService _dialogService;
        private readonly IComputationOptionsFactory _optionsFactory;
        /// <summary>
        /// Image sizes for the side currently shown; null until Initialize and after Cleanup. Kept
        /// so that SetCanvas can size a canvas that arrives after Initialize.
        /// </summary>
        private Size2I[]? _aoiSizes;
        /// <summary>
        /// One service per pair, in the same order as AvailableCameraPairs; the detection loop
        /// indexes both lists with the same pair index.
        /// </summary>
        private ICameraPoseCalibrationService3D[]? _calibrationServices;
        private CalibrationSettingsDto? _calibrationSettings;
        /// <summary>
        /// Exists only while a detection run is active: it is created before the loop and disposed
        /// and nulled in its finally block, so cancel calls outside a run do nothing.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        private bool _areOtherPairedCamerasShown;
        private int _selectedPairIndex;
        /// <summary>
        /// Template side taken from the options used in the last detection, so that re-clustering
        /// after a ClusteringFactor change uses the detection's value even if the options were
        /// edited since.
        /// </summary>
        private int _usedTemplateSide;
        /// <summary>
        /// Last value passed to SetCameraZoom, handed to visuals created later.
        /// </summary>
        private double _currentZoomValue;
        private IStereoCameraAccessor? _stereoCameraAccessor;
        private IReadOnlyList<ICameraInfo>? _availableCameraPairs;
        private IReadOnlyList<Rectangle2I>? _alignmentGrids;
        private int _detectionProgress;
        private NotifyTask _detectCameraPoseTask;
        private IReadOnlyList<DetectedCalibrationInfo>? _detectedCalibrationInfos;
        private string? _currentlyDetectingPair;
        private string? _lengthUnitName;
        private bool _isCanvasHidden;
        private bool _isHorizontal = true;
        private bool _isRotated180;
        private IImageCanvasView? _imageCanvas;

        /// <summary>
        /// The three arrays below are parallel and indexed by pair. They are replaced together at
        /// the start of each detection and in Cleanup. A null entry means that pair has no result.
        /// </summary>
        private IComputedCalibration3D?[] _computedCalibrations = Array.Empty<IComputedCalibration3D?>();
        private CameraPoseDetectionResultDto?[] _lastDetectionResults = Array.Empty<CameraPoseDetectionResultDto?>();
        private PoseResultVisual3dVm?[] _poseResultVisuals = Array.Empty<PoseResultVisual3dVm?>();
        private double _clusteringFactor = ClusteringFactorDefault;

        protected CalibCameraPoseDefinitionVmBase(IDialogService dialogService, IMediator mediator, IComputationOptionsFactory optionsFactory)
        {
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            Mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _optionsFactory = optionsFactory ?? throw new ArgumentNullException(nameof(optionsFactory));

            CorrespondenceFinderOptions = new CorrespondenceFinderOptions(dialogService, optionsFactory);
            // Starts as a completed task, so the first command execution passes the IsCompleted
            // guard and ConfirmDiscard and GetValidationErrors do not report a run in progress.
            DetectCameraPoseTask = NotifyTask.Create(Task.CompletedTask);

            DetectCameraPoseCommand = new DelegateCommand(() =>
            {
                // Ignores clicks while a run is active, so two detections never share the per-pair
                // arrays or the token source.
                if (DetectCameraPoseTask.IsCompleted)
                {
                    DetectCameraPoseTask = NotifyTask.Create(OnDetectCameraPoseAsync).WithLogger(Log);
                }
            });
            // Only signals cancellation. The loop notices it before the next pair or right after
            // the current pair's detection returns.
            CancelDetectCameraPoseCommand = new DelegateCommand(() => _cancellationTokenSource?.Cancel());

            DetectedPoints = new ReadOnlyObservableCollection<IPointCloudViewModel>(_detectedPoints);

            // Lets OnPossibleAirspaceProblemNotification toggle IsCanvasHidden while a modal
            // dialog is open.
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(OnPossibleAirspaceProblemNotification);
        }

        public abstract bool HasLiveCameras { get; }

        /// <summary>
        /// Mediator is initialized in constructor from a derived class.
        /// </summary>
        protected IMediator Mediator { get; }

        protected IStereoCameraAccessor? StereoCameraAccessor
        {
            get => _stereoCameraAccessor;
            private set
            {
                if (Equals(_stereoCameraAccessor, value)) return;
                _stereoCameraAccessor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The bounds check is needed because the index can outlive the arrays. For example, index
        /// 0 before the first detection or after Cleanup meets an empty array and yields null.
        /// </summary>
        public PoseResultVisual3dVm? SelectedPoseResultVisual => SelectedPairIndex >= 0 && SelectedPairIndex < _poseResultVisuals.Length
            ? _poseResultVisuals![SelectedPairIndex]
            : null;

        public IReadOnlyList<ICameraInfo>? AvailableCameraPairs
        {
            get => _availableCameraPairs;
            private set
            {
                if (Equals(_availableCameraPairs, value)) return;
                _availableCameraPairs = value;
                // HasMultiplePairs is derived from this list, so it is notified as well.
                OnPropertyChanged(nameof(HasMultiplePairs));
                OnPropertyChanged(nameof(AvailableCameraPairs));
            }
        }

        public IReadOnlyList<Rectangle2I>? AlignmentGrids
        {
            get => _alignmentGrids;
            set
            {
                if (Equals(_alignmentGrids, value)) return;
                _alignmentGrids = value;
                OnPropertyChanged();
            }
        }

        public int SelectedPairIndex
        {
            get => _selectedPairIndex;
            set
            {
                if (_selectedPairIndex == value) return;
                _selectedPairIndex = value;
                OnPropertyChanged(nameof(SelectedPoseResultVisual));
                OnPropertyChanged(nameof(SelectedPairIndex));

                // Zooms only when the newly selected pair has a visual to frame.
                if (SelectedPoseResultVisual != null)
                {
                    ZoomExtents?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool HasMultiplePairs => AvailableCameraPairs is not null && AvailableCameraPairs.Count > 1;

        public CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }

        #region Process result/State

        public IReadOnlyList<IComputedCalibration3D?> ComputedCalibrations => _computedCalibrations;

        /// <summary>
        /// Rebuilds all point clouds from scratch. Null results are skipped, so the collection can
        /// hold fewer clouds than there are pairs. Each point is tagged with its pair index rather
        /// than its position in the collection.
        /// </summary>
        private void DisplayDetectionResults(IList<CameraPoseDetectionResultDto?> results)
        {
            _detectedPoints.Clear();

            for (var index = 0; index < results.Count; index++)
            {
                var detectionResult = results[index];
                if (detectionResult is null) continue;

                var cameraPointList = new CameraPointPx[detectionResult.PointPairs.Count];

                for (var pairIndex = 0; pairIndex < detectionResult.PointPairs.Count; pairIndex++)
                {
                    // Takes the second camera's point when the other paired cameras are shown, so
                    // the points match the images on the canvas.
                    var point = AreOtherPairedCamerasShown ? detectionResult.PointPairs[pairIndex].Pt1Px : detectionResult.PointPairs[pairIndex].Pt0Px;
                    cameraPointList[pairIndex] = new CameraPointPx(index, point);
                }

                // The inlier masks are aligned index-for-index with PointPairs, so the cloud can
                // tell inliers from outliers.
                var pointCloudVm = new PointCloudViewModel(cameraPointList, detectionResult.InlierMasks);
                _detectedPoints.Add(pointCloudVm);
            }
        }

        public ICommand DetectCameraPoseCommand { get; }
        public ICommand CancelDetectCameraPoseCommand { get; }

        private readonly ObservableCollection<IPointCloudViewModel> _detectedPoints = new();
        public ReadOnlyObservableCollection<IPointCloudViewModel> DetectedPoints { get; }

        public int DetectionProgress
        {
            get => _detectionProgress;
            private set { if (_detectionProgress == value) return; _detectionProgress = value; OnPropertyChanged(); }
        }

        public NotifyTask DetectCameraPoseTask
        {
            get => _detectCameraPoseTask;
            private set
            {
                if (Equals(_detectCameraPoseTask, value)) return;
                _detectCameraPoseTask = value;
                // ConfirmDiscard depends on whether this task is still running.
                OnPropertyChanged(nameof(ConfirmDiscard));
                OnPropertyChanged(nameof(DetectCameraPoseTask));
            }
        }

        public IReadOnlyList<DetectedCalibrationInfo>? DetectedCalibrationInfos
        {
            get => _detectedCalibrationInfos;
            private set { if (Equals(_detectedCalibrationInfos, value)) return; _detectedCalibrationInfos = value; OnPropertyChanged(); }
        }

        public string? CurrentlyDetectingPair
        {
            get => _currentlyDetectingPair;
            private set
            {
                if (string.Equals(_currentlyDetectingPair, value, StringComparison.Ordinal)) return;
                _currentlyDetectingPair = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null message clears the status (raised at the start of detection); a non-null message
        /// carries a warning or an error text.
        /// </summary>
        public event EventHandler<CameraPoseDetectionEventArgs>? DetectionStatusChanged;

        /// <summary>
        /// Returns name of the length unit used in computing camera pose.
        /// </summary>
        protected string? LengthUnitName
        {
            get => _lengthUnitName;
            private set
            {
                if (string.Equals(_lengthUnitName, value, StringComparison.Ordinal)) return;
                _lengthUnitName = value;
                OnPropertyChanged();
            }
        }

        /// <param name="calibrationSettings">Includes grid info needed to compute camera pose.</param>
        /// <param name="pairInfos">Stereo camera pairs whose pose is detected.</param>
        protected async Task Initialize(CalibrationSettingsDto calibrationSettings,
            IReadOnlyList<StereoCameraInfoDto> pairInfos)
        {
            _calibrationSettings = calibrationSettings;
            LengthUnitName = calibrationSettings.GridInfo.UnitName;

            AvailableCameraPairs = pairInfos;
            // Always resets the selection to the first pair for the new pair list.
            SelectedPairIndex = 0;

            {
                // Builds the pair models from the two camera IDs and their non-trackable flags.
                var stereoCameraModels = pairInfos.Select(o => new StereoCameraPair(o.FirstCameraInfo.CameraId, o.SecondCameraInfo.CameraId,
                    o.FirstCameraInfo.IsCameraNonTrackable, o.SecondCameraInfo.IsCameraNonTrackable)).ToList();
                StereoCameraAccessor = CreateStereoCameraAccessor(stereoCameraModels);
            }

            // Passing true selects the first cameras of each pair, matching the default view where
            // the other paired cameras are hidden.
            _aoiSizes = StereoCameraAccessor.GetImageAoIs(!AreOtherPairedCamerasShown)
                .Select(o => o.Size).ToArray();

            // The canvas may not be set yet. In that case SetCanvas later initializes it from the
            // stored _aoiSizes.
            ImageCanvas?.InitializeImages(_aoiSizes, false);

            // Resumes on the captured context because the following steps raise property
            // notifications.
            var cameraModelsPairs = await GetComputedCameraModelsAsync(pairInfos).ConfigureAwait(true);
            var correspondenceFinderOptionsDto = _optionsFactory.CreateCorrespondenceFinderDefault();
            // Each Initialize resets the correspondence options to factory defaults, discarding
            // earlier edits.
            CorrespondenceFinderOptions.UpdateFromDto(correspondenceFinderOptionsDto);
            _calibrationServices = new ICameraPoseCalibrationService3D[AvailableCameraPairs.Count];

            // Services are created one after another in pair order. The camera model list must
            // hold an entry for each pair at the same index, or the indexing throws.
            for (var index = 0; index < AvailableCameraPairs.Count; index++)
            {
                var (cameraComputedCalibration0, cameraComputedCalibration1) = cameraModelsPairs[index];
                _calibrationServices[index] = await CreatePoseCalibrationServiceAsync(index, cameraComputedCalibration0, cameraComputedCalibration1).ConfigureAwait(true);
            }
        }

        public virtual void SetCanvas(IImageCanvasView imageCanvas)
        {
            // Throws on null. If Initialize already ran, the canvas is sized immediately from the
            // stored sizes.
            ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));
            if (_aoiSizes is not null)
            {
                ImageCanvas.InitializeImages(_aoiSizes, false);
            }
        }

        protected abstract IStereoCameraAccessor CreateStereoCameraAccessor(IReadOnlyList<StereoCameraPair> pairs);
        protected abstract Task<IReadOnlyList<(IComputedCalibration cameraComputedCalibration0, IComputedCalibration cameraComputedCalibration1)>> GetComputedCameraModelsAsync(IReadOnlyList<StereoCameraInfoDto> selectedCameras);
        protected abstract Task<ICameraPoseCalibrationService3D> CreatePoseCalibrationServiceAsync(int pairIndex, IComputedCalibration cameraModel0, IComputedCalibration cameraModel1);
        /// <summary>
        /// The flag picks the first camera of each pair when true and the second when false.
        /// </summary>
        protected abstract Task<RetainableList<CameraImageB>> GetCameraImagesAsync(bool firstNotSecond);
        protected abstract (Rectangle2I, Rectangle2I) GetImageAoIs(int pairIndex);

        private async Task OnDetectCameraPoseAsync()
        {
            // Does nothing until Initialize has run or after Cleanup has cleared these fields.
            if (AvailableCameraPairs is null || StereoCameraAccessor is null || _calibrationServices is null) return;

            var cameraPairCount = AvailableCameraPairs.Count;
            // A local copy keeps the loop working on the same services even if Cleanup nulls the
            // field during an await.
            var calibrationServices = _calibrationServices;

            // Asks for confirmation only when an earlier result exists. A negative answer leaves
            // all previous results untouched.
            if (_lastDetectionResults.Any(item => item is not null) &&
                (await _dialogService.ShowQuestion(Resources.Strings.CameraPoseAlreadyDetected, Resources.Strings.CameraPoseAlreadyDetectedMsg).ConfigureAwait(true)).IsNegative())
            {
                return;
            }

            DetectionStatusChanged?.Invoke(this, new CameraPoseDetectionEventArgs(null));

            DetectedCalibrationInfos = null;
            // Resets the services before detecting again.
            calibrationServices.ForEach(o => o.Reset());

            _cancellationTokenSource = new CancellationTokenSource();

            var opts = GetCameraPoseDetectionSettings();
            // OfType drops entries that are not StereoCameraInfoDto, so this array can be shorter
            // than the pair count.
            var stereoPairInfos = AvailableCameraPairs.OfType<StereoCameraInfoDto>().ToArray();
            // One info per pair. It is filled during the loop and published in the finally block
            // even after a failure or cancellation.
            var calibrationInfos = AvailableCameraPairs.Select(o => new DetectedCalibrationInfo(o.CameraIdShortened)).ToArray();

            // The old results are disposed only after the new empty arrays are installed and the
            // point display is cleared, so the display no longer references them.
            var previousResults = _lastDetectionResults;
            _lastDetectionResults = new CameraPoseDetectionResultDto[cameraPairCount];
            _computedCalibrations = new IComputedCalibration3D[cameraPairCount];
            _poseResultVisuals = new PoseResultVisual3dVm[cameraPairCount];

            // All entries are null at this point, so this clears every point cloud.
            DisplayDetectionResults(_lastDetectionResults);

            OnPropertyChanged(nameof(SelectedPoseResultVisual));

            foreach (var previous in previousResults)
            {
                previous?.Dispose();
            }

            try
            {
                // Progress<int> reports on the context captured here, so DetectionProgress is set
                // from that context.
                var progress = new Progress<int>(i => { DetectionProgress = i; });
                var cts = _cancellationTokenSource;

                for (var pairIndex = 0; pairIndex < cameraPairCount; pairIndex++)
                {
                    // Pairs not reached after cancellation keep null entries.
                    if (cts.IsCancellationRequested) break;
                    // Cleanup can null the accessor during an await in an earlier iteration.
                    if (StereoCameraAccessor is null) throw new ArgumentNullException(nameof(StereoCameraAccessor));

                    CurrentlyDetectingPair = calibrationInfos[pairIndex].CameraPairName;

                    var calibrationService = calibrationServices[pairIndex];
                    var (aoi0, aoi1) = GetImageAoIs(pairIndex);

                    IComputedCalibration3D computedCalibration;

                    // The result stays stored in _lastDetectionResults, and is read from there
                    // later for the overlay, the extreme points and the stereo estimates; it is
                    // disposed when replaced by a new detection or on Cleanup.
                    var result = await calibrationService.DetectCameraPoseAsync(aoi0, aoi1, opts, progress, cts.Token).ConfigureAwait(true);
                    {
                        // A result that arrives after cancellation is disposed, and its slot stays
                        // null.
                        if (cts.IsCancellationRequested)
                        {
                            result?.Dispose();
                            break;
                        }

                        _lastDetectionResults[pairIndex] = result;
                        _usedTemplateSide = opts.CorrespondenceFinderOptions.TemplateSide;

                        // FirstOrDefault gives null when the service returns no calibration; the
                        // cast keeps it null.
                        computedCalibration = (IComputedCalibration3D)calibrationService.ComputeAndGetCalibrations()?.FirstOrDefault();
                        calibrationInfos[pairIndex].ReprojectionErrorPx = computedCalibration?.RmsReprojectionErrorPx;
                        calibrationInfos[pairIndex].CoveragePercent = result?.CoveragePercent;
                        // May store null, which makes GetValidationErrors refuse to proceed.
                        _computedCalibrations[pairIndex] = computedCalibration!;

                        // A visual is built only when both a result and a calibration exist,
                        // leaving the slot null otherwise.
                        if (result is not null && computedCalibration is not null)
                        {
                            var textureMaterialCache = new TextureMaterialCache(result.DetectionImages.Select(img => img.Image).ToArray());
                            var poseResultVisual = await GetPoseResultVisual(result, computedCalibration, textureMaterialCache, pairIndex).ConfigureAwait(true);
                            _poseResultVisuals[pairIndex] = poseResultVisual;
                        }

                        // A null coverage does not match the pattern, so it gives no warning. For
                        // example, 42.0 warns and 50.0 does not.
                        if (calibrationInfos[pairIndex].CoveragePercent is < 50d)
                        {
                            DetectionStatusChanged?.Invoke(this, new CameraPoseDetectionEventArgs(Resources.Strings.CameraPoseCoverageLessThanHalf));
                        }
                    }
                }

                // Redraws the points now that the results are filled in.
                DisplayDetectionResults(_lastDetectionResults);
                ImageCanvas?.RefreshCanvas();

                // After detection, determine coordinate systems.
                if (ComputedCalibrations.All(o => o is not null))
                {
                    await ApplyIndependentCoordinateSystem(ComputedCalibrations, stereoPairInfos).ConfigureAwait(true);
                }
                else if (!cts.IsCancellationRequested)
                {
                    DetectionStatusChanged?.Invoke(this, new CameraPoseDetectionEventArgs(Resources.Strings.CameraPoseNotDetected));
                }
            }
            catch (Exception exc)
            {
                // On failure every computed calibration is cleared so the step cannot be
                // confirmed. Results and visuals are kept, and the rethrow faults the NotifyTask.
                for (var i = 0; i < ComputedCalibrations.Count; i++)
                {
                    _computedCalibrations[i] = null;
                }
                Log.Error("Failed to detect camera pose.", exc);
                // Prefers the inner exception's message when there is one.
                DetectionStatusChanged?.Invoke(this, new CameraPoseDetectionEventArgs(exc.InnerException?.Message ?? exc.Message));
                throw;
            }
            finally
            {
                // Runs after success, cancellation and failure alike. It releases the token source
                // and publishes whatever per-pair info was gathered.
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;

                DetectionProgress = 0;
                CurrentlyDetectingPair = null;
                DetectedCalibrationInfos = calibrationInfos;

                OnPropertyChanged(nameof(SelectedPoseResultVisual));
                ZoomExtents?.Invoke(this, EventArgs.Empty);
            }
        }

        private CameraPoseDetectionSettingsDto GetCameraPoseDetectionSettings()
        {
            return new CameraPoseDetectionSettingsDto(CorrespondenceFinderOptions.CreateDto())
            {
                IsHorizontal = IsHorizontal,
                IsRotated180 = IsRotated180,
                MaxSearchPointCount = 0,
            };
        }

        /// <summary>
        /// Creates a new view model with geometry and textures of the detected camera pose grid.
        /// </summary>
        private async Task<PoseResultVisual3dVm> GetPoseResultVisual(CameraPoseDetectionResultDto result,
            IComputedCalibration3D computedCalibration, TextureMaterialCache textureMaterialCache, int pairIndex)
        {
            // Keeps only the pairs whose mask entry at the same index is true.
            var filteredPairsPx = result.PointPairs.Where((item, id) => result.InlierMasks[id]).ToArray();
            // The mesh uses first-camera pixels as its 2D points.
            var cameraPoints = filteredPairsPx.Select(item => item.Pt0Px).ToArray();

            var (aoi0, aoi1) = GetImageAoIs(pairIndex);
            var worldPoints = computedCalibration.TriangulateWorldPositions(filteredPairsPx, aoi0, aoi1);
            // Triangle indices come from clustering the 2D points with the current factor and the
            // template side recorded at detection time.
            var indices = await Mediator.Send(new TriangulatePointsWithClustering(cameraPoints, ClusteringFactor, _usedTemplateSide)).ConfigureAwait(true);

            return new PoseResultVisual3dVm(cameraPoints, worldPoints, indices, textureMaterialCache, _currentZoomValue);
        }

        /// <summary>
        /// Recomputes only the triangles. The points and world positions of the existing visual
        /// stay as they are.
        /// </summary>
        private async Task UpdatePoseResultVisual(CameraPoseDetectionResultDto result, PoseResultVisual3dVm visual)
        {
            var filteredPairsPx = result.PointPairs.Where((item, id) => result.InlierMasks[id]).ToArray();
            var cameraPoints = filteredPairsPx.Select(item => item.Pt0Px).ToArray();

            var indices = await Mediator.Send(new TriangulatePointsWithClustering(cameraPoints, ClusteringFactor, _usedTemplateSide)).ConfigureAwait(true);

            // Flattens the triangles into three indices each; two triangles give six integers.
            var indicesInt = indices.SelectMany(item => new[] { item.IdxA, item.IdxB, item.IdxC }).ToArray();
            visual.MeshGeometry.UpdateTriangles(indicesInt);
        }

        private const double ClusteringFactorDefault = 2;

        public double ClusteringFactor
        {
            get => _clusteringFactor;
            set
            {
                if (_clusteringFactor == value) return;
                _clusteringFactor = value;
                OnPropertyChanged();

                for (var index = 0; index < _poseResultVisuals.Length; index++)
                {
                    var visual = _poseResultVisuals[index];
                    if (visual is null) continue;

                    // A visual only exists where detection produced a result at the same index, so
                    // a null here breaks that rule.
                    var result = _lastDetectionResults[index] ?? throw new InvalidOperationException("Logic error - cannot have a result visual without a matching detection result.");

                    // Not awaited. The setter returns at once, and updates for several pairs can
                    // be in flight together.
                    UpdatePoseResultVisual(result, visual).WithLogger(Log, _dialogService);
                }
            }
        }

        public IImageCanvasView? ImageCanvas { get => _imageCanvas; private set { if (Equals(_imageCanvas, value)) return; _imageCanvas = value; OnPropertyChanged(); } }

        /// <summary>
        /// Switches the canvas between the first and second cameras of the pairs. The point display
        /// and images follow only when the accessor exists, and the alignment grids are renotified
        /// only when switching back to the first cameras.
        /// </summary>
        public bool AreOtherPairedCamerasShown
        {
            get => _areOtherPairedCamerasShown;
            set
            {
                if (_areOtherPairedCamerasShown == value) return;
                _areOtherPairedCamerasShown = value;
                OnPropertyChanged();

                if (StereoCameraAccessor is not null)
                {
                    _aoiSizes = StereoCameraAccessor.GetImageAoIs(!AreOtherPairedCamerasShown)
                        .Select(o => o.Size).ToArray();
                    ImageCanvas?.InitializeImages(_aoiSizes!, true);
                    DisplayDetectionResults(_lastDetectionResults);
                    RefreshShownImages().WithLogger(Log, _dialogService, MideNia.Common.Resources.Strings.UpdateImagesFailed);

                    if (!_areOtherPairedCamerasShown)
                    {
                        OnPropertyChanged(nameof(AlignmentGrids));
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Aborts the camera pose detection process if it is currently running.
        /// </summary>
        public async Task CancelCameraPoseDetectionIfRunning()
        {
            // Signals cancellation, then waits until the current run (or the completed
            // placeholder) has finished.
            _cancellationTokenSource?.Cancel();
            await DetectCameraPoseTask.TaskCompleted.ConfigureAwait(true);
        }

        public async Task RefreshShownImages()
        {
            // Requires SetCanvas to have been called first.
            if (ImageCanvas is null) throw new InvalidOperationException("Logic error - image canvas must be initialized.");

            // The image list is disposed when this method exits. A null result leaves the canvas
            // unchanged.
            using var cameraImages = await GetCameraImagesAsync(!AreOtherPairedCamerasShown).ConfigureAwait(true);
            if (cameraImages is null) return;

            ImageCanvas.UpdateImages(cameraImages.Select(img => img.Image).ToArray());
        }

        /// <summary>
        /// For each pair, triangulates its leftmost and rightmost inlier points and measures their
        /// distance. The largest distance goes to the joiner; for example, distances of 1.2 and 1.5
        /// pass 1.5.
        /// </summary>
        private async Task ApplyIndependentCoordinateSystem(IReadOnlyList<IComputedCalibration3D> calibrations, IReadOnlyList<StereoCameraInfoDto> pairInfos)
        {
            // Requires Initialize to have stored the settings.
            if (_calibrationSettings is null) throw new InvalidOperationException("Calibration settings should be initialized.");

            var gridInfo = _calibrationSettings.GridInfo;
            var compositeService = await Mediator.Send(new CreateCompositeCalibrationJoinerService3D(calibrations, gridInfo)).ConfigureAwait(true);

            var maxDistance = 0d;
            for (var pairIndex = 0; pairIndex < calibrations.Count; pairIndex++)
            {
                var calibration = calibrations[pairIndex];

                var (start, end) = GetDetectedExtremePoints(pairIndex);

                var (aoi0, aoi1) = GetImageAoIs(pairIndex);
                var startWorldPosition = calibration.TriangulateWorldPosition(start.Pt0Px, start.Pt1Px, aoi0, aoi1);
                var endWorldPosition = calibration.TriangulateWorldPosition(end.Pt0Px, end.Pt1Px, aoi0, aoi1);

                var distanceTo = startWorldPosition.DistanceTo(endWorldPosition);
                if (distanceTo > maxDistance)
                {
                    maxDistance = distanceTo;
                }
            }

            compositeService.ApplyIndependentCoordinateSystems(pairInfos, maxDistance);
        }

        /// <summary>
        /// Returns detected points that are on the edges of grid set.
        /// </summary>
        public (ImagePointPairPx firstCameraCenter, ImagePointPairPx secondCameraCenter) GetDetectedExtremePoints(int pairIndex)
        {
            // Throws for an index outside the current results, including any index before the
            // first detection.
            if (pairIndex < 0 || pairIndex >= _lastDetectionResults.Length) throw new ArgumentOutOfRangeException(nameof(pairIndex));

            var detectionResult = _lastDetectionResults[pairIndex] ?? throw new InvalidOperationException("No points detected.");

            ImagePointPairPx? startPoints = null;
            ImagePointPairPx? endPoints = null;
            // Scans only inliers. The start is the pair with the smallest first-camera X and the
            // end the pair with the largest. Strict comparisons keep the earliest point on ties.
            for (var j = 0; j < detectionResult.PointPairs.Count; j++)
            {
                if (!detectionResult.InlierMasks[j]) continue;

                var point = detectionResult.PointPairs[j];
                if(startPoints is null || point.Pt0Px.X < startPoints.Value.Pt0Px.X) startPoints = point;
                if(endPoints is null || point.Pt0Px.X > endPoints.Value.Pt0Px.X) endPoints = point;
            }

            // Reached when the result has no inlier at all.
            if (startPoints is null || endPoints is null) throw new InvalidOperationException("Start and end point must be defined.");

            return (startPoints.Value, endPoints.Value);
        }

        public IReadOnlyList<IStereoEstimates> GetUsedStereoEstimates()
        {
            // All-or-nothing: one missing pair makes the whole call throw.
            if (_lastDetectionResults.Any(item => item is null)) throw new InvalidOperationException("No points detected in some of the pairs.");

            return _lastDetectionResults.Select(item => item!.StereoEstimates).ToList();
        }

        /// <summary>
        /// Notifies pose results visuals that a camera zoom is changed.
        /// </summary>
        public void SetCameraZoom(double zoomValue)
        {
            foreach (var visual in _poseResultVisuals)
            {
                visual?.SetCurrentZoom(zoomValue);
            }
            // Stored for visuals created by a later detection.
            _currentZoomValue = zoomValue;
        }

        public bool IsCanvasHidden { get => _isCanvasHidden; private set { if (_isCanvasHidden == value) return; _isCanvasHidden = value; OnPropertyChanged(); } }

        private void OnPossibleAirspaceProblemNotification(PossibleAirspaceProblemNotification ntx)
        {
            IsCanvasHidden = ntx.AnyModalDialogOpen;
        }

        public bool IsHorizontal
        {
            get => _isHorizontal;
            set { if (_isHorizontal == value) return; _isHorizontal = value; OnPropertyChanged(); }
        }

        public bool IsRotated180
        {
            get => _isRotated180;
            set { if (_isRotated180 == value) return; _isRotated180 = value; OnPropertyChanged(); }
        }

        /// <returns>Returns a string describing the error if some settings are not correct, or <see langword="null"/> if all is fine.</returns>
        public string? GetValidationErrors()
        {
            if (DetectCameraPoseTask.IsNotCompleted)
            {
                return Resources.Strings.CannotProceedDetectionInProgress;
            }

            // The counts must match and every entry must be non-null. Before any detection the
            // array is empty, so any nonzero pair count fails; a null pair list never matches.
            if (ComputedCalibrations.Count == AvailableCameraPairs?.Count)
            {
                if (!ComputedCalibrations.Any(item => item is null))
                {
                    return null;
                }
            }

            return Resources.Strings.CannotProceedCalibrationNotComputed;
        }

        /// <summary>
        /// Cancels without waiting for the run. It disposes every stored result and empties the
        /// per-pair arrays.
        /// </summary>
        public virtual void Cleanup()
        {
            _cancellationTokenSource?.Cancel();

            AvailableCameraPairs = null;
            DetectedCalibrationInfos = null;

            _aoiSizes = null;
            _calibrationServices = null;
            _calibrationSettings = null;

            StereoCameraAccessor = null;
            ImageCanvas?.InitializeImages(Array.Empty<Size2I>(), false);
            _detectedPoints.Clear();

            foreach (var previous in _lastDetectionResults)
            {
                previous?.Dispose();
            }
            _lastDetectionResults = Array.Empty<CameraPoseDetectionResultDto?>();
            _computedCalibrations = Array.Empty<IComputedCalibration3D?>();
            _poseResultVisuals = Array.Empty<PoseResultVisual3dVm?>();
            OnPropertyChanged(nameof(SelectedPoseResultVisual));

            // The accessor is already null, so this setter does not reload the canvas.
            AreOtherPairedCamerasShown = false;

            // The visuals array is already empty, so resetting the factor starts no re-clustering.
            ClusteringFactor = ClusteringFactorDefault;
        }

        /// <summary>
        /// True while a run is active or while any pair holds a result that leaving the step would
        /// discard.
        /// </summary>
        public bool ConfirmDiscard => DetectCameraPoseTask.IsNotCompleted || _lastDetectionResults.Any(item => item is not null);

        public event EventHandler? ZoomExtents;

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            var args = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, args);
        }
    }
}
