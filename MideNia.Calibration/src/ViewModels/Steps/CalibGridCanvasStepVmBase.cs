/*
 * A calibration wizard step that shows live camera images on a canvas, with detected calibration
 * grids and coordinate-system overlays drawn on top. The constructor gathers the camera and device
 * control view models that were supplied, so activation and deactivation can start and stop them
 * together. It also subscribes to airspace notifications, which hide the canvas while a modal
 * dialog is open. Activation checks whether the step may run while modifying an existing
 * calibration, activates the children, runs the derived initialization when asked to, and then
 * attaches the UI timer and message-queue handlers, which deactivation removes again. Derived
 * classes push detected data through the Display helpers into private collections that the view
 * sees through read-only wrappers, and they empty them through the Clear hooks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration;
using MediatR;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using ArgumentException = System.ArgumentException;
using ArgumentNullException = System.ArgumentNullException;

namespace MideNia.Calibration.ViewModels.Steps;

public abstract class CalibGridCanvasStepVmBase<T> : StepperWizardPageViewModel<T>, IImageCanvasViewModel
    where T : class, ISharedCalibrationWizardData
{
    #region Construction

    protected CalibGridCanvasStepVmBase(
        ICameraControlViewModel cameraControlViewModel,
        IDeviceControlViewModel deviceControlViewModel,
        StepperWizardSharedDataLocator dataLocator,
        IDialogService dialogService,
        IMediator mediator,
        IUiUpdateTimer uiTimer)
        : base(dataLocator, dialogService, mediator)
    {
        // Null is rejected here because the Tick handler is attached to this timer on every
        // activation.
        UiTimer = uiTimer ?? throw new ArgumentNullException(nameof(uiTimer));

        // Only the child view models that were actually supplied are added, so a null camera or
        // device control is simply skipped when activating and deactivating.
        var activatableViewModels = new List<IActivatableViewModel>();

        CameraControlViewModel = cameraControlViewModel;
        if (CameraControlViewModel is not null)
        {
            // we don't want AOI selection in the camera control for the calibration as this has max size SNR
            // anyway and is rather tricky to implement as it works with 8:9 and not 1:1
            CameraControlViewModel.IsAoiSelectionVisible = false;
            activatableViewModels.Add(CameraControlViewModel);
        }

        DeviceControlViewModel = deviceControlViewModel;
        if (DeviceControlViewModel is not null)
        {
            DeviceControlViewModel.IsSynchronizationControlAvailable = true;

            activatableViewModels.Add(DeviceControlViewModel);
        }

        ActivatableViewModels = activatableViewModels;

        // The view binds to these read-only wrappers, and it sees every change to the private
        // collections that only this class's helpers modify.
        DetectedCalibGrids = new ReadOnlyObservableCollection<ICalibrationGridViewModel>(_detectedCalibGrids);
        DetectedCoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_detectedCoordinateLines);
        OriginalCoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_originalCoordinateLines);

        // This subscription is made once at construction, unlike the message-queue subscription,
        // which is added on each activation and removed on deactivation.
        EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(OnPossibleAirspaceProblemNotification);
    }

    private IUiUpdateTimer UiTimer { get; }

    #endregion

    #region General properties

    public ICameraControlViewModel CameraControlViewModel { get; }
    public IDeviceControlViewModel DeviceControlViewModel { get; }

    private IReadOnlyList<IActivatableViewModel> ActivatableViewModels { get; }

    private readonly ObservableCollection<ICalibrationGridViewModel> _detectedCalibGrids = new();
    public ReadOnlyObservableCollection<ICalibrationGridViewModel> DetectedCalibGrids { get; }

    private readonly ObservableCollection<ICoordinateSystemViewModel> _detectedCoordinateLines = new();
    public ReadOnlyObservableCollection<ICoordinateSystemViewModel> DetectedCoordinateLines { get; }

    private readonly ObservableCollection<ICoordinateSystemViewModel> _originalCoordinateLines = new();
    public ReadOnlyObservableCollection<ICoordinateSystemViewModel> OriginalCoordinateLines { get; }

    /// <summary>
    /// view model acting like a bool flag that can indicate whether the image canvas should be hidden.
    /// </summary>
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

    private bool _isCanvasHidden;

    /// <summary>
    /// bool prop that indicates whether the "original" coordinate lines are available to be shown even if they are hidden due to the grid calib failing.
    /// </summary>
    public bool IsOriginalCoordinateSystemAvailable
    {
        get => _isOriginalCoordinateSystemAvailable;
        private set
        {
            if (_isOriginalCoordinateSystemAvailable == value) return;

            _isOriginalCoordinateSystemAvailable = value;

            OnPropertyChanged();
        }
    }

    private bool _isOriginalCoordinateSystemAvailable;

    public bool IsOriginalCoordinateSystemVisible
    {
        get => _isOriginalCoordinateSystemVisible;
        set
        {
            if (_isOriginalCoordinateSystemVisible == value) return;

            _isOriginalCoordinateSystemVisible = value;

            OnPropertyChanged();
        }
    }

    private bool _isOriginalCoordinateSystemVisible;

    public bool IsModificationOfExisting => SharedData.IsModificationOfExisting;

    #endregion

    #region Protected properties

    protected bool LoopErrorOccurred
    {
        get => _loopErrorOccurred;
        set
        {
            if (_loopErrorOccurred == value) return;
            _loopErrorOccurred = value;
            OnPropertyChanged();
        }
    }

    private bool _loopErrorOccurred;

    protected Size2I[] AoiSizes
    {
        get => _aoiSizes;
        set
        {
            // Arrays use reference equality here, so assigning a new array with the same sizes
            // still raises a property change.
            if (Equals(_aoiSizes, value)) return;
            _aoiSizes = value;
            OnPropertyChanged();
        }
    }

    private Size2I[] _aoiSizes;

    /// <summary>
    /// Original coordinate system lines for dual camera modules
    /// </summary>
    protected IReadOnlyList<CoordinateGridPointsDto> OriginalCoordinateSystems
    {
        get => _originalCoordinateSystems;
        set
        {
            // Comparison is by reference, so assigning a new list with the same content still
            // counts as a change.
            if (Equals(_originalCoordinateSystems, value)) return;
            _originalCoordinateSystems = value;
            OnPropertyChanged();
        }
    }

    private IReadOnlyList<CoordinateGridPointsDto> _originalCoordinateSystems;

    /// <summary>
    /// the coordinate system lines to be shown - OriginalCoordinateSystems but limited for detected cameras for dual cameras calibration
    /// </summary>
    protected abstract IReadOnlyList<CoordinateGridPointsDto> ShownOriginalCoordinateSystems { get; }

    #endregion

    public IImageCanvasView ImageCanvas
    {
        get => _imageCanvas;
        private set
        {
            if (Equals(_imageCanvas, value)) return;
            _imageCanvas = value;
            OnPropertyChanged();
        }
    }

    private IImageCanvasView _imageCanvas;

    public void SetCanvas(IImageCanvasView imageCanvas)
    {
        ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));

        // If the AOI sizes are not known yet, the canvas is stored but its images are not
        // initialized here.
        if (AoiSizes is null) return;
        ImageCanvas.InitializeImages(AoiSizes, false);
    }

    #region Overriden members

    protected override async Task OnActivateAsync(bool initialize)
    {
        // The derived class decides whether the step may run while an existing calibration is
        // being modified, and activating it when it may not is treated as a logic error.
        if (IsModificationOfExisting && !IsAllowedAsModificationOfExisting)
        {
            throw new NotSupportedException("Logic error - this step is not available as a modification of existing calibration.");
        }

        // This resets any error flag left over from an earlier activation, so each activation
        // starts clean.
        LoopErrorOccurred = false;

        try
        {
            // ConfigureAwait(true) resumes on the UI thread, which matters because the steps below
            // set bound properties and collections.
            await ActivatableViewModels.ActivateAllAsync().ConfigureAwait(true);

            if (initialize)
            {
                await InitializeAsync().ConfigureAwait(true);

                if (CameraControlViewModel is not null)
                {
                    var availableCameras = await GetSelectedCameraInfo().ConfigureAwait(true);

                    CameraControlViewModel.SetAvailableCameras(availableCameras);

                    // The thermal range control is shown if at least one selected camera is
                    // non-trackable.
                    CameraControlViewModel.IsThermalRangeAdjustmentVisible = availableCameras.Any(info => info.IsCameraNonTrackable);
                }

                // The original lines are filled only by RefreshOriginalCoordinateSystemsIfAny, so
                // this is true only if that ran with non-null entries before this point, for
                // example during InitializeAsync.
                IsOriginalCoordinateSystemAvailable = _originalCoordinateLines.Count > 0;
                IsOriginalCoordinateSystemVisible = true;
            }
        }
        finally
        {
            // These handlers are attached in the finally block, so even a failed activation or
            // initialization leaves them in place for OnDeactivateAsync to remove. The weak event
            // manager keeps the timer from holding this view model alive.
            EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(UiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
            OnPropertyChanged(nameof(IsModificationOfExisting));
        }
    }

    protected override bool IsResetAoiRequired => true;

    /// <summary>
    /// This is implemented by derivees depending on the calibration need - single, dual or stereo.
    /// </summary>
    protected abstract bool IsAllowedAsModificationOfExisting { get; }

    protected abstract Task InitializeAsync();

    protected override async Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
    {
        // A null result and an empty result both throw. Otherwise the IDs are flattened and
        // de-duplicated: infos yielding "a","b" and "b","c" give "a","b","c".
        var selectedCameraInfo = await GetSelectedCameraInfo().ConfigureAwait(true) ?? throw new InvalidOperationException("CameraIds must be specified.");

        if (selectedCameraInfo.Count == 0) throw new InvalidOperationException("At least one camera pair must be selected.");

        return selectedCameraInfo
            .SelectMany(o => o.GetCameraIds())
            .Distinct()
            .ToList();
    }

    protected abstract Task<IReadOnlyList<ICameraInfo>> GetSelectedCameraInfo();

    protected override async Task OnDeactivateAsync(bool commit)
    {
        try
        {
            await ActivatableViewModels.DeactivateAllAsync().ConfigureAwait(true);
        }
        finally
        {
            // The removal sits in the finally block, so the timer and message-queue handlers are
            // detached even if a child view model fails to deactivate.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(UiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
            EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
        }
    }

    protected abstract void UiTimerOnTick(object sender, UiUpdateTimerEventArgs args);

    private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification notification)
    {
        // Dismissing the message queue clears the loop error flag.
        LoopErrorOccurred = false;
    }

    private void OnPossibleAirspaceProblemNotification(PossibleAirspaceProblemNotification ntx)
    {
        // The canvas is hidden while any modal dialog is open, and shown again when the
        // notification reports none.
        IsCanvasHidden = ntx.AnyModalDialogOpen;
    }
    #endregion

    #region Utils

    protected void DisplayDetectedCalibrationGrids(IReadOnlyList<DetectedGridDto> detectedGrids)
    {
        // The index i becomes the camera index of every point. Null entries are skipped but still
        // use up an index, so [grid, null, grid] draws on cameras 0 and 2.
        for (var i = 0; i < detectedGrids.Count; i++)
        {
            var gridItem = detectedGrids[i];

            if (gridItem is not null)
            {
                var points = gridItem.GridPoints.Select(p => new CameraPointPx(i, p, default(WorldMappingResult))).ToList();
                // Each optional axis point becomes null when CoordInfo or that point is missing.
                CameraPointPx? pt0 = gridItem.CoordInfo?.ImagePt0Px is not null ? new CameraPointPx(i, gridItem.CoordInfo.ImagePt0Px, default(WorldMappingResult)) : null;
                CameraPointPx? ptX = gridItem.CoordInfo?.ImagePtXPx is not null ? new CameraPointPx(i, gridItem.CoordInfo.ImagePtXPx, default(WorldMappingResult)) : null;
                // The Y point is a nullable value, so it is tested with HasValue rather than a
                // null check.
                CameraPointPx? ptY = gridItem.CoordInfo?.ImagePtYPx.HasValue == true ? new CameraPointPx(i, gridItem.CoordInfo.ImagePtYPx.Value, default(WorldMappingResult)) : null;

                var vm = new CalibrationGridViewModel(points, gridItem.GridPositions, pt0, ptX, ptY);

                _detectedCalibGrids.Add(vm);
            }
        }
    }

    protected void DisplayDetectedCoordinateSystems(IReadOnlyList<CoordinateGridPointsDto> coordInfos)
    {
        DisplayCoordinateSystems(coordInfos, _detectedCoordinateLines);
    }

    protected void RefreshOriginalCoordinateSystemsIfAny()
    {
        // If no original systems were set, the existing lines are left untouched rather than
        // cleared.
        if (OriginalCoordinateSystems is null) return;

        // The lines are cleared first so that repeated refreshes do not add duplicate overlays.
        _originalCoordinateLines.Clear();

        // The derived class chooses which subset is shown, for example only the systems of the
        // detected cameras.
        DisplayCoordinateSystems(ShownOriginalCoordinateSystems, _originalCoordinateLines);
    }

    /// <summary>
    /// This uses the same list-index-to-camera-index mapping as the grids, and the Y axis is
    /// optional.
    /// </summary>
    private static void DisplayCoordinateSystems(IReadOnlyList<CoordinateGridPointsDto> coordInfos, ICollection<ICoordinateSystemViewModel> overlay)
    {
        for (var i = 0; i < coordInfos.Count; i++)
        {
            var item = coordInfos[i];

            if (item is not null)
            {
                overlay.Add(new CoordinateSystemViewModel
                {
                    Pt0 = new CameraPointPx(i, item.ImagePt0Px, default(WorldMappingResult)),
                    PtX = new CameraPointPx(i, item.ImagePtXPx, default(WorldMappingResult)),
                    PtY = item.ImagePtYPx.HasValue ? new CameraPointPx(i, item.ImagePtYPx.Value, default(WorldMappingResult)) : null
                });
            }
        }
    }

    /// <summary>
    /// In the base class this only clears the transient collections, and overrides may clear more.
    /// </summary>
    protected virtual void ClearAllDetectedGridInfo()
    {
        ClearTransientGridInfo();
    }

    /// <summary>
    /// The original coordinate lines are deliberately left alone here; they are reset by Cleanup
    /// and RefreshOriginalCoordinateSystemsIfAny.
    /// </summary>
    protected virtual void ClearTransientGridInfo()
    {
        _detectedCalibGrids.Clear();
        _detectedCoordinateLines.Clear();
    }

    #endregion

    public override void Cleanup()
    {
        // This goes through the virtual hook, so the extra state that derived classes clear is
        // reset as well.
        ClearAllDetectedGridInfo();
        CameraControlViewModel?.Cleanup();
        OriginalCoordinateSystems = null;
        _originalCoordinateLines.Clear();
        IsOriginalCoordinateSystemAvailable = false;
        IsOriginalCoordinateSystemVisible = false;
    }
}
