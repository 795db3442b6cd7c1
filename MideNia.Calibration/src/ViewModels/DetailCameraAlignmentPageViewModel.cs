/*
 * Runs a page that aligns a detail camera against a scene camera in either an automatic or a
 * manual mode, with both modes drawing on one shared image canvas. On navigation in, it prepares
 * lights and cameras through mediator requests, activates the camera and device controls, and
 * hands one alignment service to both mode view models. Each UI timer tick pushes the latest
 * camera images to the canvas. Saving writes the active mode's computed calibrations under a name
 * the user confirms. SetCanvas must be called before any navigation, and the IsActivated flag
 * gates the commands and the image loop.
 */
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using MideNia.Common.Navigation;
using MideNia.Common.Services;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels
{
    public class DetailCameraAlignmentPageViewModel : IDetailCameraAlignmentPageViewModel
    {
        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly IApiCommandAvailabilityService _apiCommandAvailabilityService;
        private readonly IDebugImagesStorageService _visibleImagesStorageService;

        /// <summary>
        /// These collections are owned here but filled by the mode view models: the auto mode
        /// receives the polygon, point-cloud and label collections, and the manual mode receives
        /// the two coordinate-system collections. The page exposes each one only through a
        /// read-only wrapper.
        /// </summary>
        private readonly ObservableCollection<IPolygonMarkerViewModel> _estimatedPolygons = new ObservableCollection<IPolygonMarkerViewModel>();
        private readonly ObservableCollection<IPointCloudViewModel> _sceneFeaturePoints = new ObservableCollection<IPointCloudViewModel>();
        private readonly ObservableCollection<IPointCloudViewModel> _cameraFeaturePoints = new ObservableCollection<IPointCloudViewModel>();
        private readonly ObservableCollection<IPointMarkerViewModel> _scenePointLabels = new ObservableCollection<IPointMarkerViewModel>();
        private readonly ObservableCollection<IPointMarkerViewModel> _detailPointLabel = new ObservableCollection<IPointMarkerViewModel>();
        private readonly ObservableCollection<ICoordinateSystemViewModel> _sceneCoordinateSystems = new ObservableCollection<ICoordinateSystemViewModel>();
        private readonly ObservableCollection<ICoordinateSystemViewModel> _detailCoordinateSystems = new ObservableCollection<ICoordinateSystemViewModel>();

        /// <summary>
        /// Both mode view models are created once and reused across visits. AlignmentModeViewModel
        /// always points at one of them, or is null before the first successful navigation.
        /// </summary>
        private readonly IDetailCameraAlignmentModeViewModel _autoAlignmentModeVm;
        private readonly IDetailCameraAlignmentModeViewModel _manualAlignmentModeVm;

        private IRegionNavigationJournal? _journal;
        private string? _calibrationId;

        private IDetailCameraAlignmentModeViewModel? _alignmentModeViewModel;
        private bool _canEdit = true;
        private bool _isCanvasHidden;
        private bool _isActivated;
        private bool _isSaved;
        /// <summary>
        /// Defaults to true and is set back to true on every navigation away, so each visit starts
        /// by excluding the scene camera.
        /// </summary>
        private bool _excludeSceneCameraFromCalibration = true;
        private string _workingDistanceWithUnitName = string.Empty;
        /// <summary>
        /// Set by the first failed image update. It stops all further ticks until OnNavigatedTo
        /// clears it on the next visit.
        /// </summary>
        private bool _loopErrorOccurred;
        private IImageCanvasView? _imageCanvas;

        /// <summary>
        /// A one-shot request that is consumed by the next tick that actually receives images.
        /// </summary>
        private bool _isSaveVisibleImagesRequested;

        public DetailCameraAlignmentPageViewModel(IMediator mediator, IDialogService dialogService,
            IUiUpdateTimer uiTimer, ICameraControlViewModel cameraControlViewModel, IDeviceControlViewModel deviceControlViewModel,
            IApiCommandAvailabilityService apiCommandAvailabilityService, IDebugImagesStorageService visibleImagesStorageService)
        {
            _mediator = mediator;
            _dialogService = dialogService;
            _apiCommandAvailabilityService = apiCommandAvailabilityService;
            _visibleImagesStorageService = visibleImagesStorageService;

            CameraControlViewModel = cameraControlViewModel;
            CameraControlViewModel.IsAoiSelectionVisible = false;
            CameraControlViewModel.IsIndependentShutterAvailable = true;

            DeviceControlViewModel = deviceControlViewModel;
            DeviceControlViewModel.IsSynchronizationControlAvailable = true;

            _autoAlignmentModeVm = new DetailCameraAutoAlignmentViewModel(_dialogService, _estimatedPolygons, _sceneFeaturePoints,
                _cameraFeaturePoints, _scenePointLabels, _detailPointLabel);
            _manualAlignmentModeVm = new DetailCameraManualAlignmentViewModel(_mediator, _sceneCoordinateSystems, _detailCoordinateSystems);

            // The journal is captured in OnNavigatedTo, so before that this command does nothing.
            // It is enabled only while the page is activated.
            OkCommand = new DelegateCommand(() => _journal?.GoBack(), () => IsActivated)
                .ObservesProperty(() => IsActivated);
            // Failures while saving are logged and shown in a dialog by WithLogger. The command
            // stays disabled until the current mode reports a computed calibration, and it
            // re-evaluates when either observed property changes.
            SaveCommand = new DelegateCommand(() => SaveCalibrationAsync().WithLogger(Log, _dialogService, Strings.FailedToFinalizeDetailCameraAlignment),
                    () => IsActivated && (AlignmentModeViewModel?.CalibrationComputed ?? false))
                .ObservesProperty(() => IsActivated)
                .ObservesProperty(() => AlignmentModeViewModel.CalibrationComputed);

            EstimatedPolygonViewModels = new ReadOnlyObservableCollection<IPolygonMarkerViewModel>(_estimatedPolygons);
            SceneFeaturePointViewModels = new ReadOnlyObservableCollection<IPointCloudViewModel>(_sceneFeaturePoints);
            CameraFeaturePointViewModels = new ReadOnlyObservableCollection<IPointCloudViewModel>(_cameraFeaturePoints);
            ScenePointLabelViewModels = new ReadOnlyObservableCollection<IPointMarkerViewModel>(_scenePointLabels);
            DetailPointLabelViewModels = new ReadOnlyObservableCollection<IPointMarkerViewModel>(_detailPointLabel);
            SceneCoordinateSystems = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_sceneCoordinateSystems);
            DetailCoordinateSystems = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_detailCoordinateSystems);

            // Hides the canvas if a dialog is already open at construction. Afterwards the
            // notification below keeps it in sync with whether any modal dialog is open.
            IsCanvasHidden = dialogService.IsDialogOpen;
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(ntx => IsCanvasHidden = ntx.AnyModalDialogOpen);
            // A weak event subscription, so the timer does not keep this view model alive.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
        }

        public bool IsInAutoAlignmentMode
        {
            // Auto mode is detected by reference identity. While no mode is set this reads false,
            // so assigning false returns early and the mode stays null.
            get => ReferenceEquals(AlignmentModeViewModel, _autoAlignmentModeVm);
            set
            {
                if (IsInAutoAlignmentMode == value)
                    return;

                AlignmentModeViewModel = value ? _autoAlignmentModeVm : _manualAlignmentModeVm;
                // Dragging markers with the mouse is enabled only in manual mode.
                if (ImageCanvas != null)
                    ImageCanvas.CanEditMarkersByMouse = !value;
                OnPropertyChanged();
            }
        }

        public IDetailCameraAlignmentModeViewModel? AlignmentModeViewModel
        {
            get => _alignmentModeViewModel;
            private set
            {
                if (Equals(_alignmentModeViewModel, value))
                    return;

                _alignmentModeViewModel = value;
                OnPropertyChanged();
                // IsInAutoAlignmentMode is derived from this value, so bindings to it must be told
                // it changed too.
                OnPropertyChanged(nameof(IsInAutoAlignmentMode));
            }
        }

        public ICameraControlViewModel CameraControlViewModel { get; }

        public IDeviceControlViewModel DeviceControlViewModel { get; }

        /// <summary>
        /// A new array is built on every read. Activation and deactivation act on these two
        /// controls.
        /// </summary>
        private IReadOnlyList<IActivatableViewModel> ActivatableViewModels => new IActivatableViewModel[]
        {
            CameraControlViewModel, DeviceControlViewModel
        };

        public bool IsCanvasHidden
        {
            get => _isCanvasHidden;
            private set
            {
                if (_isCanvasHidden == value)
                    return;

                _isCanvasHidden = value;
                OnPropertyChanged();
            }
        }

        public bool ExcludeSceneCameraFromCalibration
        {
            get => _excludeSceneCameraFromCalibration;
            set
            {
                if (_excludeSceneCameraFromCalibration == value)
                    return;

                _excludeSceneCameraFromCalibration = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gates OkCommand, SaveCommand and the timer handler. OnNavigatedTo sets it to true in a
        /// finally block, so the page becomes usable even when setup fails.
        /// </summary>
        private bool IsActivated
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

        /// <summary>
        /// Stays false until a save completes. While it is false and a calibration is computed,
        /// leaving the page asks a question first.
        /// </summary>
        private bool IsSaved
        {
            get => _isSaved;
            set
            {
                if (_isSaved == value)
                    return;

                _isSaved = value;
                OnPropertyChanged();
            }
        }

        public string WorkingDistanceWithUnitName
        {
            get => _workingDistanceWithUnitName;
            private set
            {
                // An ordinal comparison, so even a change in letter case raises a notification.
                if (string.Equals(_workingDistanceWithUnitName, value, StringComparison.Ordinal))
                    return;

                _workingDistanceWithUnitName = value;
                OnPropertyChanged();
            }
        }

        public ICommand OkCommand { get; }

        public ICommand SaveCommand { get; }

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

        public ReadOnlyObservableCollection<IPolygonMarkerViewModel> EstimatedPolygonViewModels { get; }

        public ReadOnlyObservableCollection<IPointCloudViewModel> SceneFeaturePointViewModels { get; }

        public ReadOnlyObservableCollection<IPointCloudViewModel> CameraFeaturePointViewModels { get; }

        public ReadOnlyObservableCollection<IPointMarkerViewModel> ScenePointLabelViewModels { get; }

        public ReadOnlyObservableCollection<IPointMarkerViewModel> DetailPointLabelViewModels { get; }

        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> SceneCoordinateSystems { get; }

        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> DetailCoordinateSystems { get; }

        #region Save visible images

        /// <summary>
        /// Does not save anything immediately. The next tick that receives images writes them out
        /// and clears the flag.
        /// </summary>
        public void RequestSaveVisibleImages()
        {
            _isSaveVisibleImagesRequested = true;
        }

        #endregion

        #region Canvas

        /// <summary>
        /// Both navigation handlers throw if no canvas has been set, so the view has to call this
        /// first.
        /// </summary>
        public void SetCanvas(IImageCanvasView imageCanvas)
        {
            ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));
        }

        #endregion

        #region Navigation

        /// <summary>
        /// An async void method, so its exceptions do not reach the navigation caller as a task.
        /// The precondition checks below run before any camera work or API blocking, and if one
        /// fails IsActivated stays false.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The global navigation lock serializes this method with OnNavigatedFrom, so setup and
            // teardown cannot interleave.
            using (await navigationContext.GetGlobalNavigationLock().LockAsync())
            {
                if (ImageCanvas is null)
                    throw new InvalidOperationException("Logic error - image canvas must be initialized.");

                var calibrationParameters = navigationContext.Parameters.GetCalibrationParameters();
                _calibrationId = calibrationParameters.CalibrationId;
                if (_calibrationId is null)
                    throw new InvalidOperationException("Calibration ID must be specified.");

                if (calibrationParameters.Is3D)
                    throw new NotSupportedException("Auto calibration is supported only in 2D.");

                // Clears a previous visit's image error so the timer loop runs again.
                _loopErrorOccurred = false;
                _journal = navigationContext.NavigationService.Journal;

                // API commands stay blocked for the whole visit and are allowed again only in the
                // cleanup of OnNavigatedFrom.
                _apiCommandAvailabilityService.BlockApiCommands();
                try
                {
                    try
                    {
                        // The progress dialog is disposed once preparation finishes, before the
                        // controls are activated.
                        using (_dialogService.ShowProgressDialog(Common.Resources.Strings.StartingCameras))
                        {
                            await _mediator.Send(new PrepareLightAndCamerasForDetection2D(_calibrationId));
                        }

                        await ActivatableViewModels.ActivateAllAsync();

                        var calibrationInfo = await _mediator.Send(
                            new GetCameraCalibrationFileInfo2D(_calibrationId, false, false));
                        var cameraInfos = calibrationInfo.GetCameraInfos();
                        CameraControlViewModel.SetAvailableCameras(cameraInfos);

                        // Creates one canvas image slot per area of interest of the current
                        // cameras, sized to that area's size.
                        ImageCanvas.InitializeImages(CameraControlViewModel
                            .CurrentCameraAoIs
                            .Select(aoi => aoi.Size).ToArray());

                        // One alignment service is created per visit and shared by both modes, so
                        // switching modes works on the same calibration data.
                        var alignmentService = await _mediator.Send(
                            new CreateDetailCameraAlignmentService2D(_calibrationId));

                        await _autoAlignmentModeVm.InitializeAsync(ImageCanvas, alignmentService);
                        await _manualAlignmentModeVm.InitializeAsync(ImageCanvas, alignmentService);

                        // Each visit starts in auto mode. On the first visit this also turns off
                        // mouse editing of markers.
                        IsInAutoAlignmentMode = true;
                        // Builds the column label from the localized distance word and the
                        // service's unit name, for example "Distance [mm]" when the unit name is
                        // mm.
                        WorkingDistanceWithUnitName = Common.Resources.Strings.Distance + " [" + alignmentService.UnitName + "]";
                    }
                    catch (Exception ex)
                    {
                        // The error is only shown to the user. The outer finally still activates
                        // the page, so OK remains available for leaving.
                        await Log.DialogTaskExceptionAsync(ex, _dialogService);
                    }
                }
                finally
                {
                    IsActivated = true;
                }
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public async void OnNavigatedFrom(NavigationContext navigationContext)
        {
            using (await navigationContext.GetGlobalNavigationLock().LockAsync())
            {
                if (ImageCanvas is null)
                    throw new InvalidOperationException("Logic error - image canvas must be initialized.");

                // The page is deactivated first, which immediately stops timer ticks and disables
                // both commands before the hardware is released.
                IsActivated = false;
                IsSaved = false;
                // These resets restore the defaults that the next visit expects.
                ExcludeSceneCameraFromCalibration = true;
                WorkingDistanceWithUnitName = string.Empty;
                _calibrationId = null;

                try
                {
                    await ActivatableViewModels.DeactivateAllAsync();
                    await _mediator.Send(new ReleaseLightAndCamerasAfterDetection());
                }
                catch (Exception ex)
                {
                    await Log.DialogTaskExceptionAsync(ex, _dialogService);
                }
                finally
                {
                    // The cleanup runs even if deactivation or release fails, so the canvas is
                    // emptied, both modes are cleared and API commands are always re-enabled.
                    CameraControlViewModel.Cleanup();
                    ImageCanvas.InitializeImages(Array.Empty<Size2I>());
                    ImageCanvas.ResetToolbarToDefault();
                    _autoAlignmentModeVm.Cleanup();
                    _manualAlignmentModeVm.Cleanup();
                    _apiCommandAvailabilityService.AllowApiCommands();
                }
            }
        }

        public async void ConfirmNavigationRequest(NavigationContext navigationContext,
            Action<bool> continuationCallback)
        {
            // The user is prompted only when a computed calibration has not been saved. The answer
            // only decides whether navigation continues, and nothing is saved here.
            if (AlignmentModeViewModel?.CalibrationComputed is true && !IsSaved)
            {
                var result = await _dialogService.ShowQuestion(Strings.SaveDetailCameraAlignmentCalibration,
                    Strings.SaveDetailCameraAlignmentCalibrationQuestion);
                continuationCallback.Invoke(result.IsAffirmative());
            }
            else
            {
                continuationCallback.Invoke(true);
            }
        }

        #endregion

        /// <summary>
        /// Requires an active visit (a calibration ID) and a selected mode. It runs through
        /// SaveCommand, which already requires a computed calibration.
        /// </summary>
        private async Task SaveCalibrationAsync()
        {
            if (_calibrationId is null)
                throw new InvalidOperationException("CalibrationId must be initialized.");

            if (AlignmentModeViewModel is null)
                throw new InvalidOperationException("AlignmentModeViewModel must be initialized.");

            // The calibrations are captured before the name dialog opens, so they reflect the
            // state at the moment the command was clicked.
            var computedCalibrations = AlignmentModeViewModel
                .GetComputedCalibrations(ExcludeSceneCameraFromCalibration);

            // Existing names are gathered to propose a free default name and are also given to the
            // dialog so it can check the entered name.
            var allCalibrationFileInfos = await _mediator.Send(new GetAllCalibrationFileInfos2D(true, false, false));
            var existingCalibrationNames = allCalibrationFileInfos.Select(r => r.Name).ToList();

            // Tries suffixes starting at 0 and stops at the first one not yet used, ignoring case.
            // For example, with ID cal and existing names cal_0 and CAL_1, the loop proposes
            // cal_2.
            var lastDefaultCalibrationIndex = -1;
            string newDefaultCalibrationName;
            do
            {
                lastDefaultCalibrationIndex++;
                newDefaultCalibrationName = $"{_calibrationId}_{lastDefaultCalibrationIndex}";
            } while (existingCalibrationNames.Contains(newDefaultCalibrationName, StringComparer.OrdinalIgnoreCase));

            var saveCalibrationVm = new SaveDetailCameraAlignmentCalibrationDialogVm(newDefaultCalibrationName, existingCalibrationNames);
            var dialogResult = await _dialogService.ShowCustomDialog(saveCalibrationVm);
            // A cancelled dialog returns without saving and leaves IsSaved false, so leaving the
            // page will still prompt.
            if (dialogResult.IsNegative())
                return;

            var saveCorrectedCalibrationCommand = new SaveCorrectedCalibration(saveCalibrationVm.CalibrationName, computedCalibrations);
            await _mediator.Send(saveCorrectedCalibrationCommand);
            // Set only after the save request completes, so a failure keeps the unsaved prompt in
            // place.
            IsSaved = true;

            // The message is formatted with the calibration ID, not with the name the user chose.
            var message = string.Format(Strings.DetailCameraAlignmentCalibrationSaved, _calibrationId);
            await _dialogService.ShowInfo(Common.Resources.Strings.Info, message);
        }

        #region UI Timer

        /// <summary>
        /// Does nothing while the page is inactive, after an image error, or before a canvas is
        /// set.
        /// </summary>
        private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs eventArgs)
        {
            if (!IsActivated || _loopErrorOccurred || ImageCanvas is null)
                return;

            // The deferral is held for the whole image fetch, canvas update and optional save.
            using (eventArgs.GetDeferral())
            {
                try
                {
                    // The returned images are disposed when this block ends, after the canvas and
                    // the optional save have used them.
                    using var images = await _mediator.Send(new GetLastCameraImages(true));
                    if (images is null)
                        return; // no new camera image(s)

                    // The image array is used both for the canvas and for the optional save, so
                    // both see the same frame set.
                    var imageArray = images.Select(img => img.Image).ToArray();
                    ImageCanvas.UpdateImages(imageArray);

                    if (_isSaveVisibleImagesRequested)
                    {
                        // The flag is cleared before the await, so a new request that arrives
                        // during a slow save is kept for a later tick.
                        _isSaveVisibleImagesRequested = false;
                        await _visibleImagesStorageService.SaveImagesAsync(imageArray);
                    }
                }
                catch (Exception ex)
                {
                    // Publishes the error for the UI and logs it. Setting the flag then stops
                    // further updates until the next visit.
                    EventNotifier.Publish(new UiUpdateErrorNotification(Common.Resources.Strings.UpdateImagesFailed + " " + ex.Message));
                    Log.Error("Update images failed.", ex);
                    _loopErrorOccurred = true;
                }
            }
        }

        #endregion

        #region Logging

        private static readonly ILogger Log = LogManager.GetLogger(typeof(DetailCameraAlignmentPageViewModel));

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
