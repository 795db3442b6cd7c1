/*
 * Drives a page that checks a 2D calibration bar against live camera images. OnNavigatedTo takes
 * the global navigation lock, blocks API commands, prepares lights and cameras, creates a bar
 * detection service, activates the camera and device child view models, and loads camera info and
 * bar settings. While the page is activated, each UI timer tick pulls the latest camera images
 * into the canvas and may save them once. DetectCalibrationBar runs detection with the current bar
 * parameters and fills point markers or an error message. OnNavigatedFrom releases the hardware,
 * clears the canvas and allows API commands again. SetCanvas must be called before either
 * navigation handler runs, or they throw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Common.Canvas;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using MideNia.Common.Navigation;
using MideNia.Common.Resources;
using MideNia.Common.Services;
using Privenex.WpfUtils;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels
{
    /// <summary>
    /// The attribute weaves change notification into the property setters, which the
    /// ObservesProperty calls on the commands and the view bindings rely on.
    /// </summary>
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class CalibrationBarCheckPageViewModel : ICalibrationBarCheckPageViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CalibrationBarCheckPageViewModel));

        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly IApiCommandAvailabilityService _apiCommandAvailabilityService;
        private readonly IDebugImagesStorageService _visibleImagesStorageService;
        /// <summary>
        /// Backing store for DetectedPoints; only this class changes it, and it is cleared on each
        /// navigation and after each detection call that returns a result.
        /// </summary>
        private readonly ObservableCollection<IPointMarkerViewModel> _detectedPoints = new ObservableCollection<IPointMarkerViewModel>();

        /// <summary>
        /// Set when a timer tick fails and stops all later image updates until OnNavigatedTo resets
        /// it.
        /// </summary>
        private bool _loopErrorOccurred;

        private IRegionNavigationJournal? _journal;
        /// <summary>
        /// Null outside a navigated visit; DetectCalibrationBar throws if it is still null.
        /// </summary>
        private ICalibrationBarDetectionService? _calibrationService;
        private string? _calibrationId;

        /// <summary>
        /// One-shot request, consumed by the next tick that actually receives images.
        /// </summary>
        private bool _isSaveVisibleImagesRequested;

        public CalibrationBarCheckPageViewModel(
            IMediator mediator,
            IDialogService dialogService,
            IUiUpdateTimer uiTimer,
            ICameraControlViewModel cameraControlViewModel,
            IDeviceControlViewModel deviceControlViewModel,
            IApiCommandAvailabilityService apiCommandAvailabilityService,
            IDebugImagesStorageService visibleImagesStorageService)
        {
            CameraControlViewModel = cameraControlViewModel ?? throw new ArgumentNullException(nameof(cameraControlViewModel));
            CameraControlViewModel.IsAoiSelectionVisible = false;
            CameraControlViewModel.IsIndependentShutterAvailable = true;

            DeviceControlViewModel = deviceControlViewModel ?? throw new ArgumentNullException(nameof(deviceControlViewModel));
            DeviceControlViewModel.IsSynchronizationControlAvailable = true;

            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _apiCommandAvailabilityService = apiCommandAvailabilityService;
            _visibleImagesStorageService = visibleImagesStorageService;

            // Both commands can run only while IsActivated is true; ObservesProperty re-evaluates
            // CanExecute whenever that property changes. OK goes back through the journal captured
            // in OnNavigatedTo.
            OkCommand = new DelegateCommand(() => { _journal?.GoBack(); }, () => IsActivated).ObservesProperty(() => IsActivated);
            DetectCalibrationBarCommand = new DelegateCommand(DetectCalibrationBar, () => IsActivated).ObservesProperty(() => IsActivated);

            DetectedPoints = new ReadOnlyObservableCollection<IPointMarkerViewModel>(_detectedPoints);

            // Starts from the dialog service's current state; the notification handler below keeps
            // it in sync after that.
            IsCanvasHidden = dialogService.IsDialogOpen;

            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(ntx =>
            {
                IsCanvasHidden = ntx.AnyModalDialogOpen;
            });
            // The timer holds this handler only weakly, so subscribing does not keep the view
            // model alive.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
        }

        public ICameraControlViewModel CameraControlViewModel { get; }
        public IDeviceControlViewModel DeviceControlViewModel { get; }

        /// <summary>
        /// Builds a new array on every access, with the camera first and then the device, and is
        /// used for both activation and deactivation.
        /// </summary>
        private IReadOnlyList<IActivatableViewModel> ActivatableViewModels => new IActivatableViewModel[] { CameraControlViewModel, DeviceControlViewModel };

        public bool IsCanvasHidden { get; private set; }

        private bool IsActivated { get; set; }

        public bool HasErrors => !string.IsNullOrWhiteSpace(ErrorMessage);

        public string ErrorMessage { get; private set; } = default!;

        public ReadOnlyObservableCollection<IPointMarkerViewModel> DetectedPoints { get; }
        public ICommand DetectCalibrationBarCommand { get; }
        public ICommand OkCommand { get; }
        public string WorldUnit { get; private set; } = default!;
        public double LineSpacing { get; set; }
        public CalibrationBarTypeDto CalibrationBarType { get; set; }
        public double CalibrationBarDiameterOrThickness { get; set; }
        public IList<CameraDetectionStatsViewModel>? CameraStatsVms { get; private set; }
        public IImageCanvasView ImageCanvas { get; private set; } = default!;

        /// <summary>
        /// Only sets a flag; the save happens on the next tick that gets images.
        /// </summary>
        public void RequestSaveVisibleImages() => _isSaveVisibleImagesRequested = true;

        public void SetCanvas(IImageCanvasView imageCanvas)
            => ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));

        /// <summary>
        /// The canvas and parameter checks come before the try block, so their exceptions leave
        /// this async void method instead of being shown in a dialog.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The lock is held until the method returns, across every await, so setup cannot
            // interleave with OnNavigatedFrom or another page's navigation.
            using var navigationLock = await navigationContext.GetGlobalNavigationLock().LockAsync().ConfigureAwait(true);

            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }
            var cameraParametersDto = NavigationPropertyNames.GetCalibrationParameters(navigationContext.Parameters);
            _calibrationId = cameraParametersDto.CalibrationId;
            if (_calibrationId == null)
                throw new InvalidOperationException("Calibration ID must be specified.");
            if (cameraParametersDto.Is3D)
                throw new NotSupportedException("Calibration bar detection is supported only in 2D.");

            // Clears results, errors and the image-loop failure left over from a previous visit.
            CameraStatsVms = null;
            _loopErrorOccurred = false;
            ErrorMessage = string.Empty;
            _detectedPoints.Clear();
            _journal = navigationContext.NavigationService.Journal;

            // Stays blocked for the whole visit; only the finally block of OnNavigatedFrom allows
            // API commands again.
            _apiCommandAvailabilityService.BlockApiCommands();

            try
            {
                // The progress dialog is disposed when preparation finishes or throws.
                using (_dialogService.ShowProgressDialog(Strings.StartingCameras))
                {
                    await _mediator.Send(new PrepareLightAndCamerasForDetection2D(_calibrationId)).ConfigureAwait(true);
                }

                // Calibration service is NOT wrapped in disposable because prior to this, there should be at least an attempt to detect bar - in kernel, calibration service of the same calibration id exist.
                // If a Bar Detection was called, this calibration service will be replaced by result of that request = by another calibration service (these Commands returns calibration service as their result).
                // In that case, we won't need the previously created calibration service.
                _calibrationService = await _mediator.Send(new CreateCalibrationBarDetectionService(_calibrationId)).ConfigureAwait(true);


                // Activation happens only after the hardware is prepared and the detection service
                // exists.
                await ActivatableViewModels.ActivateAllAsync().ConfigureAwait(true);

                var calibInfoDto = await _mediator
                    .Send(new GetCameraCalibrationFileInfo2D(_calibrationId, false, false)).ConfigureAwait(true);

                var cameraInfos = calibInfoDto.GetCameraInfos();
                CameraControlViewModel.SetAvailableCameras(cameraInfos);

                // Gives the canvas one image slot per current camera AoI, sized to it. This
                // depends on SetAvailableCameras having just run.
                ImageCanvas.InitializeImages(CameraControlViewModel.CurrentCameraAoIs.Select(aoi => aoi.Size).ToArray(), false);

                var calibrationSettings = await _mediator
                    .Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);

                // Seeds the user-editable bar parameters from the global settings on each visit,
                // so earlier edits are replaced.
                WorldUnit = calibInfoDto.UnitName;
                LineSpacing = calibrationSettings.CalibrationBarDetectionSettings.LineSpacing;
                CalibrationBarDiameterOrThickness = calibrationSettings.CalibrationBarDetectionSettings.BarDiameterOrThickness;
            }
            catch (Exception ex)
            {
                await Log.DialogTaskExceptionAsync(ex, _dialogService).ConfigureAwait(true);
            }
            finally
            {
                // Set even when setup failed, so the OK command and the image loop still become
                // available. Detection will throw if the service was never created.
                IsActivated = true;
            }
        }

        /// <summary>
        /// Prism reuses this single instance for every navigation to the page.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public async void OnNavigatedFrom(NavigationContext navigationContext)
        {
            using var navigationLock = await navigationContext.GetGlobalNavigationLock().LockAsync().ConfigureAwait(true);

            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            // Cleared first so that timer ticks and both commands stop before the hardware is torn
            // down.
            IsActivated = false;
            _calibrationService = null;
            _calibrationId = null;

            try
            {
                // Child view models are deactivated before the lights and cameras are released.
                await ActivatableViewModels.DeactivateAllAsync().ConfigureAwait(true);

                await _mediator.Send(new ReleaseLightAndCamerasAfterDetection()).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await Log.DialogTaskExceptionAsync(ex, _dialogService).ConfigureAwait(true);
            }
            finally
            {
                // Runs even if the release fails, so the canvas is always emptied and API commands
                // are always allowed again.
                CameraControlViewModel.Cleanup();
                ImageCanvas.InitializeImages(Array.Empty<Size2I>(), false);
                ImageCanvas.ResetToolbarToDefault();

                _apiCommandAvailabilityService.AllowApiCommands();
            }
        }

        private void DetectCalibrationBar()
        {
            if (_calibrationService == null)
                throw new InvalidOperationException("Calibration service must be initialized.");

            // Built from the current, possibly user-edited, property values; the last argument is
            // passed as null.
            var barDto = new CalibrationBarDto(CalibrationBarType, LineSpacing, CalibrationBarDiameterOrThickness, null);
            CalibrationBarDetectionResultDto detectionResult;
            try
            {
                // Runs synchronously on the UI thread. If it throws, the error is shown with the
                // detection-failed message, and the previous points, stats and error message stay
                // as they were.
                detectionResult = _calibrationService.TryDetectExt(barDto);
            }
            catch (Exception ex)
            {
                Log.DialogTaskException(ex, _dialogService, Calibration.Resources.Strings.CalibrationBarDetectionFailed);
                return;
            }
            _detectedPoints.Clear();

            if (detectionResult.IsValid)
            {
                // One stats view model per camera, holding that camera's detected point count; the
                // list order matches cameraIndex below.
                CameraStatsVms = detectionResult.DetectedBars
                    .Select(detectedBars => new CameraDetectionStatsViewModel(detectedBars.DetectedPoints.Count)).ToList();
                for (var cameraIndex = 0; cameraIndex < detectionResult.DetectedBars.Count; cameraIndex++)
                {
                    var detectedBar = detectionResult.DetectedBars[cameraIndex];
                    for (var pointIndex = 0; pointIndex < detectedBar.DetectedPoints.Count; pointIndex++)
                    {
                        var point = detectedBar.DetectedPoints[pointIndex];
                        // OrdinalIndices is read at the same index as DetectedPoints. For example,
                        // a spacing of 5 and an ordinal of -3 give -15, which is labelled "-15.0".
                        var worldCoord = LineSpacing * detectedBar.OrdinalIndices[pointIndex];
                        // The camera index is the bar's position in DetectedBars.
                        var cppx = new CameraPointPx(cameraIndex, point);
                        _detectedPoints.Add(new GridPointViewModel(cppx, $"{worldCoord:F1}"));
                    }
                }
                ErrorMessage = string.Empty;
            }
            else
            {
                CameraStatsVms = null;
                // Maps the failure reason to a localized message, and two of the messages embed
                // LastStatusCode. None gives an empty message, so HasErrors is false. An unlisted
                // reason throws NotSupportedException, which nothing in this method catches.
                ErrorMessage = detectionResult.ReasonOfFailure switch
                {
                    DetectionFailureReason.None => string.Empty,
                    DetectionFailureReason.ImagesNotProvided => Calibration.Resources.Strings.BarDetectionFailedNoImage,
                    DetectionFailureReason.FailedToDetectCentralLine => string.Format(Calibration.Resources.Strings.BarDetectionFailedNoCentralLine, detectionResult.LastStatusCode),
                    DetectionFailureReason.FailedToDetectAnyPoints => string.Format(Calibration.Resources.Strings.BarDetectionFailedNoPoints, detectionResult.LastStatusCode),
                    DetectionFailureReason.TooFewPointsDetected => Calibration.Resources.Strings.BarDetectionFailedTooFewPoints,
                    _ => throw new NotSupportedException(nameof(detectionResult.ReasonOfFailure)),
                };
            }
        }


        /// <summary>
        /// Does nothing while the page is inactive, after an earlier loop failure, or before a
        /// canvas is set.
        /// </summary>
        private async void UiTimerOnTick(object? sender, UiUpdateTimerEventArgs eventArgs)
        {
            if (!IsActivated || _loopErrorOccurred || ImageCanvas == null)
                return;

            // The deferral is disposed only when the method ends, after all awaits have completed.
            using var deferral = eventArgs.GetDeferral();
            try
            {
                // The image set is disposed at the end of the handler, after the canvas update and
                // any save have finished with it.
                using var images = await _mediator
                    .Send(new GetLastCameraImages(true)).ConfigureAwait(true);

                // A null result skips this tick without counting as an error.
                if (images == null)
                    return;

                var imageBs = images.Select(img => img.Image).ToArray();
                ImageCanvas.UpdateImages(imageBs);
                // The flag is cleared before the save is awaited, so a request is consumed once
                // even if saving fails.
                if (_isSaveVisibleImagesRequested)
                {
                    _isSaveVisibleImagesRequested = false;
                    await _visibleImagesStorageService.SaveImagesAsync(imageBs);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failed save, is published and logged, and it stops the
                // loop until the next visit.
                EventNotifier.Publish(new UiUpdateErrorNotification($"{Strings.UpdateImagesFailed} {ex.Message}"));
                Log.Error("Update images failed.", ex);
                _loopErrorOccurred = true;
            }
        }
    }
}
