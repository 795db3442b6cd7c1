/*
 * A wizard step view model for stereo 3D calibration. It lets the user detect a calibration grid
 * in every camera pair, or use default coordinate systems, and draws the results over live images
 * from one side of each pair. On validation it hands the coordinate systems to the joiner service,
 * either joined or independent. SelectOperationalMode must set _strategy before
 * GetSelectedCameraInfo or InitializeAsync run, because both dereference it. InitializeAsync then
 * builds the stereo accessor, settings, adjusted calibrations and joiner service that detection,
 * display and validation rely on. Detection results and default coordinate systems are shared
 * state: ClearTransientGridInfo drops them and Cleanup resets the rest.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Resources;
using MideNia.Calibration.ViewModels.Strategies;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Utilities;
using MediatR;
using Prism.Commands;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using ViewResources = MideNia.Calibration.Resources.Strings;
using MideNia.Common.Options;
using MideNia.Calibration.ViewModels.Markers;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// Keeps per-pair detection results. For display it switches between the first and second
    /// camera of every pair, driven by AreOtherPairedCamerasShown.
    /// </summary>
    public sealed class Calib3dAdjustmentStepVm :
        CalibGridCanvasStepVmBase<Shared3dCalibrationWizardData>, ICalib3dAdjustmentStepVm
    {
        private readonly IStereoCameraAccessorFactory _stereoCameraAccessorFactory;
        /// <summary>
        /// Holds one entry per camera pair whose two grids were both detected; the UI sees it only
        /// through the read-only wrapper LastDetectionResults.
        /// </summary>
        private readonly ObservableCollection<DetectionResultVm> _lastDetectionResults =
            new ObservableCollection<DetectionResultVm>();

        /// <summary>
        /// Non-null only while default coordinate systems are in use, and then it takes precedence
        /// over detection results. Entries alternate between cameras: even indexes belong to the
        /// first camera of a pair, odd indexes to the second.
        /// </summary>
        private IReadOnlyList<CoordinateGridPointsDto> _defaultCoordinateSystems;
        /// <summary>
        /// Built in InitializeAsync from the pair list, in the same order as _pairInfos; set to
        /// null by Cleanup.
        /// </summary>
        private IStereoCameraAccessor _stereoCameraAccessor;
        private IReadOnlyList<StereoCameraInfoDto> _pairInfos;
        private CalibrationGridInfoDto _calibrationGridInfo;
        /// <summary>
        /// Chosen by SelectOperationalMode and set back to null by Cleanup.
        /// </summary>
        private ICalib3dAdjustmentStrategy _strategy;
        /// <summary>
        /// Created in InitializeAsync; the GridUnitDistance setter, detection, default coordinate
        /// systems and validation all call it, so none of them work before initialization.
        /// </summary>
        private IStandardCalibrationJoinerService3D _joinerService;

        #region Private fields

        private IReadOnlyList<IComputedCalibration> _adjustedCalibrations;
        private bool _areOtherPairedCamerasShown;
        private bool _isProgressDialogShown;
        private bool _isMultiplePairConfig;
        private bool _pairsIndependent;
        private bool _usesDefaultCoordinateSystem;
        private bool _isGridUnitDistanceShown;
        private double _originsDistance;
        private GridPositionViewModel _selectedGridPosition;
        private string _lengthUnitName;
        private string _detectionErrorMessage;
        private IReadOnlyList<Rectangle2I> _alignmentGrids;

        #endregion

        public Calib3dAdjustmentStepVm(
            ICameraControlViewModel cameraControlViewModel,
            IDeviceControlViewModel deviceControlViewModel,
            StepperWizardSharedDataLocator dataLocator,
            IDialogService dialogService,
            IMediator mediator,
            IUiUpdateTimer uiTimer,
            IStereoCameraAccessorFactory stereoCameraAccessorFactory)
            : base(cameraControlViewModel, deviceControlViewModel, dataLocator, dialogService, mediator, uiTimer)
        {
            _stereoCameraAccessorFactory = stereoCameraAccessorFactory 
                ?? throw new ArgumentNullException(nameof(stereoCameraAccessorFactory));
            // Publishes this instance on the shared wizard data.
            SharedData.AdjustmentStep = this;
            if (CameraControlViewModel != null)
                CameraControlViewModel.IsIndependentShutterAvailable = true;
            // Placeholder position; InitializeAsync replaces it from the adjustment method step
            // unless default coordinate systems are used.
            SelectedGridPosition = GridPositionViewModel.Create(GridPosition.GridOnReferencePlane);
            AdjustedCalibrations = Array.Empty<IComputedCalibration3D>();
            LastDetectionResults = new ReadOnlyObservableCollection<DetectionResultVm>(_lastDetectionResults);

            // The handler's task is not awaited; it is passed to WithLogger together with this
            // step's Log.
            DetectCalibrationGridCommand = new DelegateCommand(() => OnDetectCalibrationGridCommandAsync()
                .WithLogger(Log));
        }

        /// <summary>
        /// Discarding asks for confirmation only when at least one grid has been detected.
        /// </summary>
        protected override bool ConfirmDiscard => DetectedCalibGrids.Any();

        protected override bool IsAllowedAsModificationOfExisting => true;

        public IReadOnlyList<IComputedCalibration> AdjustedCalibrations
        {
            get => _adjustedCalibrations;
            private set
            {
                if (Equals(_adjustedCalibrations, value))
                    return;
                _adjustedCalibrations = value;
                OnPropertyChanged(nameof(AdjustedCalibrations));
            }
        }

        public bool AreOtherPairedCamerasShown
        {
            get => _areOtherPairedCamerasShown;
            set
            {
                if (_areOtherPairedCamerasShown == value)
                    return;
                _areOtherPairedCamerasShown = value;
                OnPropertyChanged(nameof(ShownDetectedGrids));
                OnPropertyChanged(nameof(ShownCoordinateSystems));
                OnPropertyChanged(nameof(ShownOriginalCoordinateSystems));
                OnPropertyChanged(nameof(AreOtherPairedCamerasShown));
                // The argument is true while the first cameras are shown, so switching to the
                // second cameras requests their AOIs and re-sizes the canvas for them.
                AoiSizes = _stereoCameraAccessor.GetImageAoIs(!AreOtherPairedCamerasShown)
                    .Select(o => o.Size)
                    .ToArray();
                ImageCanvas?.InitializeImages(AoiSizes, true);
                // Captured before the base clear below, so the decision reflects the grids
                // detected before the switch.
                bool displayMarkers = DetectedCalibGrids.Any();
                if (_lastDetectionResults.Any() || _defaultCoordinateSystems != null)
                {
                    // Uses the base version, not this class's override, because the override would
                    // also drop _defaultCoordinateSystems and _lastDetectionResults, which the
                    // redraw below reads.
                    base.ClearTransientGridInfo();
                    if (displayMarkers)
                        DisplayDetectedCalibrationGrids(ShownDetectedGrids);
                    DisplayDetectedCoordinateSystems(ShownCoordinateSystems);
                }
                RefreshOriginalCoordinateSystemsIfAny();
                RefreshShownImages().WithLogger(Log, DialogService, Strings.UpdateImagesFailed);

                if (!_areOtherPairedCamerasShown)    // Because of images
                    OnPropertyChanged(nameof(AlignmentGrids));
            }
        }

        /// <summary>
        /// Takes one grid per detection result, from the first or second camera depending on the
        /// shown side.
        /// </summary>
        private IReadOnlyList<DetectedGridDto> ShownDetectedGrids =>
            _lastDetectionResults
                .Select(vm => AreOtherPairedCamerasShown ? vm.SecondDetectedGrid : vm.FirstDetectedGrid)
                .ToArray();

        private IReadOnlyList<CoordinateGridPointsDto> ShownCoordinateSystems
        {
            get
            {
                if (_defaultCoordinateSystems != null)
                {
                    // With entries [A1, A2, B1, B2], the first side yields A1 and B1 and the other
                    // side yields A2 and B2.
                    return _defaultCoordinateSystems
                        .Where((item, id) => AreOtherPairedCamerasShown ? id % 2 == 1 : id % 2 == 0)
                        .ToArray();
                }
                // Without defaults, converts the coordinate info of the shown camera in each
                // detection result into grid points.
                return _lastDetectionResults
                    .Select(vm => (AreOtherPairedCamerasShown ? vm.SecondDetectedGrid.CoordInfo : vm.FirstDetectedGrid.CoordInfo).ToGridPoints())
                    .ToArray();
            }
        }

        /// <summary>
        /// Applies the same even/odd split to the coordinate systems loaded from the calibration
        /// being modified.
        /// </summary>
        protected override IReadOnlyList<CoordinateGridPointsDto> ShownOriginalCoordinateSystems =>
            OriginalCoordinateSystems
                .Where((item, id) => AreOtherPairedCamerasShown ? id % 2 == 1 : id % 2 == 0)
                .ToArray();

        public ReadOnlyObservableCollection<DetectionResultVm> LastDetectionResults { get; }

        public ICommand DetectCalibrationGridCommand { get; }

        public bool IsProgressDialogShown
        {
            get => _isProgressDialogShown;
            private set
            {
                if (_isProgressDialogShown == value)
                    return;
                _isProgressDialogShown = value;
                OnPropertyChanged(nameof(IsProgressDialogShown));
            }
        }

        /// <summary>
        /// A null, empty or whitespace-only message counts as no error.
        /// </summary>
        public bool HasDetectionErrors => !string.IsNullOrWhiteSpace(DetectionErrorMessage);

        public bool IsMultiplePairConfig
        {
            get => _isMultiplePairConfig;
            private set
            {
                if (_isMultiplePairConfig == value)
                    return;
                _isMultiplePairConfig = value;
                // IsOriginsDistanceShown depends on this flag and PairsIndependent, so both
                // setters raise it.
                OnPropertyChanged(nameof(IsOriginsDistanceShown));
                OnPropertyChanged(nameof(IsMultiplePairConfig));
            }
        }

        public bool PairsIndependent
        {
            get => _pairsIndependent;
            set
            {
                if (_pairsIndependent == value)
                    return;
                _pairsIndependent = value;
                OnPropertyChanged(nameof(IsOriginsDistanceShown));
                OnPropertyChanged(nameof(PairsIndependent));
            }
        }

        public bool UsesDefaultCoordinateSystem
        {
            get => _usesDefaultCoordinateSystem;
            private set
            {
                if (_usesDefaultCoordinateSystem == value)
                    return;
                _usesDefaultCoordinateSystem = value;
                OnPropertyChanged(nameof(UsesDefaultCoordinateSystem));
            }
        }

        /// <summary>
        /// The distance between origins matters only when several pairs share one joined coordinate
        /// system.
        /// </summary>
        public bool IsOriginsDistanceShown => IsMultiplePairConfig && !PairsIndependent;

        public bool IsGridUnitDistanceShown
        {
            get => _isGridUnitDistanceShown;
            private set
            {
                if (_isGridUnitDistanceShown == value)
                    return;
                _isGridUnitDistanceShown = value;
                OnPropertyChanged(nameof(IsGridUnitDistanceShown));
            }
        }

        public double OriginsDistance
        {
            get => _originsDistance;
            set
            {
                if (_originsDistance == value)
                    return;
                _originsDistance = value;
                OnPropertyChanged(nameof(OriginsDistance));
            }
        }

        public double GridUnitDistance
        {
            // Reads 0 before InitializeAsync has loaded the grid info and after Cleanup.
            get => _calibrationGridInfo?.UnitDistance ?? 0;
            set
            {
                // Before initialization, setting 0 returns here because the getter already yields
                // 0; any other value reaches the throw below.
                if (GridUnitDistance == value)
                    return;
                if (_calibrationGridInfo == null)
                    throw new InvalidOperationException("Logic error - value is changed from View, but VM is not yet active!");
                // Changes the grid info object in place, then passes it to the joiner service so
                // the service holds the new unit distance.
                _calibrationGridInfo.UnitDistance = value;
                _joinerService.UpdateCalibrationGridInfo(_calibrationGridInfo);
                OnPropertyChanged(nameof(GridUnitDistance));
            }
        }

        public GridPositionViewModel SelectedGridPosition
        {
            get => _selectedGridPosition;
            private set
            {
                if (Equals(_selectedGridPosition, value))
                    return;
                _selectedGridPosition = value;
                OnPropertyChanged(nameof(SelectedGridPosition));
            }
        }

        public string LengthUnitName
        {
            get => _lengthUnitName;
            private set
            {
                if (string.Equals(_lengthUnitName, value, StringComparison.Ordinal))
                    return;
                _lengthUnitName = value;
                OnPropertyChanged(nameof(LengthUnitName));
            }
        }

        public string DetectionErrorMessage
        {
            get => _detectionErrorMessage;
            private set
            {
                if (string.Equals(_detectionErrorMessage, value, StringComparison.Ordinal))
                    return;
                _detectionErrorMessage = value;
                OnPropertyChanged(nameof(HasDetectionErrors));
                OnPropertyChanged(nameof(DetectionErrorMessage));
            }
        }

        public IReadOnlyList<Rectangle2I> AlignmentGrids
        {
            get => _alignmentGrids;
            set
            {
                if (Equals(_alignmentGrids, value))
                    return;
                _alignmentGrids = value;
                OnPropertyChanged(nameof(AlignmentGrids));
            }
        }

        /// <summary>
        /// Synchronization is required only when an existing coordinate system is being modified.
        /// </summary>
        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus =>
            !SharedData.IsModificationOfCoordinateSystem ? RequiredSynchronizationStatus.None :
            RequiredSynchronizationStatus.RequiresEnabled;

        /// <summary>
        /// Returns null on success or a message to show. As a side effect it applies the coordinate
        /// systems to the joiner service, so a successful call has already committed them.
        /// </summary>
        protected override string GetValidationErrors()
        {
            // Finishing needs either default coordinate systems or at least one detection result.
            if (_defaultCoordinateSystems == null && !_lastDetectionResults.Any())
                return ViewResources.CannotFinishMissingDetectedGrids;

            if (IsMultiplePairConfig && !PairsIndependent)
            {
                // Compares each pair's first-camera orientation with the previous one. Unknown,
                // including missing CoordInfo, is never compared and also becomes the previous
                // value: Right then Left fails, but Right, Unknown, Left passes.
                var prevJoinedGridOrientation = CoordinateSystemOrientation.Unknown;
                foreach (var detectionResult in LastDetectionResults)
                {
                    var joinedGridOrientation =
                        detectionResult.FirstDetectedGrid.CoordInfo?.Orientation ??
                        CoordinateSystemOrientation.Unknown;
                    if (prevJoinedGridOrientation != CoordinateSystemOrientation.Unknown && 
                        prevJoinedGridOrientation != joinedGridOrientation)
                    {
                        return ViewResources.CannotFinishWrongCameraXAxisOrientation;
                    }
                    prevJoinedGridOrientation = joinedGridOrientation;
                }
            }

            try
            {
                if (PairsIndependent)
                {
                    _joinerService.ApplyIndependentCoordinateSystems(_pairInfos);
                }
                else
                {
                    // Only the first pair's first-camera grid sets the sign of the distance.
                    var joinedGrid = LastDetectionResults
                        .FirstOrDefault()?
                        .FirstDetectedGrid;
                    CoordinateSystemOrientation joinedGridOrientation =
                        joinedGrid?.CoordInfo?.Orientation ?? CoordinateSystemOrientation.Unknown;
                    // Right or Left keeps the sign; any other orientation, including Unknown,
                    // flips it. For example, OriginsDistance 250 with Unknown orientation passes
                    // -250.
                    double distance = joinedGridOrientation == CoordinateSystemOrientation.Right ||
                                      joinedGridOrientation == CoordinateSystemOrientation.Left
                        ? OriginsDistance
                        : -OriginsDistance;

                    _joinerService.ApplyJoinedCoordinateSystems(_pairInfos, distance);
                }
            }
            catch (Exception ex)
            {
                // A failure from the joiner service is shown to the user as a validation error
                // instead of propagating.
                return ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Modifying a coordinate system uses the strategy built on the original calibration id. A
        /// full calibration uses the configuration and definition steps, and each missing
        /// prerequisite throws ArgumentNullException.
        /// </summary>
        protected override void SelectOperationalMode()
        {
            if (SharedData.IsModificationOfCoordinateSystem)
            {
                if (SharedData.OriginalCalibrationId == null)
                    throw new ArgumentNullException(nameof(SharedData.OriginalCalibrationId));
                _strategy = new CsOnlyCalib3dAdjustmentStrategy(Mediator, SharedData.OriginalCalibrationId);
            }
            else
            {
                if (SharedData.ConfigurationStep == null)
                    throw new ArgumentNullException(nameof(SharedData.ConfigurationStep));
                if (SharedData.DefinitionStep == null)
                    throw new ArgumentNullException(nameof(SharedData.DefinitionStep));
                _strategy = new FullCalib3dAdjustmentStrategy(SharedData.ConfigurationStep, SharedData.DefinitionStep);
            }
        }

        protected override async Task<IReadOnlyList<ICameraInfo>> GetSelectedCameraInfo()
        {
            // ConfigureAwait(true) resumes on the captured context, so later property changes
            // happen on the UI thread.
            return await _strategy.GetSelectedCameraInfo().ConfigureAwait(true);
        }

        /// <summary>
        /// The order matters: the accessor and settings come first, then the adjusted calibrations.
        /// The joiner service is built from those, and only then are default coordinate systems
        /// set, since SetDefaultCoordinateSystems calls the service.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            if (SharedData.AdjustmentMethodStepVm == null)
                throw new InvalidOperationException("Logic error - adjustment method must be specified.");

            var selectedCameraInfo = await GetSelectedCameraInfo().ConfigureAwait(true);
            // Non-stereo entries are dropped. Pair index k here matches entries 2k and 2k+1 of a
            // detection result in CommitDetectionResult.
            _pairInfos = selectedCameraInfo.OfType<StereoCameraInfoDto>().ToList();
            var camPairs = _pairInfos.Select(o => new StereoCameraPair(
                o.FirstCameraInfo.CameraId, o.SecondCameraInfo.CameraId,
                o.FirstCameraInfo.IsCameraNonTrackable, o.SecondCameraInfo.IsCameraNonTrackable)).ToList();
            _stereoCameraAccessor = _stereoCameraAccessorFactory.Create(camPairs);

            if (CameraControlViewModel != null)
            {
                CameraControlViewModel.SetAvailableCameras(selectedCameraInfo);
                // The thermal range control is shown if any selected camera is non-trackable.
                CameraControlViewModel.IsThermalRangeAdjustmentVisible =
                    selectedCameraInfo.Any(info => info.IsCameraNonTrackable);
            }

            AoiSizes = _stereoCameraAccessor.GetImageAoIs(!AreOtherPairedCamerasShown)
                .Select(o => o.Size)
                .ToArray();
            ImageCanvas?.InitializeImages(AoiSizes, false);

            // The grid unit distance is exposed for editing only when an existing coordinate
            // system is being modified.
            IsGridUnitDistanceShown = SharedData.IsModificationOfCoordinateSystem;
            IsMultiplePairConfig = _stereoCameraAccessor.PairCount > 1;
            var calibrationSettings = await _strategy.GetInitialCalibrationSettings().ConfigureAwait(true);
            _calibrationGridInfo = calibrationSettings.GridInfo;
            // Raised by hand because the backing object is replaced directly rather than through
            // the setter.
            OnPropertyChanged(nameof(GridUnitDistance));
            OriginsDistance = calibrationSettings.CamerasDistance;
            LengthUnitName = calibrationSettings.GridInfo.UnitName;

            var calibrations = await _strategy.GetAdjustedCalibrations().ConfigureAwait(true);
            AdjustedCalibrations = calibrations;

            _joinerService = await Mediator.Send(
                new CreateCalibrationJoinerService3D(AdjustedCalibrations, _calibrationGridInfo)).ConfigureAwait(true);

            // Default coordinate systems force independent pairs. Otherwise pairs are joined only
            // when there is more than one: a single pair gives PairsIndependent true.
            if (SharedData.AdjustmentMethodStepVm.UseDefaultCoordinateSystem)
            {
                SetDefaultCoordinateSystems();
                PairsIndependent = true;
                UsesDefaultCoordinateSystem = true;
            }
            else
            {
                SelectedGridPosition = GridPositionViewModel.Create(SharedData.AdjustmentMethodStepVm.GridPosition);
                // The thickness is applied to the position used later to compute the grid offset
                // for detection.
                SelectedGridPosition.GridThickness = calibrationSettings.GridThickness;
                PairsIndependent = !IsMultiplePairConfig;
                UsesDefaultCoordinateSystem = false;
            }

            if (IsModificationOfExisting)
            {
                if (SharedData.OriginalCalibrationId == null)
                    throw new ArgumentNullException(nameof(SharedData.OriginalCalibrationId));
                // Loads the original calibration's coordinate systems so they can be drawn
                // alongside the new ones.
                var originalCoordsInfo = await Mediator.Send(new GetGridCoordinateSystems3dForFile(
                    SharedData.OriginalCalibrationId, null, null)).ConfigureAwait(true);

                OriginalCoordinateSystems = originalCoordsInfo;
                RefreshOriginalCoordinateSystemsIfAny();
            }
        }

        /// <summary>
        /// Runs detection for all pairs. If grids already exist, the user is asked first, and a
        /// negative answer leaves the existing results untouched.
        /// </summary>
        private async Task OnDetectCalibrationGridCommandAsync()
        {
            if (DetectedCalibGrids.Any())
            {
                var title = ViewResources.GridAlreadyDetected;
                var message = ViewResources.GridAlreadyDetectedForPairs;
                var result = await DialogService.ShowQuestion(title, message).ConfigureAwait(true);
                if (result.IsNegative())
                    return;
            }

            IsProgressDialogShown = true;
            try
            {
                // The offset comes from the selected grid position, including the thickness set
                // during initialization.
                var relativeOffset = SelectedGridPosition.GetGridOffset();
                var detectionResult =
                    await _joinerService.DetectCameraGridsAsync(relativeOffset).ConfigureAwait(true);

                // Calls the override, so earlier results and default coordinate systems are
                // removed: each detection replaces what was there, it does not add to it.
                ClearTransientGridInfo();
                CommitDetectionResult(detectionResult);
                DisplayDetectedCalibrationGrids(ShownDetectedGrids);
                DisplayDetectedCoordinateSystems(ShownCoordinateSystems);
                DetectionErrorMessage = null;
            }
            catch (Exception e)
            {
                // For ExtendedCalibrationFailedException, shows one line per detection result
                // description; for any other error, only its message.
                DetectionErrorMessage = e is ExtendedCalibrationFailedException efe ?
                    string.Join(Environment.NewLine, efe.DetectionResults.Select(r => r.GetDescription())) :
                    e.Message;
                Log.Warn(e.Message);
            }

            IsProgressDialogShown = false;
        }

        /// <summary>
        /// Requires the definition step, whose grids detected for adjustment become the default
        /// coordinate systems. On failure a fixed message is shown, the error is logged, and the
        /// field keeps its previous value.
        /// </summary>
        private void SetDefaultCoordinateSystems()
        {
            if (SharedData.DefinitionStep == null)
                throw new ArgumentNullException(nameof(SharedData.DefinitionStep));
            try
            {
                _defaultCoordinateSystems = _joinerService.SetDefaultCoordinateSystems(
                    SharedData.DefinitionStep.DetectedGridsForAdjustment);
                DisplayDetectedCoordinateSystems(ShownCoordinateSystems);
                DetectionErrorMessage = null;
            }
            catch (Exception e)
            {
                DetectionErrorMessage = ViewResources.FailedToUseDefaultCoordSystem;
                Log.Error(e);
            }
        }

        /// <summary>
        /// Expects DetectedGrids to be flattened pairs with an even count: entry 2k is the first
        /// camera of pair k and 2k+1 the second. A pair with either grid null is skipped. With
        /// three pairs where entry 2 is null, only pairs 0 and 2 are added, so positions in
        /// _lastDetectionResults no longer match positions in _pairInfos.
        /// </summary>
        private void CommitDetectionResult(GridDetectionResultDto detectionResult)
        {
            for (int i = 0; i < detectionResult.DetectedGrids.Count; i += 2)
            {
                var firstGrid = detectionResult.DetectedGrids[i];
                var secondGrid = detectionResult.DetectedGrids[i + 1];
                if (firstGrid != null && secondGrid != null)
                {
                    var vm = new DetectionResultVm(
                        _pairInfos[i / 2].CameraIdShortened, firstGrid, secondGrid);
                    _lastDetectionResults.Add(vm);
                }
            }
        }

        /// <summary>
        /// Skips the tick when not ready, when there is no canvas, or after an earlier failure. The
        /// deferral is held while the refresh runs. On failure it publishes a notification and sets
        /// LoopErrorOccurred, which stops the refresh on every later tick.
        /// </summary>
        protected override async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs args)
        {
            if (!IsReady || LoopErrorOccurred || ImageCanvas == null)
                return;
            using (args.GetDeferral())
            {
                try
                {
                    await RefreshShownImages().ConfigureAwait(true);
                }
                catch (Exception e)
                {
                    EventNotifier.Publish(new UiUpdateErrorNotification(
                        Strings.FailedToStartInputDevices + " " + e.Message));
                    Log.Error("Failed to update images.", e);
                    LoopErrorOccurred = true;
                }
            }
        }

        /// <summary>
        /// Fetches the latest images for the shown cameras and hands them to the canvas. A null
        /// result leaves the current images on screen. The result is disposed after the canvas
        /// update.
        /// </summary>
        private async Task RefreshShownImages()
        {
            if (ImageCanvas == null)
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            // images might have different size, but we expect same position when working in shown area
            var cameraIds = _stereoCameraAccessor.GetCameraIds(!AreOtherPairedCamerasShown).ToArray();
            using (var lastImages = await Mediator.Send(
                new GetLastCameraImages(true, cameraIds)).ConfigureAwait(true))
            {
                if (lastImages == null)
                    return;
                ImageCanvas.UpdateImages(lastImages.Select(img => img.Image).ToArray());
            }
        }

        /// <summary>
        /// Beyond the base clearing, also drops the default coordinate systems and the detection
        /// results, which empties the displayed per-pair results.
        /// </summary>
        protected override void ClearTransientGridInfo()
        {
            base.ClearTransientGridInfo();
            _defaultCoordinateSystems = null;
            _lastDetectionResults.Clear();
        }

        /// <summary>
        /// Returns the step to its uninitialized state. GridUnitDistance reads 0 again, and
        /// _strategy, _stereoCameraAccessor and _joinerService are null until the next
        /// SelectOperationalMode and InitializeAsync.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            _pairInfos = Array.Empty<StereoCameraInfoDto>();
            _calibrationGridInfo = null;
            DetectionErrorMessage = null;
            AoiSizes = Array.Empty<Size2I>();
            ImageCanvas?.InitializeImages(AoiSizes, false);
            IsProgressDialogShown = false;
            IsMultiplePairConfig = false;
            LengthUnitName = null;
            PairsIndependent = false;
            UsesDefaultCoordinateSystem = false;
            OriginsDistance = 0;
            AdjustedCalibrations = Array.Empty<IComputedCalibration3D>();
            // Writes the backing field directly so the setter's canvas reinitialisation, marker
            // redraw and image refresh do not run; the change notification is raised by hand
            // instead.
            _areOtherPairedCamerasShown = false;
            OnPropertyChanged(nameof(AreOtherPairedCamerasShown));
            _stereoCameraAccessor = null;
            _joinerService = null;
            _strategy = null;
        }
    }
}
