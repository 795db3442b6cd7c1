/*
 * Drives the page for adjusting a 2D rod calibration. Arriving on the page blocks API commands,
 * prepares lights and cameras, creates a calibration service, activates the camera and device
 * sub-view-models and loads settings. Leaving the page undoes these steps. While the page is
 * active, a UI timer pushes the latest camera images to the canvas. The detect command fills point
 * markers and per-camera stats, or sets an error message. OK applies the calibration, saves it and
 * goes back. SetCanvas must be called before navigation, because both navigation handlers throw
 * without a canvas.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Common;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using MideNia.Common.Navigation;
using MideNia.Common.Services;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types;
using GalriNor.Types.Calibration;
using GalriNor.Types.Utilities;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using Utils.Common.Extensions;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using GalriNor.Types.Geometry;

namespace MideNia.Calibration.ViewModels
{
    public class AdjustRodCalibrationPageViewModel : IAdjustRodCalibrationPageViewModel, INotifyPropertyChanged
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(AdjustRodCalibrationPageViewModel));

        /// <summary>
        /// Backing store exposed read-only as DetectedPoints. It is cleared on each arrival and
        /// each detection, and finalization refuses to run while it is empty.
        /// </summary>
        private readonly ObservableCollection<IPointMarkerViewModel> _detectedPoints = new ObservableCollection<IPointMarkerViewModel>();
        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly IApiCommandAvailabilityService _apiCommandAvailabilityService;

        /// <summary>
        /// Set after the first failed image update and reset only in OnNavigatedTo, so a failure
        /// stops all image refreshes until the page is entered again.
        /// </summary>
        private bool _loopErrorOccurred;
        private IRegionNavigationJournal? _journal;
        /// <summary>
        /// Created in OnNavigatedTo and nulled in OnNavigatedFrom. Detection and finalization throw
        /// while it is null.
        /// </summary>
        private IRodSystemCalibrationService? _calibrationService;
        private string? _calibrationId;
        private bool _isCanvasHidden;
        /// <summary>
        /// Gates all three commands and the timer tick, so nothing runs against hardware outside
        /// the navigated-to window.
        /// </summary>
        private bool _isActivated;
        private string? _errorMessage;
        private string? _worldUnit;
        private double _lineSpacing;
        private RodSpecimenTypeDto _specimenType;
        private double _barDiameterOrThickness;
        private IList<CameraDetectionStatsViewModel>? _cameraStatsVms;
        private double _maxRmsError;
        private bool _maxRmseExceeded;
        private IImageCanvasView? _imageCanvas;

        public AdjustRodCalibrationPageViewModel(
            IMediator mediator,
            IDialogService dialogService,
            IUiUpdateTimer uiTimer,
            ICameraControlViewModel cameraControlViewModel,
            IDeviceControlViewModel deviceControlViewModel,
            IApiCommandAvailabilityService apiCommandAvailabilityService)
        {
            CameraControlViewModel = cameraControlViewModel ?? throw new ArgumentNullException(nameof(cameraControlViewModel));
            CameraControlViewModel.IsAoiSelectionVisible = false;
            CameraControlViewModel.IsIndependentShutterAvailable = true;
            DeviceControlViewModel = deviceControlViewModel ?? throw new ArgumentNullException(nameof(deviceControlViewModel));
            DeviceControlViewModel.IsSynchronizationControlAvailable = true;
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            // Unlike the other dependencies, this one is stored without a null check.
            _apiCommandAvailabilityService = apiCommandAvailabilityService;
            // All commands re-query CanExecute when IsActivated changes, so buttons stay disabled
            // until setup finishes and after teardown starts.
            CancelCommand = new DelegateCommand(() => _journal?.GoBack(), () => IsActivated).ObservesProperty(() => IsActivated);
            // The finalization task is handed to WithLogger together with the dialog service and a
            // finalization-failed message, since a command cannot await it.
            OkCommand = new DelegateCommand(() => FinalizeCalibrationAsync().WithLogger(Log, dialogService, Strings.RODCalibrationFinalizationFailed), () => IsActivated).ObservesProperty(() => IsActivated);
            DetectCalibrationBarCommand = new DelegateCommand(DetectCalibrationBar, () => IsActivated).ObservesProperty(() => IsActivated);
            DetectedPoints = new ReadOnlyObservableCollection<IPointMarkerViewModel>(_detectedPoints);

            // The canvas is hidden whenever the notification reports a modal dialog open, and
            // shown again when one reports none.
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(nt => IsCanvasHidden = nt.AnyModalDialogOpen);
            // A weak handler lets this view model be collected even though the timer outlives it.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(uiTimer, nameof(uiTimer.Tick), UiTimerOnTick);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public ICameraControlViewModel CameraControlViewModel { get; }
        public IDeviceControlViewModel DeviceControlViewModel { get; }

        /// <summary>
        /// Builds a new array on each access, with the camera view model first and the device view
        /// model second. The bulk activate and deactivate helpers process that list.
        /// </summary>
        private IReadOnlyList<IActivatableViewModel> ActivatableViewModels => new IActivatableViewModel[] { CameraControlViewModel, DeviceControlViewModel };
        public bool IsCanvasHidden
        {
            get => _isCanvasHidden;
            private set
            {
                if (_isCanvasHidden == value) return;
                _isCanvasHidden = value;
                OnPropertyChanged();
            }
        }

        private bool IsActivated
        {
            get => _isActivated;
            set
            {
                if (_isActivated == value) return;
                _isActivated = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Derived from ErrorMessage, whose setter raises the HasErrors change so bindings refresh
        /// together. An empty string counts as no error.
        /// </summary>
        public bool HasErrors => !string.IsNullOrWhiteSpace(ErrorMessage);

        public string? ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal)) return;
                _errorMessage = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged();
            }
        }

        public ReadOnlyObservableCollection<IPointMarkerViewModel> DetectedPoints { get; }
        public ICommand DetectCalibrationBarCommand { get; }
        public ICommand OkCommand { get; }
        public ICommand CancelCommand { get; }

        public string? WorldUnit
        {
            get => _worldUnit;
            private set
            {
                if (string.Equals(_worldUnit, value, StringComparison.Ordinal)) return;
                _worldUnit = value;
                OnPropertyChanged();
            }
        }

        public double LineSpacing
        {
            get => _lineSpacing;
            set
            {
                if (_lineSpacing == value) return;
                _lineSpacing = value;
                OnPropertyChanged();
            }
        }

        public RodSpecimenTypeDto SpecimenType
        {
            get => _specimenType;
            set
            {
                if (_specimenType == value) return;
                _specimenType = value;
                OnPropertyChanged();
            }
        }

        public double CalibrationBarDiameterOrThickness
        {
            get => _barDiameterOrThickness;
            set
            {
                if (_barDiameterOrThickness == value) return;
                _barDiameterOrThickness = value;
                OnPropertyChanged();
            }
        }

        public IList<CameraDetectionStatsViewModel>? CameraStatsVms
        {
            get => _cameraStatsVms;
            private set
            {
                if (Equals(_cameraStatsVms, value)) return;
                _cameraStatsVms = value;
                OnPropertyChanged();
            }
        }

        public double MaxRmsError
        {
            get => _maxRmsError;
            private set
            {
                if (_maxRmsError == value) return;
                _maxRmsError = value;
                OnPropertyChanged();
            }
        }

        public bool MaxRmseExceeded
        {
            get => _maxRmseExceeded;
            private set
            {
                if (_maxRmseExceeded == value) return;
                _maxRmseExceeded = value;
                OnPropertyChanged();
            }
        }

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

        /// <summary>
        /// Must run before OnNavigatedTo or OnNavigatedFrom, which both throw when no canvas is
        /// set.
        /// </summary>
        public void SetCanvas(IImageCanvasView imageCanvas)
        {
            ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));
        }

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Holding the global navigation lock for the whole method serializes setup against
            // OnNavigatedFrom. Because the method is async void, the checks above the try block
            // throw without reaching the dialog handler below.
            using var navigationLock = await navigationContext.GetGlobalNavigationLock().LockAsync().ConfigureAwait(true);
            if (ImageCanvas == null) throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            var parameters = NavigationPropertyNames.GetCalibrationParameters(navigationContext.Parameters);
            _calibrationId = parameters.CalibrationId;
            if (_calibrationId == null) throw new InvalidOperationException("Calibration ID must be specified.");
            if (parameters.Is3D) throw new NotSupportedException("Adjust ROD calibration is supported only in 2D.");

            // Clears results and the loop-error flag left from a previous visit, so stale points,
            // stats or a stopped image loop do not carry over.
            CameraStatsVms = null;
            _loopErrorOccurred = false;
            ErrorMessage = string.Empty;
            _detectedPoints.Clear();
            _journal = navigationContext.NavigationService.Journal;
            // Re-allowed only in the finally block of OnNavigatedFrom, so leaving the page is what
            // lifts the block.
            _apiCommandAvailabilityService.BlockApiCommands();

            try
            {
                // Lights and cameras are prepared before the service is created, and the
                // sub-view-models are activated before the camera info is read and applied to
                // them.
                await _mediator.Send(new PrepareLightAndCamerasForRodCalibration(_calibrationId)).ConfigureAwait(true);
                _calibrationService = await _mediator.Send(new CreateRodSystemCalibrationService(_calibrationId)).ConfigureAwait(true);

                await ActivatableViewModels.ActivateAllAsync().ConfigureAwait(true);

                var calibInfoDto = await _mediator.Send(new GetCameraCalibrationInfo2D(_calibrationId, false, false)).ConfigureAwait(true);
                CameraControlViewModel.SetAvailableCameras(calibInfoDto.GetCameraInfos());
                CameraControlViewModel.IsThermalRangeAdjustmentVisible = calibInfoDto.Cameras.Any(info => info.IsCameraNonTrackable);
                // Creates one image slot per current camera AoI, in AoI order, sized from the AoI.
                // The timer later fills these slots with images in the same order.
                ImageCanvas.InitializeImages(CameraControlViewModel.CurrentCameraAoIs.Select(aoi => aoi.Size).ToArray(), false);

                // Bar geometry and the RMS limit default to the global rod-adjustment settings
                // each time the page is entered, overwriting any values the user edited earlier.
                var settings = await _mediator.Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);
                WorldUnit = calibInfoDto.UnitName;
                LineSpacing = settings.RodCalibrationAdjustmentSettings.LineSpacing;
                CalibrationBarDiameterOrThickness = settings.RodCalibrationAdjustmentSettings.BarDiameterOrThickness;
                MaxRmsError = settings.RodCalibrationAdjustmentSettings.MaxRmsError;
            }
            catch (Exception ex)
            {
                await Log.DialogTaskExceptionAsync(ex, _dialogService).ConfigureAwait(true);
            }
            finally
            {
                // Set even when setup failed, so Cancel stays usable. Detection then throws if the
                // service was never created.
                IsActivated = true;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public async void OnNavigatedFrom(NavigationContext navigationContext)
        {
            using var navigationLock = await navigationContext.GetGlobalNavigationLock().LockAsync().ConfigureAwait(true);
            if (ImageCanvas == null) throw new InvalidOperationException("Logic error - image canvas must be initialized.");

            try
            {
                // Deactivating first stops timer ticks and disables commands before the service
                // and ID they rely on are cleared.
                IsActivated = false;
                _calibrationService = null;
                _calibrationId = null;

                await ActivatableViewModels.DeactivateAllAsync().ConfigureAwait(true);
                await _mediator.Send(new ReleaseLightAndCamerasAfterRodCalibration()).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await Log.DialogTaskExceptionAsync(ex, _dialogService).ConfigureAwait(true);
            }
            finally
            {
                CameraControlViewModel.Cleanup();
                // An empty size array clears the canvas images. This runs even if teardown failed.
                ImageCanvas.InitializeImages(Array.Empty<Size2I>(), false);
                _apiCommandAvailabilityService.AllowApiCommands();
            }
        }

        private void DetectCalibrationBar()
        {
            if (_calibrationService == null) throw new InvalidOperationException("Calibration service must be initialized.");
            // The specimen type is converted into the bar type the detector expects, and the
            // current line spacing and bar size are taken as entered.
            var config = new CalibrationBarDto(SpecimenType.ConvertTo<CalibrationBarTypeDto>(), LineSpacing, CalibrationBarDiameterOrThickness, null);
            CalibrationBarDetectionResultDto result;
            try
            {
                // On an exception a dialog is shown and the method returns early, leaving the
                // previous points, stats and error message untouched.
                result = _calibrationService.TryDetectAndComputeTransform(config, MaxRmsError);
            }
            catch (Exception ex)
            {
                Log.DialogTaskException(ex, _dialogService, Strings.RODBarDetectFailed);
                return;
            }

            // Taken from the result before the validity check, so the exceeded flag updates even
            // when detection failed.
            MaxRmseExceeded = result.MaxErrorExceeded;

            _detectedPoints.Clear();
            if (result.IsValid)
            {
                // Pairs each camera's world RMSE with that camera's detected bar and records the
                // bar's point count. If the two lists differ in length, Zip drops the extra items.
                CameraStatsVms = result.WorldRmse
                                       .Zip(result.DetectedBars, (worldRmse, detectedBars) => new CameraDetectionStatsViewModel(worldRmse, detectedBars.DetectedPoints.Count))
                                       .ToList();
                for (var index = 0; index < result.DetectedBars.Count; index++)
                {
                    var calibrationBar = result.DetectedBars[index];
                    for (var n = 0; n < calibrationBar.DetectedPoints.Count; n++)
                    {
                        var position = calibrationBar.DetectedPoints[n];
                        // Label value is LineSpacing times the point's ordinal index. For example,
                        // a spacing of 10 and an ordinal of -2 give a label of "-20.0" with the F1
                        // format.
                        var desiredWorldPosition = LineSpacing * calibrationBar.OrdinalIndices[n];
                        // The camera index is the bar's position in DetectedBars, and the point is
                        // marked as having no world mapping.
                        var msg = new CameraPointPx(index, position, WorldMappingResult.NotFound);
                        _detectedPoints.Add(new GridPointViewModel(msg, $"{desiredWorldPosition:F1}"));
                    }
                }

                ErrorMessage = string.Empty;
            }
            else
            {
                CameraStatsVms = null;
                // Maps each failure reason to a message. The messages for central-line and point
                // failures include the detector's last status code. Any reason not listed throws
                // NotSupportedException.
                ErrorMessage = result.ReasonOfFailure switch
                {
                    DetectionFailureReason.None => string.Empty,
                    DetectionFailureReason.ImagesNotProvided => Strings.RODDetectionFailedNoImage,
                    DetectionFailureReason.FailedToDetectCentralLine => string.Format(Strings.RODDetectionFailedNoCentralLine, result.LastStatusCode),
                    DetectionFailureReason.FailedToDetectAnyPoints => string.Format(Strings.RODDetectionFailedNoPoints, result.LastStatusCode),
                    DetectionFailureReason.TooFewPointsDetected => Strings.RODDetectionFailedTooFewPoints,
                    _ => throw new NotSupportedException(nameof(result.ReasonOfFailure)),
                };
            }
        }

        private async Task FinalizeCalibrationAsync()
        {
            if (_calibrationId == null) throw new InvalidOperationException("CalibrationId must be initialized.");
            if (_calibrationService == null) throw new InvalidOperationException("Calibration service must be initialized.");
            if (_journal == null) throw new InvalidOperationException($"{nameof(IRegionNavigationJournal)} must be initialized.");

            // Requires at least one point from the most recent detection; the count is zero when
            // the last detection failed or none has run yet.
            if (DetectedPoints.Count == 0)
            {
                await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, Strings.CalibrationBarNotDetected).ConfigureAwait(true);
                return;
            }

            // Re-reads the calibration info and asks the user only if the scale compensation
            // factor differs from 1 by more than 1e-6. For example, 1.0000005 passes silently,
            // while 1.01 prompts, and a negative answer aborts without applying anything.
            if (Math.Abs((await _mediator.Send(new GetCameraCalibrationInfo2D(_calibrationId, false, false)).ConfigureAwait(true)).ScaleCompensationFactor - 1) > 1e-6)
            {
                if ((await _dialogService.ShowQuestion(Strings.ResetScaleFactor, Strings.ResetScaleFactorQuestion).ConfigureAwait(true)).IsNegative()) return;
            }

            // The order is apply on the service, save the result through the mediator, confirm to
            // the user, and then navigate back. An exception at any step skips the later steps.
            var result = _calibrationService.ApplyAndGetCalibration();
            await _mediator.Send(new SaveRodCalibration(result)).ConfigureAwait(true);
            await _dialogService.ShowInfo(Common.Resources.Strings.Info, Strings.RODSystemCalibrationSuccess).ConfigureAwait(true);

            _journal.GoBack();
        }

        /// <summary>
        /// Async void is required by the event signature, so every failure must be caught inside.
        /// </summary>
        private async void UiTimerOnTick(object? sender, UiUpdateTimerEventArgs eventArgs)
        {
            if (!IsActivated || _loopErrorOccurred || ImageCanvas == null) return; // Allow one error in the update loop, otherwise the application becomes unusable because of dialogs
            // The deferral is disposed only after the images are fetched and drawn, or after the
            // failure is handled.
            using (eventArgs.GetDeferral())
            {
                try
                {
                    // The image batch is disposed once the canvas update returns. A null result
                    // means there is nothing to draw on this tick.
                    using var images = await _mediator.Send(new GetLastCameraImages(true)).ConfigureAwait(true);
                    if (images == null) return;

                    ImageCanvas.UpdateImages(images.Select(img => img.Image).ToArray());
                }
                catch (Exception ex)
                {
                    // The error is reported to the UI and the log, and the flag then stops further
                    // ticks.
                    EventNotifier.Publish(new UiUpdateErrorNotification(Common.Resources.Strings.UpdateImagesFailed + " " + ex.Message));
                    Log.Error("Update images failed.", ex);
                    _loopErrorOccurred = true;
                }
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
