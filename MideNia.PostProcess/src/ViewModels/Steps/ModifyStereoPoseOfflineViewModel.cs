/*
 * Runs the offline stereo-pose step of a calibration wizard. On the first activation it loads the
 * record's camera pairs, camera models and length unit, and builds an accessor to the recorded
 * images. The detect command then runs stereo-pose detection on each pair in turn and keeps the
 * results in arrays indexed by pair, along with an unscaled and a scaled calibration and a
 * textured 3D mesh for each pair. Once every pair has been computed, it places one 3D caliper line
 * per pair. Each caliper has an editable physical length, and that length rescales the pair's
 * calibration, which ComputedStereoPoses exposes. Cleanup resets every piece of this shared state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Options;
using MideNia.Common.Wizard;
using Privenex.WpfUtils.Tasks;
using HelixHelper.Tools;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using GalriNor.Types.PolygonArea;
using GalriNor.Types.Utilities;
using MediatR;
using Nito.Mvvm;
using Prism.Commands;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.PostProcess.ViewModels.Steps
{
    /// <summary>
    /// The pair index is the key shared by the detection arrays, the caliper collections,
    /// _cameraModels and the accessor's AOI lists, so all of them must be filled and cleared
    /// together.
    /// </summary>
    public class ModifyStereoPoseOfflineViewModel : StepperWizardPageViewModel<SharedModifyOffline3dCalibrationWizardData>, IModifyStereoPoseOfflineViewModel, ICorrespondenceFinderOptionsOwner
    {
        /// <summary>
        /// Used both as the starting value of _clusteringFactor and as the value that Cleanup
        /// restores.
        /// </summary>
        private const double ClusteringFactorDefault = 2;
        private readonly IDialogService _dialogService;
        private readonly IOfflineStereoCameraAccessorFactory _stereoCameraAccessorFactory;
        private readonly IStereoPoseCalibrationService _calibrationService;
        private readonly MideNia.Calibration.ViewModels.Markers.ICaliper3dViewModelFactory _caliper3dViewModelFactory;

        private readonly ObservableCollection<IPointCloudViewModel> _detectedPoints = new ObservableCollection<IPointCloudViewModel>();
        private readonly ObservableCollection<ILineMarkerViewModel> _caliperLines = new ObservableCollection<ILineMarkerViewModel>();
        private readonly ObservableCollection<PhysicalLengthViewModel> _caliperLengths = new ObservableCollection<PhysicalLengthViewModel>();
        /// <summary>
        /// Holds, for each pair, the last 3D caliper line that passed CommitCaliper's checks.
        /// CommitCaliper uses it as the reference length when it carries the physical length over
        /// to a moved line. AreSecondaryCamerasShown uses it to put the calipers back in place.
        /// </summary>
        private readonly IList<Line3D> _lastValidCaliperLines = new List<Line3D>();

        /// <summary>
        /// One tuple per camera pair, in AvailableCameraPairs order. Item1 and Item2 are passed to
        /// detection as the models for the first and second image of that pair.
        /// </summary>
        private IReadOnlyList<(IComputedCameraModel, IComputedCameraModel)> _cameraModels;
        /// <summary>
        /// Sizes of the AOIs on the side currently shown, either the first or the second camera of
        /// each pair. The canvas is initialized from these sizes, and IsCameraPointValid checks
        /// caliper endpoints against them.
        /// </summary>
        private Size2I[] _cameraImageSizes;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Images kept until a canvas exists. SetCanvas shows them, then disposes them and clears
        /// the field.
        /// </summary>
        private DisposableList<CameraImageB> _detectionImagesTmp;

        /// <summary>
        /// Calibrations as detection returned them, one per pair; a null entry means that pair was
        /// not computed. Validation, caliper placement and ApplyScale all read from this array.
        /// </summary>
        private IComputedCalibration3D[] _computedStereoPosesNoScale = Array.Empty<IComputedCalibration3D>();
        /// <summary>
        /// Starts as the same objects as the unscaled array. ApplyScale then replaces each entry
        /// with a copy scaled by that pair's caliper.
        /// </summary>
        private IComputedCalibration3D[] _computedStereoPosesWithScale = Array.Empty<IComputedCalibration3D>();
        /// <summary>
        /// Raw detection output per pair, including point pairs and inlier masks. A null entry
        /// means detection failed or never ran for that pair.
        /// </summary>
        private StereoPoseDetectionResultDto[] _lastDetectionResults = Array.Empty<StereoPoseDetectionResultDto>();
        /// <summary>
        /// Mesh visuals per pair. An entry stays null when that pair's detection returned nothing.
        /// </summary>
        private PointDetectionResultVisual3dVm[] _poseResultVisuals = Array.Empty<PointDetectionResultVisual3dVm>();

        private IOfflineStereoCameraAccessor _stereoCameraAccessor;

        private IDisplayCoordinatesMapperWithOptions3D _caliperCoordinatesMapper;

        private int _selectedPairIndex;
        private double _clusteringFactor = ClusteringFactorDefault;
        private int _usedTemplateSide;
        private bool _areSecondaryCamerasShown;
        private bool _canvasHidden;

        /// <summary>
        /// Computed in InitializeCaliperInput. CustomizeOptionsOnUpdate writes it back into every
        /// options DTO, so the caliper's correspondence search keeps this epipolar limit.
        /// </summary>
        private double _idealMaxEpipolarErrorPx;

        private string _distancesBetweenCamerasInfo;
        private string _stereoAnglesInfo;
        private IReadOnlyList<ICameraInfo> _availableCameraPairs;
        private string _currentlyDetectingPair;
        private string _lengthUnitName;
        private int _detectionProgress;
        private NotifyTask _detectStereoPoseTask;
        private IReadOnlyList<DetectedCalibrationInfo> _detectedCameraPose;
        private IImageCanvasView _imageCanvas;


        public ModifyStereoPoseOfflineViewModel(
            StepperWizardSharedDataLocator dataLocator,
            IDialogService dialogService,
            IMediator mediator,
            IOfflineStereoCameraAccessorFactory stereoCameraAccessorFactory,
            IStereoPoseCalibrationService calibrationService,
            ICaliper3dViewModelFactory caliper3dViewModelFactory,
            IComputationOptionsFactory optionsFactory) : base(dataLocator, dialogService, mediator)
        {
            _dialogService = dialogService;
            _stereoCameraAccessorFactory = stereoCameraAccessorFactory;
            _calibrationService = calibrationService;
            _caliper3dViewModelFactory = caliper3dViewModelFactory;
            CaliperLines = new ReadOnlyObservableCollection<ILineMarkerViewModel>(_caliperLines);
            CaliperLengths = new ReadOnlyObservableCollection<PhysicalLengthViewModel>(_caliperLengths);
            CorrespondenceFinderOptions = new CorrespondenceFinderOptions(dialogService, optionsFactory);

            // Starting from an already completed task lets the first command press pass its
            // IsCompleted check, and keeps ConfirmDiscard false until a detection actually starts.
            DetectStereoPoseTask = NotifyTask.Create(Task.CompletedTask);
            DetectStereoPoseCommand = new DelegateCommand(() =>
            {
                // Presses that arrive while a detection is still running are ignored, so two
                // detections never share the result arrays.
                if (DetectStereoPoseTask.IsCompleted)
                {
                    DetectStereoPoseTask = NotifyTask.Create(OnDetectStereoPoseAsync).WithLogger(Log);
                }
            });
            // Cancellation is checked between pairs and after each pair's detection, and the token
            // is also passed to the detection service.
            CancelDetectStereoPoseCommand = new DelegateCommand(() => { _cancellationTokenSource?.Cancel(); });

            DetectedPoints = new ReadOnlyObservableCollection<IPointCloudViewModel>(_detectedPoints);
            // Registers this step in the wizard's shared data, where other steps can reach it.
            SharedData.StereoPoseStep = this;

            // Starts from the dialog service's current state.
            // OnPossibleAirspaceProblemNotification then keeps the flag in step with modal dialogs
            // opening and closing.
            IsCanvasHidden = _dialogService.IsDialogOpen;
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(OnPossibleAirspaceProblemNotification);
        }

        /// <summary>
        /// Asks the user to confirm before discarding while a detection is running or once any pair
        /// has a result.
        /// </summary>
        protected override bool ConfirmDiscard => DetectStereoPoseTask.IsNotCompleted || _lastDetectionResults.Any(item => item != null);
        protected override bool IsResetAoiRequired => true;
        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.RequiresEnabled;

        /// <summary>
        /// The setter raises change notifications for every property derived from the mapper,
        /// because the caliper UI and the header text depend on whether a mapper exists.
        /// </summary>
        private IDisplayCoordinatesMapperWithOptions3D CaliperCoordinatesMapperRaw
        {
            get => _caliperCoordinatesMapper;
            set
            {
                if (Equals(_caliperCoordinatesMapper, value))
                {
                    return;
                }

                _caliperCoordinatesMapper = value;
                OnPropertyChanged(nameof(HasCaliperInput));
                OnPropertyChanged(nameof(InstructionsHeaderText));
                // Notifies under the fully qualified name of the explicitly implemented Mapper3D,
                // which returns this same mapper.
                OnPropertyChanged("MideNia.Common.Canvas.ViewModels.ICorrespondenceFinderOptionsOwner.Mapper3D");
                OnPropertyChanged(nameof(CaliperCoordinatesMapperRaw));
            }
        }

        public bool HasCaliperInput => CaliperCoordinatesMapperRaw != null;

        public bool IsCanvasHidden
        {
            get => _canvasHidden;
            private set
            {
                if (_canvasHidden == value)
                {
                    return;
                }

                _canvasHidden = value;
                OnPropertyChanged(nameof(IsCanvasHidden));
            }
        }

        /// <summary>
        /// A change re-meshes every pair that has both a detection result and a visual. The two
        /// arrays always have the same length, since they are created and reset together.
        /// </summary>
        public double ClusteringFactor
        {
            get => _clusteringFactor;
            set
            {
                if (_clusteringFactor == value)
                {
                    return;
                }

                _clusteringFactor = value;

                OnPropertyChanged(nameof(ClusteringFactor));
                for (int i = 0; i < _poseResultVisuals.Length; i++)
                {
                    var detResult = _lastDetectionResults[i];
                    var visual = _poseResultVisuals[i];
                    if (detResult != null && visual != null)
                    {
                        // The update is started without awaiting it. Failures are routed to the
                        // log and the dialog service, so the setter returns at once.
                        UpdatePoseResultVisual(detResult, visual).WithLogger(Log, _dialogService);
                    }
                }
            }
        }

        /// <summary>
        /// Before calipers exist, the header asks the user to run detection; afterwards it joins
        /// the caliper positioning and length-input instructions.
        /// </summary>
        public string InstructionsHeaderText =>
            HasCaliperInput
                ? string.Join(" ", Calibration.Resources.Strings.PositionCaliperToCoverPhysLength,
                    Calibration.Resources.Strings.InputCaliperLineLength)
                : Calibration.Resources.Strings.PressDetectPoseButtonMsg;

        public string DistancesBetweenCamerasInfo
        {
            get => _distancesBetweenCamerasInfo;
            private set
            {
                if (string.Equals(_distancesBetweenCamerasInfo, value, StringComparison.Ordinal))
                {
                    return;
                }

                _distancesBetweenCamerasInfo = value;
                OnPropertyChanged(nameof(DistancesBetweenCamerasInfo));
            }
        }

        public string StereoAnglesInfo
        {
            get => _stereoAnglesInfo;
            private set
            {
                if (string.Equals(_stereoAnglesInfo, value, StringComparison.Ordinal))
                {
                    return;
                }

                _stereoAnglesInfo = value;
                OnPropertyChanged(nameof(StereoAnglesInfo));
            }
        }

        public CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }

        /// <summary>
        /// Returns null for an index outside the array, which includes the empty array before any
        /// detection.
        /// </summary>
        public PointDetectionResultVisual3dVm SelectedPoseResultVisual =>
            SelectedPairIndex >= 0 && SelectedPairIndex < _poseResultVisuals.Length
                ? _poseResultVisuals[SelectedPairIndex]
                : null;

        public int SelectedPairIndex
        {
            get => _selectedPairIndex;
            set
            {
                if (_selectedPairIndex == value)
                {
                    return;
                }

                _selectedPairIndex = value;
                OnPropertyChanged(nameof(SelectedPoseResultVisual));
                OnPropertyChanged(nameof(SelectedPairIndex));
                // The view is asked to zoom only when the newly selected pair actually has a
                // visual to show.
                if (SelectedPoseResultVisual != null)
                {
                    // new pose has been selected
                    ZoomExtents?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool HasMultiplePairs => AvailableCameraPairs != null && AvailableCameraPairs.Count > 1;

        public IReadOnlyList<ICameraInfo> AvailableCameraPairs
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
                OnPropertyChanged(nameof(AvailableCameraPairs));
            }
        }

        /// <summary>
        /// Switches the display between the first and second camera of every pair. While the second
        /// cameras are shown, mouse editing of markers is turned off.
        /// </summary>
        public bool AreSecondaryCamerasShown
        {
            get => _areSecondaryCamerasShown;
            set
            {
                if (_areSecondaryCamerasShown == value)
                {
                    return;
                }

                _areSecondaryCamerasShown = value;
                OnPropertyChanged(nameof(AreSecondaryCamerasShown));
                if (ImageCanvas != null)
                {
                    ImageCanvas.CanEditMarkersByMouse = !value;
                }

                // Before activation there is no accessor yet, so only the flag and the
                // mouse-editing state change.
                if (_stereoCameraAccessor == null)
                {
                    return;
                }

                _cameraImageSizes = _stereoCameraAccessor.GetImageAoIs(!AreSecondaryCamerasShown).Select(o => o.Size).ToArray();

                ImageCanvas?.InitializeImages(_cameraImageSizes, true);
                if (CaliperCoordinatesMapperRaw != null)
                {
                    // The mapper projects calipers onto the first camera of each pair only while
                    // the first cameras are shown.
                    CaliperCoordinatesMapperRaw.MapToFirstPairedCamera = !value;
                }

                // The cast requires every caliper to be a Caliper3dViewModel. Indexing
                // _lastValidCaliperLines by the same position relies on both lists being filled in
                // the same loop of InitializeCaliperInput.
                var caliperLines = _caliperLines.Cast<Caliper3dViewModel>().ToArray();
                for (int i = 0; i < caliperLines.Length; i++)
                {
                    // Resets each caliper to its last committed 3D line, which reprojects it onto
                    // the newly shown side and drops any uncommitted drag.
                    caliperLines[i].SetFromDto(_lastValidCaliperLines[i]);
                }

                // Redraws the detected points from the stored results, using the second image's
                // coordinates when the second cameras are shown.
                DisplayDetectionResults(_lastDetectionResults);
                RefreshShownImages();
            }
        }

        public string CurrentlyDetectingPair
        {
            get => _currentlyDetectingPair;
            private set
            {
                if (string.Equals(_currentlyDetectingPair, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentlyDetectingPair = value;
                OnPropertyChanged(nameof(CurrentlyDetectingPair));
            }
        }

        public string LengthUnitName
        {
            get => _lengthUnitName;
            private set
            {
                if (string.Equals(_lengthUnitName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _lengthUnitName = value;
                OnPropertyChanged(nameof(LengthUnitName));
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
                {
                    return;
                }

                _detectionProgress = value;
                OnPropertyChanged(nameof(DetectionProgress));
            }
        }

        public NotifyTask DetectStereoPoseTask
        {
            get => _detectStereoPoseTask;
            private set
            {
                if (Equals(_detectStereoPoseTask, value))
                {
                    return;
                }

                _detectStereoPoseTask = value;
                OnPropertyChanged(nameof(ConfirmDiscard));
                OnPropertyChanged(nameof(DetectStereoPoseTask));
            }
        }

        public IReadOnlyList<DetectedCalibrationInfo> DetectedCalibrationInfos
        {
            get => _detectedCameraPose;
            private set
            {
                if (Equals(_detectedCameraPose, value))
                {
                    return;
                }

                _detectedCameraPose = value;
                OnPropertyChanged(nameof(DetectedCalibrationInfos));
            }
        }

        public ReadOnlyObservableCollection<ILineMarkerViewModel> CaliperLines { get; }
        public ReadOnlyObservableCollection<PhysicalLengthViewModel> CaliperLengths { get; }

        /// <summary>
        /// Callers receive the calibrations with the caliper scale applied, not the raw detection
        /// output.
        /// </summary>
        public IReadOnlyList<IComputedCalibration3D> ComputedStereoPoses => _computedStereoPosesWithScale;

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
                OnPropertyChanged(nameof(ImageCanvas));
            }
        }

        /// <summary>
        /// Called by the view once its canvas exists. Rotation, editability and image sizes that
        /// were gathered before this call are applied here.
        /// </summary>
        public void SetCanvas(IImageCanvasView imageCanvas)
        {
            ImageCanvas = imageCanvas;
            ImageCanvas.CanvasRotation = SharedData.CameraRotation;
            ImageCanvas.CanEditMarkersByMouse = !AreSecondaryCamerasShown;

            if (_cameraImageSizes != null)
            {
                ImageCanvas.InitializeImages(_cameraImageSizes, false);
            }

            if (_detectionImagesTmp != null)
            {
                ImageCanvas?.UpdateImages(_detectionImagesTmp.Select(img => img.Image).ToArray());
                _detectionImagesTmp.Dispose();
                _detectionImagesTmp = null;
            }
        }

        /// <summary>
        /// Returns an empty list, so the base step requests no extra cameras.
        /// </summary>
        protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            // no additional camera is used or needed here
            return Task.FromResult<IReadOnlyList<string>>(new List<string>());
        }

        /// <summary>
        /// Checks are made in order and the first failure wins: a running detection, then each
        /// caliper in turn (mappable to 3D, nonzero pixel length, positive physical length), then
        /// every pair having a computed calibration. Null means the step may proceed.
        /// </summary>
        protected override string GetValidationErrors()
        {
            if (DetectStereoPoseTask.IsNotCompleted)
            {
                return Calibration.Resources.Strings.CannotProceedDetectionInProgress;
            }

            for (int i = 0; i < _caliperLines.Count; i++)
            {
                var caliperVm = (Caliper3dViewModel)_caliperLines[i];
                var dto = caliperVm.TryCreateDto();
                var lengthVm = CaliperLengths[i];

                if (dto == null)
                {
                    return string.Format(Calibration.Resources.Strings.CaliperCannotBeMappedTo3D, i);
                }

                if (caliperVm.LengthPx <= 0)
                {
                    return string.Format(Calibration.Resources.Strings.CaliperLengthZero, i);
                }

                if (lengthVm.Value <= 0)
                {
                    return string.Format(Calibration.Resources.Strings.CaliperLengthMustBePositive, i);
                }
            }

            // The count must equal the pair count with no nulls. For example, with two pairs where
            // the second failed, the array is [calibration, null] and the not-computed message is
            // returned. When the pairs are null, the counts never match.
            if (_computedStereoPosesNoScale.Length == AvailableCameraPairs?.Count &&
                !_computedStereoPosesNoScale.Any(item => item == null))
            {
                return null;
            }

            return Calibration.Resources.Strings.CannotProceedCalibrationNotComputed;
        }

        #region ICorrespondenceFinderOptionsOwner

        IDisplayCoordinatesMapperWithOptions3D ICorrespondenceFinderOptionsOwner.Mapper3D => CaliperCoordinatesMapperRaw;

        IEnumerable<ITemplatedMarkerViewModel> ICorrespondenceFinderOptionsOwner.GetAllProbes() =>
            _caliperLines.Cast<ITemplatedMarkerViewModel>();

        /// <summary>
        /// Overrides the generic epipolar limit with the one derived for caliper adjustment.
        /// </summary>
        void ICorrespondenceFinderOptionsOwner.CustomizeOptionsOnUpdate(CorrespondenceFinderOptionsDto optionsDto) =>
            optionsDto.MaxFinalEpipolarUndistPx = _idealMaxEpipolarErrorPx;

        void ICorrespondenceFinderOptionsOwner.RefreshCanvas()
        {
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            ImageCanvas.RefreshCanvas();
        }

        #endregion

        /// <summary>
        /// Only works after InitializeCaliperInput has created the mapper; before that it throws.
        /// </summary>
        public IReadOnlyList<IStereoEstimates> GetStereoEstimates()
        {
            if (CaliperCoordinatesMapperRaw == null)
            {
                throw new ArgumentNullException(nameof(CaliperCoordinatesMapperRaw));
            }

            return CaliperCoordinatesMapperRaw.GetStereoEstimates();
        }

        /// <summary>
        /// Accepts a moved caliper only if both endpoints lie inside its own camera's image and the
        /// line still maps to 3D. An invalid move changes nothing, and the previous valid line
        /// stays as the reference.
        /// </summary>
        public void CommitCaliper(ILineMarkerViewModel lineMarkerViewModel)
        {
            if (lineMarkerViewModel == null)
            {
                throw new ArgumentNullException(nameof(lineMarkerViewModel));
            }

            // The caliper's position in the list equals its pair index, because
            // InitializeCaliperInput adds one caliper per pair in order.
            var intendedCameraIndex = _caliperLines.IndexOf(lineMarkerViewModel);
            var newValidLine = ((Caliper3dViewModel)lineMarkerViewModel).TryCreateDto();
            if (IsCameraPointValid(lineMarkerViewModel.StartPoint, intendedCameraIndex) &&
                IsCameraPointValid(lineMarkerViewModel.EndPoint, intendedCameraIndex) &&
                newValidLine.HasValue)
            {
                var oldValidLine = _lastValidCaliperLines[intendedCameraIndex];
                var scalingFactor = _caliperLengths[intendedCameraIndex].Value / oldValidLine.Length;
                var newLength = newValidLine.Value.Length;
                _lastValidCaliperLines[intendedCameraIndex] = newValidLine.Value;

                _caliperLengths[intendedCameraIndex].Value = newLength * scalingFactor;
                // Because the physical length was scaled in proportion, ApplyScale arrives at the
                // same factor (150 / 300 = 0.5), so moving a caliper changes the shown length but
                // not the pair's scale.
                ApplyScale(intendedCameraIndex);
                DistancesBetweenCamerasInfo = GetDistancesBetweenCamerasInfo();
            }
        }

        /// <summary>
        /// True only when the point exists, belongs to the caliper's own camera, and lies in [0,
        /// width) by [0, height) of that camera's shown AOI. It is false while no image sizes are
        /// known.
        /// </summary>
        private bool IsCameraPointValid(CameraPointPx? cameraPoint, int intendedCameraIndex)
        {
            if (cameraPoint == null || _cameraImageSizes == null)
            {
                return false;
            }

            var actualCameraIndex = cameraPoint.Value.CameraIndex;
            var point = cameraPoint.Value.PointPx;
            return actualCameraIndex == intendedCameraIndex &&
                   point.X >= 0 && point.X < _cameraImageSizes[actualCameraIndex].Width &&
                   point.Y >= 0 && point.Y < _cameraImageSizes[actualCameraIndex].Height;
        }

        /// <summary>
        /// Needs the unit, camera models, accessor and pairs that OnActivateAsync loads. It detects
        /// the pairs one at a time on the captured UI context, then builds the caliper input only
        /// if every pair succeeded.
        /// </summary>
        private async Task OnDetectStereoPoseAsync()
        {
            if (LengthUnitName == null)
            {
                throw new ArgumentNullException(nameof(LengthUnitName));
            }

            if (_cameraModels == null)
            {
                throw new ArgumentNullException(nameof(_cameraModels));
            }

            if (_stereoCameraAccessor == null)
            {
                throw new ArgumentNullException(nameof(_stereoCameraAccessor));
            }

            if (AvailableCameraPairs == null)
            {
                throw new ArgumentNullException(nameof(AvailableCameraPairs));
            }

            // The overwrite question appears only when every pair already has a result, so a
            // partial or cancelled earlier run is repeated without asking.
            if (_lastDetectionResults.Length > 0 &&
                _lastDetectionResults.All(item => item != null) &&
                (await _dialogService.ShowQuestion(Calibration.Resources.Strings.StereoPoseAlreadyDetected,
                    Calibration.Resources.Strings.StereoPoseAlreadyDetectedMsg).ConfigureAwait(true)).IsNegative())
            {
                return;
            }

            ErrorMessage = null;
            DetectedCalibrationInfos = null;
            var cameraPairCount = AvailableCameraPairs.Count;
            _cancellationTokenSource = new CancellationTokenSource();

            var opts = CorrespondenceFinderOptions.CreateDto();
            var calibrationInfos = AvailableCameraPairs.Select(o =>
                new DetectedCalibrationInfo(o.CameraIdShortened)).ToArray();

            // The arrays are reallocated at the current pair count, which discards earlier results
            // and keeps all four arrays the same length.
            _lastDetectionResults = new StereoPoseDetectionResultDto[cameraPairCount];
            _computedStereoPosesNoScale = new IComputedCalibration3D[cameraPairCount];
            _computedStereoPosesWithScale = new IComputedCalibration3D[cameraPairCount];
            _poseResultVisuals = new PointDetectionResultVisual3dVm[cameraPairCount];
            DisplayDetectionResults(_lastDetectionResults);
            OnPropertyChanged(nameof(SelectedPoseResultVisual));

            // Calipers belong to the old calibrations, so they are removed before the new
            // detection begins.
            ClearCaliperInput();

            try
            {
                // Progress<int> posts reports to the context it was created on, so
                // DetectionProgress is updated on the UI thread.
                var progress = new Progress<int>(i => { DetectionProgress = i; });
                // A local copy of the token source is kept because the finally block disposes and
                // nulls the field.
                var cts = _cancellationTokenSource;
                for (var index = 0; index < cameraPairCount; index++)
                {
                    if (cts.IsCancellationRequested)
                    {
                        break;
                    }

                    CurrentlyDetectingPair = calibrationInfos[index].CameraPairName;
                    // The image pair is disposed at the end of each iteration, after both
                    // detection and building the visual have used it.
                    using var detectionImages = _stereoCameraAccessor.GetImagePair(index) ?? throw new InvalidOperationException("Logic error - the images for detection should be available.");
                    var (aoiImage0, aoiImage1) = _stereoCameraAccessor.GetImageAoIPair(index);

                    var detectionResult = await _calibrationService
                        .DetectAndComputeAsync(
                        detectionImages[0].Image,
                        detectionImages[1].Image,
                        aoiImage0,
                        aoiImage1,
                        _cameraModels[index].Item1,
                        _cameraModels[index].Item2,
                        opts,
                        LengthUnitName,
                        progress,
                        cts.Token)
                        .ConfigureAwait(true);

                    if (cts.IsCancellationRequested)
                    {
                        break;
                    }

                    // A null result leaves null in every array for this pair. Both calibration
                    // arrays get the same object until ApplyScale replaces the scaled entry.
                    _lastDetectionResults[index] = detectionResult?.Item1;
                    // The template side used here is saved so that later re-meshing from
                    // ClusteringFactor uses the same value.
                    _usedTemplateSide = opts.TemplateSide;
                    calibrationInfos[index].ReprojectionErrorPx = detectionResult?.Item2.RmsReprojectionErrorPx;
                    calibrationInfos[index].CoveragePercent = detectionResult?.Item1.CoveragePercent;
                    _computedStereoPosesNoScale[index] = detectionResult?.Item2;
                    _computedStereoPosesWithScale[index] = detectionResult?.Item2;

                    if (detectionResult != null)
                    {
                        var textureMaterialCache = new TextureMaterialCache(detectionImages.Select(img => img.Image).ToArray());
                        var visual = await GetPoseResultVisual(detectionResult.Value.Item1, detectionResult.Value.Item2, textureMaterialCache, index)
                            .ConfigureAwait(true);
                        _poseResultVisuals[index] = visual;
                    }

                    const double coverageSufficientForPrecision =
                        50; // below 50%, precision of reprojection error estimation decreases notably
                    // The pattern matches only a known coverage below 50, so a missing coverage
                    // never triggers the warning.
                    if (calibrationInfos[index].CoveragePercent is < coverageSufficientForPrecision)
                    {
                        ErrorMessage = Calibration.Resources.Strings.StereoPoseCoverageLessThanHalf;
                    }
                }

                DisplayDetectionResults(_lastDetectionResults);
                DistancesBetweenCamerasInfo = GetDistancesBetweenCamerasInfo();
                StereoAnglesInfo = GetStereoAnglesInfo();
                // Calipers are built only when all pairs succeeded. A cancelled run leaves nulls
                // without setting the not-detected message.
                if (_computedStereoPosesNoScale.All(o => o != null))
                {
                    await InitializeCaliperInput().ConfigureAwait(true);
                }
                else if (!cts.IsCancellationRequested)
                {
                    ErrorMessage = Calibration.Resources.Strings.StereoPoseNotDetected;
                }

                ImageCanvas?.RefreshCanvas();
            }
            catch (Exception ex)
            {
                // Clearing every unscaled entry makes GetValidationErrors block proceeding after a
                // failure.
                for (var index = 0; index < _computedStereoPosesNoScale.Length; index++)
                {
                    _computedStereoPosesNoScale[index] = null;
                }

                if (_computedStereoPosesNoScale.Any(item => item != null))
                {
                    DisplayDetectionResults(_lastDetectionResults);
                }

                Log.Error("Failed to detect camera pose.", ex);
                ErrorMessage = ex.InnerException?.Message ?? ex.Message;
                // Rethrowing faults the NotifyTask, so the logger attached by the command also
                // sees the error.
                throw;
            }
            finally
            {
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
                DetectionProgress = 0;
                CurrentlyDetectingPair = null;
                // Per-pair reprojection and coverage values are published even after a cancel or
                // failure, covering the pairs reached so far.
                DetectedCalibrationInfos = calibrationInfos;
                OnPropertyChanged(nameof(SelectedPoseResultVisual));
                ZoomExtents?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds the 3D coordinate mapper from the unscaled calibrations, pairs, options and
        /// detected correspondences through the mediator. It then adds one length view model, one
        /// caliper and one last-valid line per pair, in pair order.
        /// </summary>
        private async Task InitializeCaliperInput()
        {
            if (AvailableCameraPairs == null)
            {
                throw new ArgumentNullException(nameof(AvailableCameraPairs));
            }

            if (_computedStereoPosesNoScale == null || _computedStereoPosesNoScale.Any(item => item == null))
            {
                throw new ArgumentNullException(nameof(_computedStereoPosesNoScale));
            }


            var cameraPairs = AvailableCameraPairs.Select(o => new StereoCameraPair(
                o.GetCameraIds()[0],
                o.GetCameraIds()[1])).ToList();

            var correspondenceFinderOptionsDto = CorrespondenceFinderOptions.CreateDto();
            // Derived once per detection and stored, so CustomizeOptionsOnUpdate can apply it
            // again whenever the options change.
            _idealMaxEpipolarErrorPx = GetIdealMaxEpipolarErrorPxForCaliper();
            correspondenceFinderOptionsDto.MaxFinalEpipolarUndistPx = _idealMaxEpipolarErrorPx;

            var stereoPointCorrespondences = _lastDetectionResults.Select(item =>
            {
                var stereoEstimates = item?.StereoEstimates;
                if (stereoEstimates == null)
                {
                    // Every pair must have detection results here; the caller ensures this by
                    // running only when all pairs were computed.
                    throw new InvalidOperationException("No points detected.");
                }

                return stereoEstimates;
            }).ToList();

            var getMapperQry = new GetCoordinatesMapper3dForComputedCalibrationsOffline(
                _computedStereoPosesNoScale,
                cameraPairs,
                correspondenceFinderOptionsDto,
                SharedData.AoIs,
                SharedData.MethodName,
                SharedData.RecordName,
                SharedData.FrameIndex,
                stereoPointCorrespondences,
                true,
                0);

            var mapper = await Mediator.Send(getMapperQry).ConfigureAwait(true);
            CaliperCoordinatesMapperRaw = mapper;
            CaliperCoordinatesMapperRaw.MapToFirstPairedCamera = !AreSecondaryCamerasShown;
            for (int i = 0; i < _computedStereoPosesNoScale.Length; i++)
            {
                var aLine = GetInitialCaliperLine(i);
                // The physical length starts equal to the line's raw length, so the initial scale
                // factor is 1 until the user enters a real length.
                var physicalLengthViewModel = new PhysicalLengthViewModel($"Cam{i}", aLine.Length, LengthUnitName);
                // Unsubscribed in ClearCaliperInput before the collection is cleared.
                physicalLengthViewModel.PropertyChanged += LengthVmOnPropertyChanged;
                _caliperLengths.Add(physicalLengthViewModel);

                var caliper = _caliper3dViewModelFactory.Create(aLine, CaliperCoordinatesMapperRaw, i, CorrespondenceFinderOptions.TemplateSide);
                // An invalid caliper aborts the whole method, which leaves the lists holding only
                // the pairs handled so far.
                if (!caliper.IsValid)
                {
                    throw new InvalidOperationException("An error occurred during the positioning of the caliper line in the camera.");
                }

                caliper.Name = physicalLengthViewModel.GetCanvasString();
                _caliperLines.Add(caliper);

                var newLine = caliper.TryCreateDto() ?? throw new InvalidOperationException("Reference DTO must be creatable.");
                _lastValidCaliperLines.Add(newLine);
            }
        }

        /// <summary>
        /// Spans the caliper between the inliers with the smallest and largest x in the first
        /// image, each triangulated with the pair's unscaled calibration.
        /// </summary>
        private Line3D GetInitialCaliperLine(int pairIndex)
        {
            if (_computedStereoPosesNoScale == null)
            {
                throw new ArgumentNullException(nameof(_computedStereoPosesNoScale));
            }

            if (pairIndex < 0 || pairIndex >= _computedStereoPosesNoScale.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(pairIndex));
            }

            var calibration = _computedStereoPosesNoScale[pairIndex] ?? throw new InvalidOperationException("Calibration not computed.");

            var extremePoints = GetDetectedExtremePoints(pairIndex);
            var currentPair = extremePoints.Item1;
            var endPair = extremePoints.Item2;

            var (image0Aoi, image1Aoi) = GetImageAoIs(pairIndex);

            var currentPoint = calibration.TriangulateWorldPositionRaw(
                currentPair.Pt0Px,
                currentPair.Pt1Px,
                image0Aoi,
                image1Aoi);

            var endPoint = calibration.TriangulateWorldPositionRaw(
                endPair.Pt0Px,
                endPair.Pt1Px,
                image0Aoi,
                image1Aoi);

            return new Line3D(currentPoint, endPoint);
        }

        /// <summary>
        /// Scans only the inliers; InlierMasks is indexed in parallel with PointPairs. On equal x
        /// the first point found is kept. Throws when the pair has no inliers.
        /// </summary>
        private (ImagePointPairPx, ImagePointPairPx) GetDetectedExtremePoints(int pairIndex)
        {
            if (pairIndex < 0 || pairIndex >= _lastDetectionResults.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(pairIndex));
            }

            var result = _lastDetectionResults[pairIndex] ?? throw new InvalidOperationException("No points detected.");

            ImagePointPairPx? currentPair = null;
            ImagePointPairPx? endPair = null;

            for (int i = 0; i < result.PointPairs.Count; i++)
            {
                if (!result.InlierMasks[i])
                {
                    continue;
                }

                var pt = result.PointPairs[i];
                if (currentPair is null || pt.Pt0Px.X < currentPair.Value.Pt0Px.X)
                {
                    currentPair = pt;
                }

                if (endPair is null || pt.Pt0Px.X > endPair.Value.Pt0Px.X)
                {
                    endPair = pt;
                }
            }

            if (currentPair is null || endPair is null)
            {
                throw new InvalidOperationException("Start and end point must be defined.");
            }

            return (currentPair.Value, endPair.Value);
        }

        /// <summary>
        /// Adds one point cloud per non-null result, tagged with the result's index as its camera
        /// index. Skipped nulls mean the position of a cloud in the collection can differ from its
        /// pair index.
        /// </summary>
        private void DisplayDetectionResults(IReadOnlyList<StereoPoseDetectionResultDto> results)
        {
            _detectedPoints.Clear();
            for (int resultIndex = 0; resultIndex < results.Count; resultIndex++)
            {
                var pairDetectionResult = results[resultIndex];
                if (pairDetectionResult == null)
                {
                    continue;
                }

                var detectedPoints = new CameraPointPx[pairDetectionResult.PointPairs.Count];
                for (int pointIndex = 0; pointIndex < pairDetectionResult.PointPairs.Count; pointIndex++)
                {
                    var pt = AreSecondaryCamerasShown
                        ? pairDetectionResult.PointPairs[pointIndex].Pt1Px
                        : pairDetectionResult.PointPairs[pointIndex].Pt0Px;
                    // Every detected point is marked Found; the inlier mask passed along with the
                    // points carries the outlier distinction.
                    detectedPoints[pointIndex] = new CameraPointPx(resultIndex, pt, WorldMappingResult.Found);
                }

                var detectedPointsForCamera = new PointCloudViewModel(detectedPoints, pairDetectionResult.InlierMasks);
                _detectedPoints.Add(detectedPointsForCamera);
            }
        }

        /// <summary>
        /// For each pair, scales the calibration's maximum epipolar error by how much narrower the
        /// detected x-span is than the AOI, doubles it, and keeps the largest value. Example: width
        /// 2000, span 500, scale 4; an error of 0.5 gives 0.5 × 4 × 2 = 4 px.
        /// </summary>
        private double GetIdealMaxEpipolarErrorPxForCaliper()
        {
            if (_computedStereoPosesNoScale == null)
            {
                throw new ArgumentNullException(nameof(_computedStereoPosesNoScale));
            }

            if (_stereoCameraAccessor == null)
            {
                throw new ArgumentNullException(nameof(_stereoCameraAccessor));
            }

            // When moving in the image by the segment being epipolar error length,
            // the moved new point in the image won't be closer to any other epipolar
            // line in any camera. This length can be used to set limit to the caliper's
            // endpoint during automatic adjustment.
            double maxEpipolarError = 0;
            for (int i = 0; i < _computedStereoPosesNoScale.Length; i++)
            {
                var calibration = _computedStereoPosesNoScale[i];
                if (calibration?.MaxEpipolarErrorPx == null)
                {
                    throw new InvalidOperationException("Logic error - epipolar error is not available in an adjusted calibration.");
                }

                // Uses the same true flag that GetImageAoIs passes for the first camera of each
                // pair.
                var cameraIndex = _stereoCameraAccessor.GetCameraIndex(i, true);
                var aoi = _stereoCameraAccessor.GetImageAoI(cameraIndex);
                var extremePoints = GetDetectedExtremePoints(i);
                var scalingFactor = aoi.Width / Math.Abs(extremePoints.Item1.Pt0Px.X - extremePoints.Item2.Pt0Px.X);
                maxEpipolarError = Math.Max(maxEpipolarError, calibration.MaxEpipolarErrorPx.Value * scalingFactor * 2);
            }

            return maxEpipolarError;
        }

        /// <summary>
        /// Triangulates the inlier pairs into world points, and meshes their first-image points
        /// through the mediator using the current clustering factor and the stored template side.
        /// </summary>
        private async Task<PointDetectionResultVisual3dVm> GetPoseResultVisual(
            StereoPoseDetectionResultDto result,
            IComputedCalibration3D computedCalibration,
            TextureMaterialCache textureMaterialCache,
            int pairIndex)
        {
            // The indexed Where overload keeps each point aligned with its own inlier mask entry.
            var points = result.PointPairs.Where((item, id) => result.InlierMasks[id]).ToArray();
            var cameraPoints = points.Select(item => item.Pt0Px).ToArray();
            var (image0Aoi, image1Aoi) = GetImageAoIs(pairIndex);
            var worldPoints = computedCalibration.TriangulateWorldPositionsRaw(points, image0Aoi, image1Aoi);

            var triangles = await Mediator
                .Send(new TriangulatePointsWithClustering(cameraPoints, ClusteringFactor, _usedTemplateSide))
                .ConfigureAwait(true);

            return new PointDetectionResultVisual3dVm(cameraPoints, worldPoints, triangles, textureMaterialCache, false);
        }

        /// <summary>
        /// The accessor's AOI lists are indexed by pair; true gives the first camera's AOI and
        /// false the second's.
        /// </summary>
        private (Rectangle2I, Rectangle2I) GetImageAoIs(int pairIndex)
        {
            if (_stereoCameraAccessor == null)
            {
                throw new InvalidOperationException("Logic error - StereoCameraAccessor must be initialized.");
            }

            var primaryAoIs = _stereoCameraAccessor.GetImageAoIs(true);
            var secondaryAoIs = _stereoCameraAccessor.GetImageAoIs(false);

            return (primaryAoIs[pairIndex], secondaryAoIs[pairIndex]);
        }

        /// <summary>
        /// Only the triangle indices are rebuilt; the existing points and world positions stay as
        /// they were. The mesh is hidden when clustering yields no triangles.
        /// </summary>
        private async Task UpdatePoseResultVisual(
            StereoPoseDetectionResultDto result,
            PointDetectionResultVisual3dVm visual)
        {
            var points = result.PointPairs.Where((item, id) => result.InlierMasks[id]).Select(item => item.Pt0Px).ToArray();
            var meshCreationResult = await Mediator
                .Send(new TriangulatePointsWithClustering(points, ClusteringFactor, _usedTemplateSide))
                .ConfigureAwait(true);
            // Each triangle is flattened into three consecutive vertex indices.
            var triangleIndices = meshCreationResult.SelectMany(item => new[] { item.IdxA, item.IdxB, item.IdxC })
                .ToArray();
            visual.MeshGeometry.ImageMeshGeometryVisible = triangleIndices.Length > 0;
            visual.MeshGeometry.UpdateTriangles(triangleIndices);
        }

        /// <summary>
        /// Handlers are detached before the lists are cleared, so removed length view models can no
        /// longer call back into this step.
        /// </summary>
        private void ClearCaliperInput()
        {
            foreach (var lengthVm in _caliperLengths)
            {
                lengthVm.PropertyChanged -= LengthVmOnPropertyChanged;
            }

            _caliperLines.Clear();
            _caliperLengths.Clear();
            _lastValidCaliperLines.Clear();
        }

        private void OnPossibleAirspaceProblemNotification(PossibleAirspaceProblemNotification ntx) =>
            IsCanvasHidden = ntx.AnyModalDialogOpen;

        /// <summary>
        /// Any property change on a length view model relabels its caliper, redraws the canvas,
        /// rescales that pair and refreshes the distance text.
        /// </summary>
        private void LengthVmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            var lengthVm = (PhysicalLengthViewModel)sender;
            var intendedCameraIndex = CaliperLengths.IndexOf(lengthVm);
            ((Caliper3dViewModel)_caliperLines[intendedCameraIndex]).Name = lengthVm.GetCanvasString();
            ImageCanvas.RefreshCanvas();
            ApplyScale(intendedCameraIndex);
            DistancesBetweenCamerasInfo = GetDistancesBetweenCamerasInfo();
        }

        /// <summary>
        /// The factor is the physical length divided by the caliper's raw 3D length; for example,
        /// 500 / 250 gives 2. The scaled copy is always built from the unscaled calibration, so
        /// repeated edits never compound.
        /// </summary>
        private void ApplyScale(int stereoPoseIndex)
        {
            var currentCalibration = _computedStereoPosesNoScale[stereoPoseIndex] ?? throw new InvalidOperationException("Stereo pose must be computed.");
            var currentLine = ((Caliper3dViewModel)_caliperLines[stereoPoseIndex]).TryCreateDto()
                              ?? throw new InvalidOperationException("Reference DTO must be creatable.");

            var newDist = _caliperLengths[stereoPoseIndex].Value;
            var scalingFactor = newDist / currentLine.Length;
            _computedStereoPosesWithScale[stereoPoseIndex] = currentCalibration.CloneWithScale(scalingFactor);
        }

        /// <summary>
        /// Produces one entry per pair, joined by "; ", with the unit appended directly after one
        /// decimal place; "???" marks a pair without a calibration.
        /// </summary>
        private string GetDistancesBetweenCamerasInfo()
        {
            IEnumerable<string> infos = _computedStereoPosesWithScale.Select(item => item != null
                ? item.DistanceBetweenCameras.ToString("F1") + LengthUnitName
                : "???");

            return string.Join("; ", infos);
        }

        private string GetStereoAnglesInfo()
        {
            IEnumerable<string> infos = _computedStereoPosesWithScale.Select(item => item != null
                ? item.StereoAngleDeg.ToString("F1") + "°"
                : "???");

            return string.Join("; ", infos);
        }

        /// <summary>
        /// Requires both the canvas and the accessor. The images fetched for the shown side are
        /// disposed once they have been handed to the canvas.
        /// </summary>
        private void RefreshShownImages()
        {
            if (ImageCanvas == null)
            {
                throw new ArgumentNullException(nameof(ImageCanvas));
            }

            if (_stereoCameraAccessor == null)
            {
                throw new ArgumentNullException(nameof(_stereoCameraAccessor));
            }

            using var images = _stereoCameraAccessor.GetImages(!AreSecondaryCamerasShown);
            if (images != null)
            {
                ImageCanvas.UpdateImages(images.Select(img => img.Image).ToArray());
            }
        }

        /// <summary>
        /// Entering the step loads the record's camera pairs, their models and length unit, and
        /// builds the accessor to the recorded images of the chosen frame; detection starts from
        /// its command.
        /// </summary>
        protected override async Task OnActivateAsync(bool initialize)
        {
            // Only the initializing activation loads data; later activations keep the current
            // detection and calipers.
            if (!initialize)
                return;

            var info = await Mediator.Send(new GetOfflineCalibration3dInfo(SharedData.MethodName, SharedData.RecordName)).ConfigureAwait(true);
            LengthUnitName = info.UnitName;
            _cameraModels = info.CameraModels;
            AvailableCameraPairs = info.CameraPairs;
            CorrespondenceFinderOptions.UpdateFromDto(SharedData.CorrespondenceFinderOptions);

            var pairs = info.CameraPairs.Select(o => new StereoCameraPair(o.FirstCameraInfo.CameraId, o.SecondCameraInfo.CameraId)).ToList();
            _stereoCameraAccessor = _stereoCameraAccessorFactory.Create(pairs, SharedData.AoIs, SharedData.MethodName, SharedData.RecordName, SharedData.FrameIndex);
            // Uses the AOIs of whichever side is currently shown.
            _cameraImageSizes = _stereoCameraAccessor.GetImageAoIs(!AreSecondaryCamerasShown).Select(o => o.Size).ToArray();
            ImageCanvas?.InitializeImages(_cameraImageSizes);
        }

        protected override Task OnDeactivateAsync(bool commit) => Task.CompletedTask;

        /// <summary>
        /// Cancels any running detection first, then releases images and calipers before resetting
        /// the remaining fields.
        /// </summary>
        public override void Cleanup()
        {
            _cancellationTokenSource?.Cancel();
            _detectionImagesTmp?.Dispose();
            _detectionImagesTmp = null;
            ClearCaliperInput();

            AvailableCameraPairs = null;
            CaliperCoordinatesMapperRaw = null;
            DetectedCalibrationInfos = null;
            LengthUnitName = null;
            _cameraModels = null;
            _stereoCameraAccessor = null;

            _cameraImageSizes = null;
            ImageCanvas?.InitializeImages(Array.Empty<Size2I>(), false);
            _detectedPoints.Clear();
            _lastDetectionResults = Array.Empty<StereoPoseDetectionResultDto>();
            _computedStereoPosesNoScale = Array.Empty<IComputedCalibration3D>();
            _computedStereoPosesWithScale = Array.Empty<IComputedCalibration3D>();
            _poseResultVisuals = Array.Empty<PointDetectionResultVisual3dVm>();
            OnPropertyChanged(nameof(SelectedPoseResultVisual));

            // Runs after the accessor has been nulled, so the setter only updates the flag and
            // mouse editing and returns early.
            AreSecondaryCamerasShown = false;
            // The result arrays are already empty at this point, so resetting the factor triggers
            // no re-meshing.
            ClusteringFactor = ClusteringFactorDefault;

            _idealMaxEpipolarErrorPx = 0;

            DistancesBetweenCamerasInfo = null;
            StereoAnglesInfo = null;
        }

        #region Events

        /// <summary>
        /// Raised after every detection run and whenever the selection moves to a pair that has a
        /// visual.
        /// </summary>
        public event EventHandler ZoomExtents;

        #endregion
    }
}
