/*
 * Drives calibration-grid capture for one or more cameras and computes one calibration per camera.
 * InitializeAsync builds lists that run parallel to AvailableCameras: alignment grids, computed
 * calibrations, per-image errors and one calibration service each. All of them are indexed by
 * SelectedCameraIndex, the position of the selected camera in that list. The start command arms a
 * detection session, and each UI timer tick then detects grids under an async lock, updates the
 * validity feedback, rotation progress and overlays, and refreshes the camera images. The finish
 * command computes and stores the calibration, the clip command drops hidden images and
 * recomputes, and validation blocks proceeding until every camera has a calibration.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using WpfCanvas.Overlays;
using MideNia.Common.DataTypes;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Helpers;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using MediatR;
using MoreLinq;
using Nito.AsyncEx;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using System.Windows.Media;
using IDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// Represents a base step that is used to define a calibration.
    /// </summary>
    public abstract class CalibDefinitionStepVmBase<TData, TCalibrationService> : CalibGridCanvasStepVmBase<TData>, ICalibDefinitionStepVm where TData : class, ISharedCalibrationWizardData where TCalibrationService : class, IGridCalibrationService
    {
        /// <summary>
        /// Upper bound for the number of distinct X or Y rotation angles required.
        /// InitNumberOfRotationPositionsNeeded subtracts from it the angular span already covered
        /// by the first valid detection.
        /// </summary>
        private const int MaxNumberOfRotationPositionsNeeded = 8;
        /// <summary>
        /// Intervals in milliseconds for the two one-shot timers below: after 3 s the shown
        /// validity falls back to Unknown, and after 30 s without any detection better than
        /// not-detected a warning message is set.
        /// </summary>
        private const double DetectionValidityRetentionTimeMs = 3000;
        private const double DetectionFailureWarningTimeMs = 30000;
        private const bool AcceptFastMovement = false;
        /// <summary>
        /// Both timers have AutoReset false, so each fires at most once per Start. Being
        /// System.Timers timers without a synchronizing object, their Elapsed handlers run on a
        /// thread-pool thread.
        /// </summary>
        private readonly System.Timers.Timer _detectionValidityRetentionTimer;
        private readonly System.Timers.Timer _detectionFailureWarningTimer;

        /// <summary>
        /// One entry per available camera, sized with nulls in InitializeAsync and read or written
        /// through SelectedCameraIndex.
        /// </summary>
        private readonly List<IReadOnlyList<Rectangle2I>> _alignmentGrids = new List<IReadOnlyList<Rectangle2I>>();
        private ICameraInfo _selectedCamera;
        private const decimal DefaultMaxReprojectionErrorPx = 5.0m;

        /// <summary>
        /// Angles in degrees from valid detections, kept at least ValidityRotationDeltaDeg apart by
        /// AddDetectedAngleIfUnique. Their counts against the needed counts drive the rotation
        /// progress values.
        /// </summary>
        private readonly List<double> _detectedXAngles = new List<double>();
        private readonly List<double> _detectedYAngles = new List<double>();
        public DetectionResultsGraphVm DetectionResultsGraphVm { get; } = new DetectionResultsGraphVm();
        private CalibrationGridDecimationType _decimationType;
        /// <summary>
        /// The needed counts are set on the first valid detection of a session and reset to zero on
        /// finish and cleanup. A zero count makes the progress read 0.
        /// </summary>
        private int _numberOfRotationXPositionsNeeded;
        private int _numberOfRotationYPositionsNeeded;
        /// <summary>
        /// Best validity seen inside the retention window. DetectGridPairAsync replaces it only
        /// with a greater enum value, so the enum's order encodes quality.
        /// </summary>
        private DetectedGridValidityType _bestRecentDetectionValidity;

        /// <summary>
        /// One service per camera, parallel to AvailableCameras. It is null before InitializeAsync
        /// and after Cleanup.
        /// </summary>
        private TCalibrationService[] _calibrationServices;
        private string _lastKnownRotationInfo;
        private bool _isDebugModeActive;
        /// <summary>
        /// Serializes tick detection with the finish and clip commands, so a computation never
        /// overlaps a detection or a grid removal on the same service.
        /// </summary>
        private readonly AsyncLock _gridDetectionAsyncLock = new AsyncLock();

        private double _currentMaxDetectedRmsErrorPx;
        private readonly List<IComputedCalibration> _computedCalibrations = new List<IComputedCalibration>();
        /// <summary>
        /// Per-image reprojection errors per camera, shown in the graph. They are kept in step with
        /// _computedCalibrations and filtered when images are clipped.
        /// </summary>
        private readonly List<double[]> _meanDetectedGridErrorsPx = new List<double[]>();
        private IReadOnlyList<ICameraInfo> _availableCameras;
        private bool _isDetectionInProgress;
        private bool _isGraphExpanded;

        protected abstract string CannotProceedNotComputedString { get; }
        protected abstract string AlreadyComputedTitleString { get; }
        protected abstract string AlreadyComputedString { get; }
        protected abstract string ComputeSuccessString { get; }
        public abstract string NotComputedText { get; }
        /// <summary>
        /// Awaited once per camera during InitializeAsync, in AvailableCameras order.
        /// </summary>
        protected abstract Task<TCalibrationService> CreateCalibrationServiceForCamera(ICameraInfo cameraInfo);
        protected abstract CalibrationGridDecimationType GetInitialDecimationType();
        /// <summary>
        /// Runs inside Task.Run, off the UI thread. A null result means no calibration was
        /// produced, and the camera then stays uncomputed.
        /// </summary>
        protected abstract IComputedCalibration ComputeCalibration();
        private decimal _maxReprojectionErrorPx = DefaultMaxReprojectionErrorPx;

        protected CalibDefinitionStepVmBase(
            ICameraControlViewModel cameraControlViewModel,
            IDeviceControlViewModel deviceControlViewModel,
            StepperWizardSharedDataLocator dataLocator,
            IDialogService dialogService,
            IMediator mediator,
            IUiUpdateTimer uiTimer,
            params DetectedGridHullsViewModel[] cameraDetectedGridHulls) : base(
            cameraControlViewModel, deviceControlViewModel, dataLocator, dialogService, mediator, uiTimer)
        {
            // Retention expiry resets the validity to Unknown so the indicator does not keep
            // showing a stale result. Expiry of the failure timer only sets ErrorMessage.
            _detectionValidityRetentionTimer = new System.Timers.Timer(DetectionValidityRetentionTimeMs) { AutoReset = false };
            _detectionValidityRetentionTimer.Elapsed += (s, e) => { BestRecentDetectionValidity = DetectedGridValidityType.Unknown; };
            _detectionFailureWarningTimer = new System.Timers.Timer(DetectionFailureWarningTimeMs) { AutoReset = false };
            _detectionFailureWarningTimer.Elapsed += (s, e) => { ErrorMessage = Strings.UnableToDetectGrid; };
            CameraDetectedGridHulls = cameraDetectedGridHulls;
            // The async handlers are started without awaiting and logged through WithLogger.
            // Clipping is enabled only while the selected camera has a calibration, and it is
            // re-evaluated whenever SelectedCameraCalibrationErrorPx is raised.
            StartDetectionCommand = new DelegateCommand(() => OnStartDetectionCommandAsync().WithLogger(Log));
            FinishDetectionCommand = new DelegateCommand(() => OnFinishDetectionCommandAsync().WithLogger(Log));
            ClipImagesCommand = new DelegateCommand(() => OnClipImagesCommandAsync().WithLogger(Log), () => SelectedCameraCalibrationErrorPx.HasValue)
                .ObservesProperty(() => SelectedCameraCalibrationErrorPx);
        }

        /// <summary>
        /// The brush, hint and error message are all computed from this value, so the setter
        /// notifies each of them on change.
        /// </summary>
        private DetectedGridValidityType BestRecentDetectionValidity
        {
            get => _bestRecentDetectionValidity;
            set
            {
                if (_bestRecentDetectionValidity == value)
                    return;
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
        /// Gets a collection of calibrations for specified cameras.
        /// For invalid calibrations, <c>null</c> is stored.
        /// </summary>
        public IReadOnlyList<IComputedCalibration> ComputedCalibrations => _computedCalibrations;
        public DelegateCommand StartDetectionCommand { get; }
        public DelegateCommand FinishDetectionCommand { get; }
        public DelegateCommand ClipImagesCommand { get; }

        public CalibrationGridDecimationType DecimationType
        {
            get => _decimationType;
            set
            {
                if (_decimationType == value)
                    return;
                _decimationType = value;
                OnPropertyChanged(nameof(DecimationType));
                // Rebuilds the grid finder in every camera's service. Before InitializeAsync
                // creates the services, the null-conditional skips this step.
                _calibrationServices?.ForEach(item =>
                {
                    // Propagate to all cameras
                    item.RecreateGridFinder((int)value);
                });
            }
        }

        public decimal MaxReprojectionErrorPx
        {
            get => _maxReprojectionErrorPx;
            set
            {
                if (_maxReprojectionErrorPx == value)
                    return;
                _maxReprojectionErrorPx = value;
                OnPropertyChanged(nameof(MaxReprojectionErrorPx));
            }
        }

        public IReadOnlyList<DetectedGridHullsViewModel> CameraDetectedGridHulls { get; }
        /// <summary>
        /// Percentage of the needed X angles collected, capped at 100. For example, 3 of 6 needed
        /// gives 50 and 7 of 6 gives 100, while 0 needed yields 0 and avoids a division by zero.
        /// </summary>
        public double RotationXProgressValue => _numberOfRotationXPositionsNeeded <= 0 ? 0 : (100.0 * Math.Min(_detectedXAngles.Count, _numberOfRotationXPositionsNeeded)) / _numberOfRotationXPositionsNeeded;
        public bool RotationXProgressFull => RotationXProgressValue >= 100;
        public double RotationYProgressValue => _numberOfRotationYPositionsNeeded <= 0 ? 0 : (100.0 * Math.Min(_detectedYAngles.Count, _numberOfRotationYPositionsNeeded)) / _numberOfRotationYPositionsNeeded;
        public bool RotationYProgressFull => RotationYProgressValue >= 100;

        /// <summary>
        /// Gets the string representation of the last detected rotation angles.
        /// </summary>
        public string LastKnownRotationInfo
        {
            get => _lastKnownRotationInfo;
            private set
            {
                // Ordinal comparison, so only an actual change of text raises a notification.
                if (string.Equals(_lastKnownRotationInfo, value, StringComparison.Ordinal))
                    return;
                _lastKnownRotationInfo = value;
                OnPropertyChanged(nameof(LastKnownRotationInfo));
            }
        }

        public bool IsDebugModeActive
        {
            get => _isDebugModeActive;
            set
            {
                if (_isDebugModeActive == value)
                    return;
                _isDebugModeActive = value;
                OnPropertyChanged(nameof(IsDebugModeActive));
            }
        }

        /// <summary>
        /// Shows the measured error only when the best recent result failed because its
        /// reprojection error was too high. Otherwise it shows the general limit hint.
        /// </summary>
        public string ReprojectionErrorHint => IsGridDetectedWithTooHighReprojectionError
            ? $"{Strings.CurrentError} = {CurrentMaxDetectedRmsErrorPx:F2}px"
            : Strings.MaxReProjectionError;

        /// <summary>
        /// Also notifies ReprojectionErrorHint, because the hint embeds this value formatted with
        /// two decimals.
        /// </summary>
        public double CurrentMaxDetectedRmsErrorPx
        {
            get => _currentMaxDetectedRmsErrorPx;
            private set
            {
                if (_currentMaxDetectedRmsErrorPx == value)
                    return;
                _currentMaxDetectedRmsErrorPx = value;
                OnPropertyChanged(nameof(ReprojectionErrorHint));
                OnPropertyChanged(nameof(CurrentMaxDetectedRmsErrorPx));
            }
        }

        /// <summary>
        /// Unknown and the not-detected or identical cases share the no-detection colour. Any value
        /// outside the listed cases throws.
        /// </summary>
        public Brush GridDetectionValidityBrush => BestRecentDetectionValidity switch
        {
            DetectedGridValidityType.Unknown => Common.Resources.Colors.NoDetectionBrush,
            DetectedGridValidityType.InvalidNotDetected => Common.Resources.Colors.NoDetectionBrush,
            DetectedGridValidityType.InvalidIdenticalToLast => Common.Resources.Colors.NoDetectionBrush,
            DetectedGridValidityType.InvalidMovesTooFast => Common.Resources.Colors.InvalidDetectionBrush,
            DetectedGridValidityType.InvalidCameraModelNotComputed => Common.Resources.Colors.InvalidDetectionBrush,
            DetectedGridValidityType.InvalidReprojectionErrorTooHigh => Common.Resources.Colors.InvalidDetectionBrush,
            DetectedGridValidityType.InvalidTooSimilarToOtherDetected => Common.Resources.Colors.SimilarDetectionBrush,
            DetectedGridValidityType.Valid => Common.Resources.Colors.ValidDetectionBrush,
            _ => throw new ArgumentOutOfRangeException(nameof(BestRecentDetectionValidity))
        };

        public bool IsGridDetectedWithTooHighReprojectionError => BestRecentDetectionValidity == DetectedGridValidityType.InvalidReprojectionErrorTooHigh;
        public bool HasDetectionErrorMessage => !string.IsNullOrEmpty(DetectionErrorMessage);
        /// <summary>
        /// Only three quality failures produce a user message. Every other state returns null,
        /// which makes HasDetectionErrorMessage false.
        /// </summary>
        public string DetectionErrorMessage => BestRecentDetectionValidity switch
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
        /// Gets the available cameras (according to <see cref="SelectedCamera"/> implementation).
        /// </summary>
        public IReadOnlyList<ICameraInfo> AvailableCameras
        {
            get => _availableCameras;
            private set
            {
                // Replacing the list changes what SelectedCameraIndex resolves to, so every
                // property derived from that index is notified again.
                if (Equals(_availableCameras, value))
                    return;
                _availableCameras = value;
                OnPropertyChanged(nameof(SelectedCameraIndex));
                OnPropertyChanged(nameof(AlignmentGrids));
                OnPropertyChanged(nameof(SelectedCalibrationService));
                OnPropertyChanged(nameof(DetectedGridPositionCount));
                OnPropertyChanged(nameof(HasAnyDetectedGrid));
                OnPropertyChanged(nameof(HasEnoughDetectedGrids));
                OnPropertyChanged(nameof(SelectedCameraCalibrationErrorPx));
                OnPropertyChanged(nameof(HasCameraSelection));
                OnPropertyChanged(nameof(AvailableCameras));
            }
        }

        /// <inheritdoc />
        public IReadOnlyList<Rectangle2I> AlignmentGrids
        {
            get
            {
                // Returns null when no camera is selected or the list has not yet been sized for
                // it.
                if (SelectedCameraIndex < 0 || SelectedCameraIndex >= _alignmentGrids.Count)
                    return null; // No alignment grids is valid for some camera types (e.g. USB cameras)
                return _alignmentGrids[SelectedCameraIndex];
            }
            set
            {
                // Requires a valid SelectedCameraIndex. With -1, or with a list that has not been
                // sized, the indexer throws.
                _alignmentGrids[SelectedCameraIndex] = value;
                OnPropertyChanged(nameof(AlignmentGrids));
            }
        }

        /// <summary>
        /// Gets the currently selected camera.
        /// </summary>
        public ICameraInfo SelectedCamera
        {
            get => _selectedCamera;
            set
            {
                // Detection state (angles, hulls and service data) belongs to the selected camera,
                // so switching mid-session is rejected.
                if (IsDetectionInProgress)
                    throw new InvalidOperationException("Logic error - cannot switch camera during detection!");
                _selectedCamera = value;
                OnPropertyChanged(nameof(SelectedCameraIndex));
                OnPropertyChanged(nameof(SelectedCalibrationService));
                OnPropertyChanged(nameof(DetectedGridPositionCount));
                OnPropertyChanged(nameof(HasAnyDetectedGrid));
                OnPropertyChanged(nameof(HasEnoughDetectedGrids));
                OnPropertyChanged(nameof(SelectedCameraCalibrationErrorPx));
                OnPropertyChanged(nameof(SelectedCamera));

                // Null is assigned during Cleanup, and the steps below need a valid index into the
                // per-camera lists.
                if (_selectedCamera is null)
                    return;
                RefreshOriginalCoordinateSystemsIfAny();
                // Expects the camera to be an instance from AvailableCameras and the lists to be
                // sized. Otherwise the index is -1 and the indexer throws.
                var cameraCalibration = _computedCalibrations[SelectedCameraIndex];
                var meanErrorsPx = _meanDetectedGridErrorsPx[SelectedCameraIndex];
                // The graph shows stored errors only when both the calibration and its errors
                // exist for this camera.
                if (cameraCalibration != null && meanErrorsPx != null)
                {
                    DetectionResultsGraphVm.DisplayErrors(meanErrorsPx, cameraCalibration.RmsReprojectionErrorPx);
                    IsGraphExpanded = true;
                }
                else
                {
                    DetectionResultsGraphVm.ClearErrors();
                    IsGraphExpanded = false;
                }

                // The maximum resolutions reinitialize the canvas images, after which
                // AlignmentGrids is notified again for the new index.
                AoiSizes = _selectedCamera.GetMaxResolutionsPx();
                ImageCanvas?.InitializeImages(AoiSizes);
                OnPropertyChanged(nameof(AlignmentGrids));
            }
        }

        /// <summary>
        /// Gets the calibration service for the currently selected camera.
        /// </summary>
        protected TCalibrationService SelectedCalibrationService => SelectedCameraIndex >= 0 && _calibrationServices != null && SelectedCameraIndex < _calibrationServices.Length ? _calibrationServices[SelectedCameraIndex] : null;

        /// <summary>
        /// Gets the calibration error for currently selected camera (if exists).
        /// </summary>
        public double? SelectedCameraCalibrationErrorPx
        {
            get
            {
                // Guards the index against the services array while reading _computedCalibrations,
                // which InitializeAsync sizes to the same camera count.
                var cameraCalibration = SelectedCameraIndex >= 0 && _calibrationServices != null && SelectedCameraIndex < _calibrationServices.Length ? _computedCalibrations[SelectedCameraIndex] : null;
                return cameraCalibration?.RmsReprojectionErrorPx;
            }
        }

        /// <summary>
        /// Gets the selected camera index.
        /// </summary>
        protected int SelectedCameraIndex
        {
            get
            {
                // Matching is by reference, so an equal but distinct camera instance yields -1.
                if (AvailableCameras is null || SelectedCamera is null)
                    return -1;
                for (int i = 0; i < AvailableCameras.Count; i++)
                    if (ReferenceEquals(SelectedCamera, AvailableCameras[i]))
                        return i;
                return -1;
            }
        }

        /// <summary>
        /// Indicates whether user can choose between cameras, or the cameras are locked.
        /// </summary>
        public bool HasCameraSelection => AvailableCameras != null && AvailableCameras.Count > 1;

        public bool IsDetectionInProgress
        {
            get => _isDetectionInProgress;
            private set
            {
                if (_isDetectionInProgress == value)
                    return;
                _isDetectionInProgress = value;
                OnPropertyChanged(nameof(IsDetectionInProgress));
            }
        }

        public bool IsGraphExpanded
        {
            get => _isGraphExpanded;
            set
            {
                if (_isGraphExpanded == value)
                    return;
                _isGraphExpanded = value;
                OnPropertyChanged(nameof(IsGraphExpanded));
            }
        }

        /// <summary>
        /// These values are read from the selected service on every access. Code that changes the
        /// service's grids must raise their notifications itself, as the commands and
        /// DetectGridPairAsync do.
        /// </summary>
        public int DetectedGridPositionCount => SelectedCalibrationService?.ValidGridPositionCount ?? 0;
        public bool HasAnyDetectedGrid => DetectedGridPositionCount > 0;
        public bool HasEnoughDetectedGrids => SelectedCalibrationService?.HasEnoughDetectedGrids ?? false;

        protected override string GetValidationErrors()
        {
            // Detection in progress takes precedence, then any camera with a null calibration
            // blocks. A null result means there are no errors.
            return IsDetectionInProgress ? Strings.CannotProceedDetectionInProgress :
                _computedCalibrations.Any(item => item is null) ? CannotProceedNotComputedString :
                null;
        }

        /// <summary>
        /// Asks for confirmation before discarding once at least one camera holds a calibration.
        /// </summary>
        protected override bool ConfirmDiscard => _computedCalibrations.Any(item => !(item is null));

        protected override async Task InitializeAsync()
        {
            // ConfigureAwait(true) keeps the continuations on the UI context, where the property
            // notifications below are raised.
            var cameraInfos = await GetSelectedCameraInfo().ConfigureAwait(true);
            AvailableCameras = cameraInfos ?? throw new InvalidOperationException("CameraIds must be specified.");
            // The three lists and the services array are sized to the camera count with null
            // entries. GetValidationErrors and the SelectedCamera setter rely on this sizing.
            _alignmentGrids.Clear();
            _alignmentGrids.AddRange(new IReadOnlyList<Rectangle2I>[AvailableCameras.Count]);
            _computedCalibrations.Clear();
            _computedCalibrations.AddRange(new IComputedCalibration[AvailableCameras.Count]);
            _meanDetectedGridErrorsPx.Clear();
            _meanDetectedGridErrorsPx.AddRange(new double[AvailableCameras.Count][]);
            _calibrationServices = new TCalibrationService[AvailableCameras.Count];
            for (int i = 0; i < AvailableCameras.Count; i++)
            {
                var cameraInfo = AvailableCameras[i];
                _calibrationServices[i] = await CreateCalibrationServiceForCamera(cameraInfo).ConfigureAwait(true);
            }

            // Assigned after the services exist so the setter can propagate it to them. The setter
            // returns early when the value is unchanged, so services are recreated only for a
            // differing type.
            DecimationType = GetInitialDecimationType();
            // Selecting the first camera last, once every per-camera list exists, sets up the
            // graph, AOI sizes and canvas for it.
            SelectedCamera = cameraInfos.First();
        }

        /// <summary>
        /// Retrieves the selected camera info from specific data structure.
        /// </summary>
        protected abstract override Task<IReadOnlyList<ICameraInfo>> GetSelectedCameraInfo();

        protected virtual async Task OnStartDetectionCommandAsync()
        {
            // Restarting on a calibrated camera asks first. On confirmation, the graph errors and
            // the old calibration are dropped.
            if (!(_computedCalibrations[SelectedCameraIndex] is null))
            {
                var dialogResult = await DialogService.ShowQuestion(AlreadyComputedTitleString, AlreadyComputedString).ConfigureAwait(true);
                if (dialogResult.IsNegative())
                    return;
                _meanDetectedGridErrorsPx[SelectedCameraIndex] = null;
                DetectionResultsGraphVm.ClearErrors();
                _computedCalibrations[SelectedCameraIndex] = null;
                OnPropertyChanged(nameof(SelectedCameraCalibrationErrorPx));
            }
            // Starts the failure warning countdown. It is stopped by the first detection better
            // than not-detected, or by finishing.
            _detectionFailureWarningTimer.Start();
            ErrorMessage = null;
            IsDetectionInProgress = true;
            IsGraphExpanded = false;
            // Reset drops the grids gathered so far, so the counts start from zero. Their
            // notifications follow because they read from the service.
            SelectedCalibrationService.Reset();
            OnPropertyChanged(nameof(DetectedGridPositionCount));
            OnPropertyChanged(nameof(HasAnyDetectedGrid));
            OnPropertyChanged(nameof(HasEnoughDetectedGrids));
        }

        private async Task OnFinishDetectionCommandAsync()
        {
            // Waits for any tick detection still running before ending the session.
            using (await _gridDetectionAsyncLock.LockAsync().ConfigureAwait(true))
            {
                if (ImageCanvas is null)
                    throw new InvalidOperationException("Logic error - image canvas must be initialized.");
                ErrorMessage = null;
                // Ending the session first stops further tick detection. Validity, rotation info,
                // timers and needed counts are then reset for the next session.
                IsDetectionInProgress = false;
                BestRecentDetectionValidity = DetectedGridValidityType.Unknown;
                LastKnownRotationInfo = null;
                _detectionValidityRetentionTimer.Stop();
                _detectionFailureWarningTimer.Stop();
                _numberOfRotationXPositionsNeeded = _numberOfRotationYPositionsNeeded = 0;
                var success = false;
                try
                {
                    // Without enough grids nothing is computed and success stays false, but the
                    // collected data is still cleared below.
                    if (HasEnoughDetectedGrids)
                    {
                        using (DialogService.ShowProgressDialog(Strings.Computing))
                        {
                            // Computes off the UI thread. The lambda stores the result into the
                            // per-camera lists and updates the graph from there.
                            await Task.Run(() =>
                            {
                                var cameraCalibration = ComputeCalibration();
                                _computedCalibrations[SelectedCameraIndex] = cameraCalibration;
                                // A null calibration also stores null errors, leaving the camera
                                // uncomputed for validation.
                                _meanDetectedGridErrorsPx[SelectedCameraIndex] = cameraCalibration?.ImageReprojectionErrorsPx?.ToArray();
                                if (cameraCalibration is { })
                                {
                                    if (cameraCalibration.ImageReprojectionErrorsPx is null )
                                        throw new InvalidOperationException("Logic error - calibration is computed, but no image reprojection errors are provided.");
                                    DetectionResultsGraphVm.DisplayErrors(cameraCalibration.ImageReprojectionErrorsPx, cameraCalibration.RmsReprojectionErrorPx);
                                    IsGraphExpanded = true;
                                    success = true;
                                }
                                else
                                {
                                    DetectionResultsGraphVm.ClearErrors();
                                }
                            }).ConfigureAwait(true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures, including the consistency check inside the computation, are shown
                    // with their message and logged. The method then continues with the clean-up
                    // below.
                    await DialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, $"{Strings.ComputationFailed} {ex.Message}").ConfigureAwait(true);
                    Log.Error("Failed to compute calibration.", ex);
                }

                // Hulls, angles and base grid info are cleared whatever the outcome, so the next
                // session starts empty.
                ClearAllDetectedGridInfo();
                ImageCanvas.RefreshCanvas();
                OnPropertyChanged(nameof(SelectedCameraCalibrationErrorPx));
                if (success)
                    await DialogService.ShowInfo(Common.Resources.Strings.Info, ComputeSuccessString).ConfigureAwait(true);
            }
        }

        private async Task OnClipImagesCommandAsync()
        {
            using (await _gridDetectionAsyncLock.LockAsync().ConfigureAwait(true))
            {
                // One flag per image in the graph, where true means the image is kept.
                var flags = DetectionResultsGraphVm.GetVisibilityFlags();
                // If every image is visible there is nothing to clip.
                if (!flags.All(item => item))
                {
                    // Fewer than three kept images is refused before any state changes. For
                    // example, 5 images with 2 visible shows the warning and returns.
                    if (flags.Count(item => item) < 3)
                    {
                        await DialogService.ShowInfo(Common.Resources.Strings.Warning, Strings.NotEnoughImagesWarning).ConfigureAwait(true);
                        return;
                    }
                    var success = false;
                    // Stored errors and service grids are filtered by the same flags, so error i
                    // keeps matching grid i. For example, flags [true,false,true,true] keep
                    // entries 0, 2 and 3.
                    _meanDetectedGridErrorsPx[SelectedCameraIndex] = _meanDetectedGridErrorsPx[SelectedCameraIndex].Where((item, id) => flags[id]).ToArray();
                    SelectedCalibrationService.RemoveDetectedGrids(flags);
                    try
                    {
                        using (DialogService.ShowProgressDialog(Strings.Computing))
                        {
                            await Task.Run(() =>
                            {
                                // Recomputes from the remaining grids, then replaces the stored
                                // errors with the new per-image errors.
                                var cameraCalibration = ComputeCalibration();
                                _computedCalibrations[SelectedCameraIndex] = cameraCalibration;
                                if (cameraCalibration is null)
                                    throw new InvalidOperationException("Logic error - calibration is not computed.");
                                if (cameraCalibration.ImageReprojectionErrorsPx is null)
                                    throw new InvalidOperationException("Logic error - calibration is computed, but no image reprojection errors are provided.");
                                _meanDetectedGridErrorsPx[SelectedCameraIndex] = cameraCalibration.ImageReprojectionErrorsPx.ToArray();
                                success = true;
                            }).ConfigureAwait(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        await DialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, Strings.ComputationFailed).ConfigureAwait(true);
                        Log.Error("Failed to compute calibration.", ex);
                    }
                    // The graph is redrawn from the stored errors and the current calibration
                    // error on both success and failure.
                    DetectionResultsGraphVm.DisplayErrors(_meanDetectedGridErrorsPx[SelectedCameraIndex], SelectedCameraCalibrationErrorPx.Value);
                    OnPropertyChanged(nameof(SelectedCameraCalibrationErrorPx));
                    if (success)
                    {
                        await DialogService.ShowInfo(Common.Resources.Strings.Info, ComputeSuccessString).ConfigureAwait(true);
                    }
                }
            }
        }

        /// <summary>
        /// Event handler that runs asynchronously. The deferral is held for the whole body,
        /// including detection and the image refresh.
        /// </summary>
        protected override async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs args)
        {
            // Skips the tick until the step is ready, after any loop error, or when no camera or
            // canvas exists. LoopErrorOccurred, set below, stops all later ticks.
            if (!IsReady || LoopErrorOccurred || SelectedCamera is null || ImageCanvas is null)
                return;
            using (args.GetDeferral())
            {
                using (await _gridDetectionAsyncLock.LockAsync().ConfigureAwait(true))
                {
                    try
                    {
                        // Detects only during a session and while the best recent validity is not
                        // Valid. After a valid result, detection pauses until the retention timer
                        // resets the validity, up to 3 s.
                        if (IsDetectionInProgress && BestRecentDetectionValidity != DetectedGridValidityType.Valid)
                        {
                            // Invalid images are saved only in debug mode, at most once per second
                            // when the tick marks a new second.
                            await DetectGridPairAsync(IsDebugModeActive && args.IsNewSecond).ConfigureAwait(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        EventNotifier.Publish(new UiUpdateErrorNotification(Strings.FailedToDetectCalibrationGrids + " " + ex.Message));
                        Log.Error("Failed to detect calibration grids.", ex);
                        LoopErrorOccurred = true;
                    }
                }
                // Readiness is checked again because it can change while detection is awaited.
                if (!IsReady)
                    return;
                try
                {
                    var cameraIds = SelectedCamera.GetCameraIds();
                    // The image batch is disposed at the end of the try block through the using
                    // declaration.
                    using var newImages = await Mediator.Send(new GetLastCameraImages(true, cameraIds)).ConfigureAwait(true);
                    if (newImages is null)
                        return;
                    ImageCanvas.UpdateImages(newImages.Select(img => img.Image).ToArray());
                }
                catch (Exception ex)
                {
                    EventNotifier.Publish(new UiUpdateErrorNotification(Common.Resources.Strings.UpdateImagesFailed + " " + ex.Message));
                    Log.Error("Failed to update images.", ex);
                    LoopErrorOccurred = true;
                }
            }
        }

        private async Task DetectGridPairAsync(bool saveInvalidImages)
        {
            if (SelectedCalibrationService is null)
                throw new InvalidOperationException("Calibration service has not been assigned.");

            // The decimal limit is converted to double for the service call.
            var gridDetectionResult = await SelectedCalibrationService.DetectCameraGridsAsync((double)MaxReprojectionErrorPx, saveInvalidImages, false).ConfigureAwait(true);

            // An unchanged frame leaves the previous overlays and state as they are.
            if (gridDetectionResult.Validity == DetectedGridValidityType.InvalidIdenticalToLast)
                return;

            // Transient overlays from the previous frame are removed before this frame's are
            // drawn.
            ClearTransientGridInfo();

            // A higher enum value ranks as better: Valid replaces InvalidReprojectionErrorTooHigh,
            // but not the reverse. Each improvement restarts the 3 s retention window.
            if (gridDetectionResult.Validity > BestRecentDetectionValidity)
            {
                _detectionValidityRetentionTimer.Stop();
                BestRecentDetectionValidity = gridDetectionResult.Validity;
                LastKnownRotationInfo = null;
                _detectionValidityRetentionTimer.Start();

                // Any result ranked above not-detected means the grid was seen, which stops the 30
                // s warning.
                if (gridDetectionResult.Validity > DetectedGridValidityType.InvalidNotDetected)
                    _detectionFailureWarningTimer.Stop();
            }

            // Largest of the per-grid average errors. If Max yields null, the value becomes 0.
            CurrentMaxDetectedRmsErrorPx = gridDetectionResult.AvgReprojectionErrors.Max() ?? 0;

            // Expects at least one entry in DetectedGrids. With a single camera, the first and
            // last grid are the same entry, and entries may be null, as the null-conditionals
            // below allow.
            var firstDetectedGrid = gridDetectionResult.DetectedGrids[0];
            var lastDetectedGrid = gridDetectionResult.DetectedGrids[gridDetectionResult.DetectedGrids.Count - 1];
            if (gridDetectionResult.Validity == DetectedGridValidityType.Valid)
            {
                OnPropertyChanged(nameof(DetectedGridPositionCount));
                OnPropertyChanged(nameof(HasAnyDetectedGrid));
                OnPropertyChanged(nameof(HasEnoughDetectedGrids));

                // Update the camera-specific list of grid hulls (for visualization) using a new cached hull.
                for (int i = 0; i < gridDetectionResult.DetectedGrids.Count; i++)
                    CameraDetectedGridHulls[i].AddDetectedGridHull(gridDetectionResult.DetectedGrids[i], AoiSizes[i]);

                // The first valid position of a session fixes the needed rotation counts from the
                // angle spread between the first and last grid.
                if (DetectedGridPositionCount == 1)
                {
                    InitNumberOfRotationPositionsNeeded(firstDetectedGrid, lastDetectedGrid);
                }

                // Only the first grid's angles count toward rotation progress.
                if (firstDetectedGrid?.AngleXDeg is { })
                {
                    if (AddDetectedAngleIfUnique(firstDetectedGrid.AngleXDeg.Value, _detectedXAngles))
                    {
                        OnPropertyChanged(nameof(RotationXProgressValue));
                        OnPropertyChanged(nameof(RotationXProgressFull));
                    }
                }

                if (firstDetectedGrid?.AngleYDeg is { })
                {
                    if (AddDetectedAngleIfUnique(firstDetectedGrid.AngleYDeg.Value, _detectedYAngles))
                    {
                        OnPropertyChanged(nameof(RotationYProgressValue));
                        OnPropertyChanged(nameof(RotationYProgressFull));
                    }
                }
            }

            // The rotation text is updated from any result with both angles, including invalid
            // ones.
            if (firstDetectedGrid?.AngleXDeg is { })
                if (firstDetectedGrid.AngleYDeg is { })
                    LastKnownRotationInfo = $"(X = {firstDetectedGrid.AngleXDeg:F3}°; Y = {firstDetectedGrid.AngleYDeg:F3}°)";

            // Frames that moved too fast or were not detected are not drawn as grids. Coordinate
            // systems are drawn for every frame.
            if (gridDetectionResult.Validity != DetectedGridValidityType.InvalidMovesTooFast &&
                gridDetectionResult.Validity != DetectedGridValidityType.InvalidNotDetected)
            {
                DisplayDetectedCalibrationGrids(gridDetectionResult.DetectedGrids);
            }

            // Null grids map to null entries, so each position stays aligned with its camera.
            var currentCoordinateSystems = gridDetectionResult.DetectedGrids.Select(grid => grid?.CoordInfo.ToGridPoints()).ToList();
            DisplayDetectedCoordinateSystems(currentCoordinateSystems);
        }

        private void InitNumberOfRotationPositionsNeeded(DetectedGridDto firstDetectedGrid, DetectedGridDto lastDetectedGrid)
        {
            if (firstDetectedGrid.AngleXDeg is null ||
                firstDetectedGrid.AngleYDeg is null ||
                lastDetectedGrid.AngleXDeg is null ||
                lastDetectedGrid.AngleYDeg is null)
            {
                throw new InvalidOperationException("Logic error - some of the angles are missing.");
            }

            var deltaAngXDeg = Math.Abs(firstDetectedGrid.AngleXDeg.Value - lastDetectedGrid.AngleXDeg.Value);
            // With ValidityRotationDeltaDeg 5 and an X spread of 12°, floor(2.4) is 2, so 8 − 2 =
            // 6 positions are needed. A spread of 50° gives 8 − 10 = −2, which is clamped to 1.
            var neededPosX = MaxNumberOfRotationPositionsNeeded - (int)Math.Floor(deltaAngXDeg / SelectedCalibrationService.ValidityRotationDeltaDeg);
            _numberOfRotationXPositionsNeeded = Math.Max(neededPosX, 1);
            var deltaAngYDeg = Math.Abs(firstDetectedGrid.AngleYDeg.Value - lastDetectedGrid.AngleYDeg.Value);
            var neededPosY = MaxNumberOfRotationPositionsNeeded - (int)Math.Floor(deltaAngYDeg / SelectedCalibrationService.ValidityRotationDeltaDeg);
            _numberOfRotationYPositionsNeeded = Math.Max(neededPosY, 1);
        }

        private bool AddDetectedAngleIfUnique(double angleDeg, List<double> destination)
        {
            // Adds the angle only if it lies farther than the delta from every stored angle. The
            // first angle is always added, because All on an empty list is true. With a delta of 5
            // and stored angles {0, 10}, 4 is rejected and 16 is accepted.
            if (destination.All(angle => Math.Abs(angle - angleDeg) > SelectedCalibrationService.ValidityRotationDeltaDeg))
            {
                destination.Add(angleDeg);
                return true;
            }
            return false;
        }

        protected override void ClearAllDetectedGridInfo()
        {
            // The base clears its own grid info first, then the hulls and angles here, followed by
            // progress notifications so the bars drop to 0.
            base.ClearAllDetectedGridInfo();
            foreach (var gridDetection in CameraDetectedGridHulls)
                gridDetection.Clear();
            _detectedXAngles.Clear();
            _detectedYAngles.Clear();
            OnPropertyChanged(nameof(RotationXProgressValue));
            OnPropertyChanged(nameof(RotationXProgressFull));
            OnPropertyChanged(nameof(RotationYProgressValue));
            OnPropertyChanged(nameof(RotationYProgressFull));
        }

        public override void Cleanup()
        {
            // The DecimationType setter finds the services already null and propagates nothing.
            // IsDetectionInProgress is cleared before SelectedCamera is set to null, because that
            // setter throws during detection.
            base.Cleanup();
            DetectionResultsGraphVm.ClearErrors();
            _alignmentGrids.Clear();
            _computedCalibrations.Clear();
            _meanDetectedGridErrorsPx.Clear();
            _calibrationServices = null;
            DecimationType = CalibrationGridDecimationType.NotDecimated;
            IsDetectionInProgress = false;
            BestRecentDetectionValidity = DetectedGridValidityType.Unknown;
            _detectionValidityRetentionTimer.Stop();
            _detectionFailureWarningTimer.Stop();
            _numberOfRotationXPositionsNeeded = _numberOfRotationYPositionsNeeded = 0;
            // SelectedCamera is cleared before AvailableCameras, and its setter returns early on
            // null.
            SelectedCamera = null;
            AvailableCameras = null;
        }
    }
}
