/*
 * Holds the 3D scene state for one measurement method's probes. It builds one visual view model
 * per reference probe, keeps a shared bounding box and grid lines in step with them, and moves the
 * camera through the OffsetCamera and ZoomExtents events. MethodId and Is3D must be set before
 * OnActivateAsync runs; activation loads the coordinate mapper, vector options and reference
 * probes through the mediator and subscribes to notifications, and OnDeactivateAsync undoes all of
 * it. While activated, each UI timer tick calls the derived class's RefreshMeasuredModels under an
 * async lock, which feeds tracked positions in through UpdateTrackedPositions. Visual-property
 * notifications re-read the reference probes and call RefreshCurrentModels, and focus, scale and
 * zoom changes feed into the same camera and bounding-box logic.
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
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Notifications;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Graph3D.ViewModels.Probes;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Mvvm;
using Privenex.WpfUtils.Tasks;
using HelixHelper.Extensions;
using HelixHelper.Tools;
using HelixHelper.ViewModels;
using GalriNor.Common;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Calibration.Stereo3D;
using MediatR;
using Nito.AsyncEx;
using Nito.Mvvm;
using Prism.Commands;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.ProbeServices;
using WpfCanvas.Overlays.Markers.ViewModels.Extensions;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace MideNia.Common.Graph3D.ViewModels;

/// <summary>
/// The backing probe collection is private, so derived classes change the probe set through
/// SetReferenceModels, ClearModels, UpdateReferenceProbes, UpdateTrackedPositions and
/// UpdateTextures, and supply image AoI sizes and the two refresh routines.
/// </summary>
public abstract class Graph3dPanelViewModelBase : IGraph3dPanelViewModelBase, INotifyPropertyChanged
{
    /// <summary>
    /// Every service argument is required; a null one throws ArgumentNullException before any other
    /// state is set up.
    /// </summary>
    protected Graph3dPanelViewModelBase(IDialogService dialogService, IMediator mediator,
        IUiUpdateTimer uiTimer, IExtremeLineLayoutService extremeLineLs, IRodLineLayoutService rodLineLs,
        ICrackProbeLayoutService crackProbeLs, ITorsionLineLayoutService torsionLineLs,
        IRosetteProbeLayoutService rosetteProbeLs) {
        _extremeLineLs = extremeLineLs ?? throw new ArgumentNullException(nameof(extremeLineLs));
        _rodLineLs = rodLineLs ?? throw new ArgumentNullException(nameof(rodLineLs));
        _crackProbeLs = crackProbeLs ?? throw new ArgumentNullException(nameof(crackProbeLs));
        _torsionLineLs = torsionLineLs ?? throw new ArgumentNullException(nameof(torsionLineLs));
        _rosetteProbeLs = rosetteProbeLs ?? throw new ArgumentNullException(nameof(rosetteProbeLs));
        
        DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        Mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        
        AvailableScaleFactors = [1, 2, 5, 10, 20, 50, 100];
        // This goes through the setter: _selectedScaleFactor is still 0, so
        // SetSelectedScaleFactorAsync runs and stores 1 once it holds the lock. No probes are
        // loaded yet, so no refresh follows.
        SelectedScaleFactor = AvailableScaleFactors[0];
        GridLines = GridLinesVisual3dVm.CreateDefault();
        // Wraps _probes, so the view sees every Add and Clear made by this class.
        Probes = new ReadOnlyObservableCollection<IProbeVisual3dVm>(_probes);
        // Toggles the shown state of the probe whose id matches FocusedProbeId. Nothing happens
        // when no probe is focused or the id matches no loaded probe.
        ShowHideFocusedProbeCommand = new DelegateCommand(delegate {
            var model = FocusedProbe;
            if (model is null) {
                return;
            }
            model.IsShown = !model.IsShown;
        });

        // The weak event manager holds this handler weakly, so subscribing to the timer does not
        // by itself keep the view model alive.
        WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(
            uiTimer, nameof(uiTimer.Tick), UiTimerOnTick);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    
    protected IDialogService DialogService { get; }

    protected IMediator Mediator { get; }
    
    /// <summary>
    /// Set in OnActivateAsync only for 3D methods and reset to null in OnDeactivateAsync; it stays
    /// null for 2D methods.
    /// </summary>
    protected IStereoCameraAccessor? StereoCameraAccessor {
        get => _stereoCameraAccessor;
        private set {
            if (Equals(_stereoCameraAccessor, value)) {
                return;
            }
            _stereoCameraAccessor = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Read from GetMeasurementStatus on activation, then updated by each MeasurementNotification.
    /// </summary>
    protected bool IsMeasurementRunning {
        get => _isMeasurementRunning;
        private set {
            if (_isMeasurementRunning == value) {
                return;
            }
            _isMeasurementRunning = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    ///     If true, the camera will be reset to default on the next activation
    /// </summary>
    protected bool IsCameraResetRequired {
        get => _isCameraResetRequired;
        set {
            if (_isCameraResetRequired == value) {
                return;
            }
            _isCameraResetRequired = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Set by the timer tick while IsSuspended is true. The IsSuspended setter consumes it on
    /// resume by starting one RefreshCurrentModels.
    /// </summary>
    protected bool IsRefreshPendingWhileSuspended {
        get => _isRefreshPendingWhileSuspended;
        set {
            if (_isRefreshPendingWhileSuspended == value) {
                return;
            }
            _isRefreshPendingWhileSuspended = value;
            OnPropertyChanged();
        }
    }

    public ICommand ShowHideFocusedProbeCommand { get; }
    
    public bool HasRodLines {
        get => _hasRodLines;
        private set {
            if (_hasRodLines == value) {
                return;
            }
            _hasRodLines = value;
            OnPropertyChanged();
        }
    }
    
    public bool HasDicAreas {
        get => _hasDicAreas;
        private set {
            if (_hasDicAreas == value) {
                return;
            }
            _hasDicAreas = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True when at least one loaded probe is not a rod line. SetReferenceModels computes it by
    /// comparing the probe count with the rod line count.
    /// </summary>
    public bool HasScaleApplicableProbes {
        get => _hasScaleApplicableProbes;
        private set {
            if (_hasScaleApplicableProbes == value) {
                return;
            }
            _hasScaleApplicableProbes = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Set by UpdateFocusAndZoom. It is true only while the focused probe exists and reports a
    /// bounding box.
    /// </summary>
    public bool HasRotationPoint {
        get => _hasRotationPoint;
        private set {
            if (_hasRotationPoint == value) {
                return;
            }
            _hasRotationPoint = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Centre of the focused probe's bounding box. It keeps its last value when focus is lost or
    /// the probe has no bounds.
    /// </summary>
    public Point3D RotationPoint {
        get => _rotationPoint;
        private set {
            if (Point3D.Equals(_rotationPoint, value)) {
                return;
            }
            _rotationPoint = value;
            OnPropertyChanged();
        }
    }

    public IReadOnlyList<int> AvailableScaleFactors { get; }

    /// <summary>
    /// The backing field is not written here. SetSelectedScaleFactorAsync stores it after taking
    /// the refresh lock, while both change notifications are raised at once.
    /// </summary>
    public int SelectedScaleFactor {
        get => _selectedScaleFactor;
        set {
            if (_selectedScaleFactor == value) {
                return;
            }
            
            SetSelectedScaleFactorAsync(value).WithLogger(Log, DialogService);
            
            OnPropertyChanged(nameof(IsScalingActive));
            OnPropertyChanged();
        }
    }

    public bool IsScalingActive => SelectedScaleFactor > 1;

    /// <summary>
    /// Sets the selected scale factor and reloads the probes if necessary.
    /// </summary>
    /// <param name="value">New scale factor.</param>
    private async Task SetSelectedScaleFactorAsync(int value) {
        // This is the same lock the timer tick takes, so a scale change and RefreshMeasuredModels
        // never run interleaved.
        using var _ = await _modelRefreshAsyncLock.LockAsync();
        
        // The global box only grows through Union. Lowering the scale, for example from 10 to 2,
        // empties it so the next UpdateGridLines rebuilds it from the smaller extents. Raising the
        // scale keeps the box.
        if (value < _selectedScaleFactor) {
            _globalBoundingBox = Rect3D.Empty;
        }
        
        _selectedScaleFactor = value;
        
        // A reload happens only when probes exist and the last update came from tracked data; the
        // reference update path takes no scale factor. Requesting a camera reset first makes the
        // next UpdateFocusAndZoom zoom to the rescaled extents.
        if (_probes.Any() && !_hasReferenceModels) {
            IsCameraResetRequired = true;
            await RefreshCurrentModels().ConfigureAwait(true);
        }
    }

    /// <summary>
    /// New DIC area view models receive the mode through CreateProbeVms; this loop pushes a change
    /// to the ones already loaded.
    /// </summary>
    public DicAreaVisual3dDisplayMode DicAreaDisplayMode {
        get => _dicAreaDisplayMode;
        set {
            if (_dicAreaDisplayMode == value) {
                return;
            }

            _dicAreaDisplayMode = value;
            OnPropertyChanged();

            foreach (var model in Probes.OfType<DicAreaVisual3dVm>()) {
                model.SetDisplayMode(value);
            }
        }
    }

    public IReadOnlyCollection<GridLinesVisual3dVm> GridLines { get; }

    public event EventHandler<OffsetCameraEventArgs>? OffsetCamera;
    public event EventHandler<ZoomExtentsEventArgs>? ZoomExtents;
    
    public ReadOnlyObservableCollection<IProbeVisual3dVm> Probes { get; }

    /// <summary>
    /// SingleOrDefault throws if two loaded probes share the focused id, and returns null when none
    /// matches.
    /// </summary>
    private IProbeVisual3dVm? FocusedProbe =>
        Probes.SingleOrDefault(item => item.Id == FocusedProbeId);

    /// <summary>
    /// Any change of focus requests a camera reset. If the view is loaded, UpdateFocusAndZoom then
    /// zooms to the new probe, or to the whole model when focus is cleared to an empty id.
    /// </summary>
    public string FocusedProbeId {
        get => _focusedProbeId;
        set {
            if (string.Equals(_focusedProbeId, value, StringComparison.Ordinal)) {
                return;
            }

            _focusedProbeId = value;
            
            OnPropertyChanged(nameof(FocusedProbe));
            OnPropertyChanged(nameof(IsProbeFocused));
            OnPropertyChanged(nameof(FocusedProbeId));

            IsCameraResetRequired = true;

            if (IsProbeFocused) {
                // The shown state is copied from the newly focused probe. FocusedProbe is null while
                // its id is not among the loaded probes; probes are loaded shown.
                IsFocusedProbeShown = FocusedProbe?.IsShown ?? true;
            }

            UpdateFocusAndZoom();
        }
    }

    public bool IsProbeFocused => !string.IsNullOrEmpty(FocusedProbeId);
    
    public bool IsFocusedProbeShown {
        get => _isFocusedProbeShown;
        set {
            if (_isFocusedProbeShown == value) {
                return;
            }
            _isFocusedProbeShown = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Once assigned, entry 0 is FocusableProbeIdViewModel.Empty. The remaining entries follow the
    /// order of ReferenceProbesDto.GetAll with one probe type filtered out, and
    /// UpdateReferenceProbes depends on that order.
    /// </summary>
    public FocusableProbeIdViewModel[] FocusableProbeIds {
        get => _focusableProbeIds;
        private set {
            if (Equals(_focusableProbeIds, value)) {
                return;
            }
            _focusableProbeIds = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// This must be set before OnActivateAsync. It keys every mediator request and is used to
    /// filter MethodVectorOptionsChanged.
    /// </summary>
    public string? MethodId {
        get => _methodId;
        set {
            if (string.Equals(_methodId, value, StringComparison.Ordinal)) {
                return;
            }
            _methodId = value;
            OnPropertyChanged();
        }
    }

    public bool Is3D {
        get => _is3D;
        set {
            if (_is3D == value) {
                return;
            }
            _is3D = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// This only gates the timer tick; the activation work itself happens in OnActivateAsync.
    /// </summary>
    public bool IsActivated {
        get => _isActivated;
        set {
            if (_isActivated == value) {
                return;
            }

            _isActivated = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Resuming starts the refresh that a tick skipped while suspended. The refresh is not awaited,
    /// and the pending flag is cleared at once.
    /// </summary>
    public bool IsSuspended {
        get => _isSuspended;
        set {
            if (_isSuspended == value) {
                return;
            }

            _isSuspended = value;
            OnPropertyChanged();

            if (!value && IsRefreshPendingWhileSuspended) {
                NotifyTask.Create(RefreshCurrentModels).WithLogger(Log);
                IsRefreshPendingWhileSuspended = false;
            }
        }
    }

    /// <summary>
    /// Camera events are raised only while this is true. Otherwise IsCameraResetRequired stays set
    /// until a later UpdateFocusAndZoom finds the view loaded.
    /// </summary>
    public bool IsViewLoaded {
        get => _isViewLoaded;
        set {
            if (_isViewLoaded == value) {
                return;
            }

            _isViewLoaded = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// A null coordinates mapper ends activation early, leaving no subscriptions and no probes.
    /// </summary>
    public virtual async Task OnActivateAsync() {
        _coordinatesMapper = await Mediator.Send(
            new GetCurrentCoordinatesMapper(MethodId), default).ConfigureAwait(true);
        if (_coordinatesMapper is null) {
            return;
        }

        if (MethodId is null) {
            throw new InvalidOperationException("Logic error - method ID must be assigned.");
        }

        // The Is3D flag must already agree with the mapper; a mismatch throws before anything is
        // loaded or subscribed.
        if (_coordinatesMapper.Is3D != Is3D) {
            throw new InvalidOperationException("Logic error - the coordinate mapper does not match the associated method.");
        }
        
        _vectorOptions = await Mediator.Send(new GetMethodVectorOptions(MethodId), default).ConfigureAwait(true);
        
        // Load stereo calibration if it is a 3D method
        if (Is3D) {
            StereoCameraAccessor = await Mediator
                .Send(new CreateStereoCameraAccessorForMethod(MethodId!)).ConfigureAwait(true);
        }
        
        foreach (var model in GridLines) {
            model.SetUnitName(_coordinatesMapper.UnitName);
        }
        
        // Because this subscription comes before the awaits below, notifications published during
        // them already update the running and paused flags.
        EventNotifier.SubscribeUi<MeasurementNotification>(OnMeasurementNotification);
        
        var measurementStatus = await Mediator.Send(new GetMeasurementStatus(MethodId), default).ConfigureAwait(true);
        IsMeasurementRunning = measurementStatus.IsRunning;
        _isMeasurementPaused = measurementStatus.Type == MeasurementStatusType.Paused;
        
        // SetReferenceModels throws if any probes are still present, so a previous activation must
        // have been deactivated first.
        await SetReferenceModels().ConfigureAwait(true);
        
        // Activation clears any earlier loop error, which re-enables the timer refresh.
        _loopErrorOccurred = false;
        IsRefreshPendingWhileSuspended = false;
        // These handlers pair DTOs with probe view models by position, so they are subscribed only
        // after SetReferenceModels has filled Probes.
        EventNotifier.SubscribeUi<DicAreaVisualPropertiesChanged>(OnDicAreaVisualPropertiesChangedWithLogger);
        EventNotifier.SubscribeUi<RodLineVisualPropertiesChanged>(OnRodLineVisualPropertiesChangedWithLogger);
        EventNotifier.SubscribeUi<ExtremeLineVisualPropertiesChanged>(OnExtremeLineVisualPropertiesChangedWithLogger);
        EventNotifier.SubscribeUi<BendLineVisualPropertiesChanged>(OnBendLineVisualPropertiesChangedWithLogger);
        EventNotifier.SubscribeUi<NetProbeVisualPropertiesChanged>(OnNetProbeVisualPropertiesChangedWithLogger);
        EventNotifier.SubscribeUi<MethodVectorOptionsChanged>(OnMethodVectorOptionsChangedWithLogger);
    }

    /// <summary>
    /// Reverses OnActivateAsync. ClearModels runs before the scale factor is reset, so
    /// SetSelectedScaleFactorAsync finds no probes and starts no refresh.
    /// </summary>
    public virtual Task OnDeactivateAsync() {
        EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
        EventNotifier.Unsubscribe<DicAreaVisualPropertiesChanged>(OnDicAreaVisualPropertiesChangedWithLogger);
        EventNotifier.Unsubscribe<RodLineVisualPropertiesChanged>(OnRodLineVisualPropertiesChangedWithLogger);
        EventNotifier.Unsubscribe<ExtremeLineVisualPropertiesChanged>(OnExtremeLineVisualPropertiesChangedWithLogger);
        EventNotifier.Unsubscribe<BendLineVisualPropertiesChanged>(OnBendLineVisualPropertiesChangedWithLogger);
        EventNotifier.Unsubscribe<NetProbeVisualPropertiesChanged>(OnNetProbeVisualPropertiesChangedWithLogger);
        EventNotifier.Unsubscribe<MethodVectorOptionsChanged>(OnMethodVectorOptionsChangedWithLogger);

        GridLines.Clear();
        ClearModels();
        _hasReferenceModels = false;
        HasRodLines = false;
        HasDicAreas = false;
        HasScaleApplicableProbes = false;
        HasRotationPoint = false;
        SelectedScaleFactor = AvailableScaleFactors[0];
        _globalBoundingBox = Rect3D.Empty;
        // The field is written directly, bypassing the setter, so clearing focus here raises no
        // notifications and fires no camera events.
        _focusedProbeId = string.Empty;
        // Only the empty entry remains until the next SetReferenceModels.
        FocusableProbeIds = [FocusableProbeIdViewModel.Empty];
        IsCameraResetRequired = false;
        _coordinatesMapper = null;
        StereoCameraAccessor = null;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Grid lines receive every call, but probes receive the zoom only when it changed by at least
    /// 1e-6.
    /// </summary>
    public void SetCameraDirection(Vector3D cameraDirection, double? cameraFov, Matrix3D mvpMatrix) {
        foreach (var model in GridLines) {
            model.SetCameraDirection(cameraDirection, mvpMatrix);
        }

        // Zoom model scale is proportional to the camera direction vector length
        double currentZoom = cameraDirection.Length;
        // Zoom is the direction length scaled by the field of view relative to 45 degrees. A
        // length of 200 at 60 degrees gives 200 × 60 / 45 ≈ 266.7; without a field of view it
        // stays 200.
        if (cameraFov is not null) {
            currentZoom *= cameraFov.Value / 45.0;
        }
        if (Math.Abs(_currentZoomValue - currentZoom) < 1e-6) {
            return;
        }
        foreach (var model in _probes) {
            model.SetCurrentZoom(currentZoom);
        }
        // The stored value is also pushed to probes that SetReferenceModels creates later.
        _currentZoomValue = currentZoom;
    }
        
    private void OnMeasurementNotification(MeasurementNotification ntx) {
        OnMeasurementNotificationAsync(ntx).WithLogger(Log);
    }
    
    /// <summary>
    /// Derived classes override this to react further. A stopped measurement clears the loop error,
    /// so the timer refresh can resume on the next run.
    /// </summary>
    protected virtual Task OnMeasurementNotificationAsync(MeasurementNotification measurement) {
        IsMeasurementRunning = measurement.IsRunning;
        _isMeasurementPaused = measurement.Status == MeasurementStatusType.Paused;
        
        if (measurement.IsStopped) {
            _loopErrorOccurred = false;
        }

        return Task.CompletedTask;
    }

    private async void UiTimerOnTick(object? sender, UiUpdateTimerEventArgs eventArgs) {
        // Ticks are ignored when the panel is not activated, the measurement is paused, or an
        // earlier refresh failed.
        if (!IsActivated || _isMeasurementPaused || _loopErrorOccurred) {
            return;
        }
        
        // A suspended panel only records that a refresh is owed and does no work.
        if (IsSuspended) {
            IsRefreshPendingWhileSuspended = true;
            return;
        }

        // The deferral is held until the handler finishes, including the awaited refresh.
        using var _ = eventArgs.GetDeferral();
        // Shares the lock with SetSelectedScaleFactorAsync, so a tick waits for a running rescale
        // and the other way round.
        using var lockStatement = await _modelRefreshAsyncLock.LockAsync().ConfigureAwait(true);

        // A failure is reported through the notifier and the log, then sets _loopErrorOccurred.
        // That stops later ticks until a measurement stop or a new activation clears it, and the
        // exception does not escape this async void handler.
        try {
            await RefreshMeasuredModels().ConfigureAwait(true);
        } catch (Exception e) {
            EventNotifier.Publish(new UiUpdateErrorNotification(Strings.FailedToUpdate3DModels + " " + e.Message));
            Log.Error("Failed to update 3D models.", e);
            _loopErrorOccurred = true;
        }
    }

    /// <summary>
    ///     Populates the <see cref="Probes" /> collection using the
    ///     reference probes.
    /// </summary>
    /// <param name="referenceProbes">
    ///     Reference probes to be used for constructing the visual 3D probe
    ///     view models. If not specified, the method loads them using <see cref="Mediator" />.
    /// </param>
    protected async Task SetReferenceModels(ReferenceProbesDto? referenceProbes = null) {
        // Precondition: the probe collection must be empty, so ClearModels must run between two
        // calls.
        if (_probes.Count > 0) {
            throw new InvalidOperationException("Logic error - the reference models are already set. They need to be cleared first.");
        }
        
        if (referenceProbes is null) {
            referenceProbes = await Mediator.Send(new GetMethodReferenceProbes(MethodId), default).ConfigureAwait(true);
        }
        
        if (referenceProbes is null) {
            throw new InvalidOperationException("Logic error - failed to retrieve reference probes associated with the method.");
        }
        
        // Image AoI sizes come from the derived class and are used only by DIC area view models.
        var imageSizes = await GetImageAoISizes();
        
        var probeVms = CreateProbeVms(referenceProbes, _coordinatesMapper, imageSizes, _dicAreaDisplayMode, _extremeLineLs, _rodLineLs, _crackProbeLs, _torsionLineLs, _rosetteProbeLs);

        foreach (var probeVm in probeVms) _probes.Add(probeVm);
        // Probes of type ReferenceValsaBexoolProbeDto are not offered for focus. For example, five
        // probes of which one is excluded give a five-entry array: the empty entry plus four.
        var trackableProbeIds = referenceProbes.GetAll().Where(item => item is not ReferenceValsaBexoolProbeDto)
            .Select(item => new FocusableProbeIdViewModel(item.Id, item.DisplayName)).ToArray();
        
        FocusableProbeIds = [FocusableProbeIdViewModel.Empty, ..trackableProbeIds];

        // Focus probe id may have been set before this probes been initialized
        if (FocusableProbeIds.All(item => item.Id != FocusedProbeId)) {
            FocusedProbeId = string.Empty;
        }

        HasRodLines = referenceProbes.RodLines.Count > 0;
        HasDicAreas = referenceProbes.DicAreas.Count > 0;
        // Three rod lines and two points give 5 > 3, so scaling applies. Three rod lines alone
        // give 3 > 3, which is false.
        HasScaleApplicableProbes = _probes.Count > referenceProbes.RodLines.Count;
        
        // Apply current zoom
        if (_currentZoomValue > 0) {
            foreach (var probeVm in _probes) {
                probeVm.SetCurrentZoom(_currentZoomValue);
            }
        }

        // A fresh probe set starts a new bounding box. The camera reset makes the next
        // UpdateFocusAndZoom zoom to fit once the view is loaded.
        _globalBoundingBox = Rect3D.Empty;
        IsCameraResetRequired = true;
    }

    /// <summary>
    /// Only the probe view models are removed; the bounding box, focus list and flags are left as
    /// they are.
    /// </summary>
    protected void ClearModels() {
        _probes.Clear();
    }

    /// <summary>
    ///     Creates a list of 3D probe view models from the specified DTO object.
    /// </summary>
    /// <param name="referenceProbes">Reference probe DTOs.</param>
    /// <param name="coordinatesMapper">Coordinates mapper.</param>
    /// <param name="imageSizes">Image AoI sizes for DIC areas.</param>
    /// <param name="dicAreaDisplayMode">DIC area display mode.</param>
    /// <param name="extremeLineLs">Extreme line layout service.</param>
    /// <param name="rodLineLs">Rod line layout service.</param>
    /// <param name="crackProbeLs">Crack probe layout service.</param>
    /// <param name="torsionLineLs">Torsion line layout service.</param>
    /// <param name="rosetteProbeLs">Rosette probe layout service.</param>
    private static List<IProbeVisual3dVm> CreateProbeVms(ReferenceProbesDto referenceProbes,
        IDisplayCoordinatesMapper coordinatesMapper, IReadOnlyList<Size2I> imageSizes,
        DicAreaVisual3dDisplayMode dicAreaDisplayMode, IExtremeLineLayoutService extremeLineLs,
        IRodLineLayoutService rodLineLs, ICrackProbeLayoutService crackProbeLs,
        ITorsionLineLayoutService torsionLineLs, IRosetteProbeLayoutService rosetteProbeLs) {

        // View models are added one probe type at a time in a fixed order, and within a type in
        // DTO list order. The visual-property handlers rely on this order to pair DTOs and view
        // models by index.
        if (referenceProbes is null) {
            throw new ArgumentNullException(nameof(referenceProbes));
        }

        var visualModels = new List<IProbeVisual3dVm>();

        foreach (var probeDto in referenceProbes.Points) {
            var model = new PointProbeVisual3dVm(probeDto, coordinatesMapper);
            visualModels.Add(model);
        }

        foreach (var probeDto in referenceProbes.AnchorPoints) {
            var model = new AnchorPointProbeVisual3dVm(probeDto, coordinatesMapper);
            visualModels.Add(model);
        }

        foreach (var probeDto in referenceProbes.Lines) {
            var model = new LineProbeVisual3dVm(probeDto, coordinatesMapper);
            visualModels.Add(model);
        }

        foreach (var probeDto in referenceProbes.BendLines) {
            // Bend, extreme, rod, net and DIC area view models all share the static ColorScale.
            var model = new BendLineProbeVisual3dVm(probeDto, ColorScale, coordinatesMapper);
            visualModels.Add(model);
        }

        foreach (var probeDto in referenceProbes.ExtremeLines) {
            var model = new ExtremeLineProbeVisual3dVm(probeDto, ColorScale, coordinatesMapper, extremeLineLs);
            visualModels.Add(model);
        }

        foreach (var probeDto in referenceProbes.RodLines) {
            var model = new RodLineProbeVisual3dVm(probeDto, ColorScale, coordinatesMapper, rodLineLs);
            visualModels.Add(model);
        }

        foreach (var probeDto in referenceProbes.TransLines) {
            var model = new TransLineProbeVisual3dVm(probeDto, coordinatesMapper);
            visualModels.Add(model);
        }

        // Each net gets a fresh ExtremeLineColorConfig, used only to read OtherL0SegmentsColor.
        foreach (var probeDto in referenceProbes.Nets) {
            var lsColorConfig = new ExtremeLineColorConfig();
            var model = new NetProbeVisual3dVm(probeDto, ColorScale, coordinatesMapper, lsColorConfig.OtherL0SegmentsColor);
            visualModels.Add(model);
        }

        foreach (var probeDto in referenceProbes.Rosettes) {
            var model = new RosetteProbeVisual3dVm(probeDto, coordinatesMapper, rosetteProbeLs);
            visualModels.Add(model);
        }

        foreach (var probeDto in referenceProbes.DicAreas) {
            var model = new DicAreaVisual3dVm(probeDto, ColorScale, coordinatesMapper, imageSizes, dicAreaDisplayMode);
            visualModels.Add(model);
        }

        foreach (var probeDto in referenceProbes.CrackProbes) {
            var model = new CrackProbeVisual3dVm(probeDto, coordinatesMapper, crackProbeLs);
            visualModels.Add(model);
        }
        
        foreach (var probeDto in referenceProbes.TorsionLines) {
            var model = new TorsionLineProbeVisual3dVm(probeDto, coordinatesMapper, torsionLineLs);
            visualModels.Add(model);
        }

        return visualModels;
    }
    
    /// <summary>
    /// A single TextureMaterialCache is built from the images and handed to every DIC area view
    /// model.
    /// </summary>
    protected void UpdateTextures(IReadOnlyList<ImageB> images) {
        var material = new TextureMaterialCache(images);
        foreach (var model in Probes.OfType<DicAreaVisual3dVm>()) {
            model.UpdateTextures(material);
        }
    }

    /// <summary>
    /// Updates the existing view models in place rather than rebuilding them, so SetReferenceModels
    /// must already have run for the same probe set.
    /// </summary>
    protected async Task UpdateReferenceProbes(ReferenceProbesDto? referenceProbes = null) {
        if (referenceProbes is null) {
            referenceProbes = await Mediator.Send(new GetMethodReferenceProbes(MethodId), default).ConfigureAwait(true);
        }
        
        if (referenceProbes is null) {
            throw new InvalidOperationException("Logic error - failed to retrieve reference probes associated with the method.");
        }

        // Name i is written to slot i + 1, skipping the empty entry. This holds only if GetAll
        // yields the same probes in the same order as when the list was built; more names than
        // slots throws IndexOutOfRangeException.
        var names = referenceProbes.GetAll().Where(item => item is not ReferenceValsaBexoolProbeDto)
            .Select(item => item.DisplayName).ToArray();
        for (int i = 0; i < names.Length; i++) {
            FocusableProbeIds[i + 1].DisplayName = names[i];
        }

        UpdateReferencePositionsFrom(referenceProbes.Points);
        UpdateReferencePositionsFrom(referenceProbes.AnchorPoints);
        UpdateReferencePositionsFrom(referenceProbes.Lines);
        UpdateReferencePositionsFrom(referenceProbes.BendLines);
        UpdateReferencePositionsFrom(referenceProbes.ExtremeLines);
        UpdateReferencePositionsFrom(referenceProbes.RodLines);
        UpdateReferencePositionsFrom(referenceProbes.TransLines);
        UpdateReferencePositionsFrom(referenceProbes.Nets);
        UpdateReferencePositionsFrom(referenceProbes.Rosettes);
        UpdateReferencePositionsFrom(referenceProbes.DicAreas);
        UpdateReferencePositionsFrom(referenceProbes.CrackProbes);
        UpdateReferencePositionsFrom(referenceProbes.TorsionLines);
        
        // Reference positions replace any earlier tracked ones, so UpdateGridLines rebuilds the
        // box from scratch.
        _globalBoundingBox = Rect3D.Empty;
        
        UpdateGridLines();
        UpdateFocusAndZoom();
        // Marks the current geometry as reference positions, which makes
        // SetSelectedScaleFactorAsync skip its reload.
        _hasReferenceModels = true;
    }
    
    /// <summary>
    /// Pairs each DTO by id with a view model implementing the matching reference interface. First
    /// throws InvalidOperationException when no such view model exists.
    /// </summary>
    private void UpdateReferencePositionsFrom<T>(IReadOnlyList<T> referenceProbes)
        where T : ReferenceProbeDto {

        if (referenceProbes is null) {
            throw new ArgumentNullException(nameof(referenceProbes));
        }

        foreach (var referenceProbe in referenceProbes) {
            _probes.OfType<IReferenceProbeVisual3dVm<T>>()
                .First(model => referenceProbe.Id == model.Id).UpdateFrom(referenceProbe);
        }
    }

    /// <summary>
    /// Tracked updates pass the scale factor and vector options. Unlike the reference path, they do
    /// not reset the bounding box, so it keeps growing across frames until something empties it.
    /// </summary>
    protected void UpdateTrackedPositions(TrackedProbesDto probes) {
        if (probes is null) {
            throw new ArgumentNullException(nameof(probes));
        }
        
        UpdateTrackedPositionsFrom(probes.Points);
        UpdateTrackedPositionsFrom(probes.AnchorPoints);
        UpdateTrackedPositionsFrom(probes.Lines);
        UpdateTrackedPositionsFrom(probes.BendLines);
        UpdateTrackedPositionsFrom(probes.ExtremeLines);
        UpdateTrackedPositionsFrom(probes.RodLines);
        UpdateTrackedPositionsFrom(probes.TransLines);
        UpdateTrackedPositionsFrom(probes.Nets);
        UpdateTrackedPositionsFrom(probes.Rosettes);
        UpdateTrackedPositionsFrom(probes.DicAreas);
        UpdateTrackedPositionsFrom(probes.CrackProbes);
        UpdateTrackedPositionsFrom(probes.TorsionLines);

        UpdateGridLines();
        UpdateFocusAndZoom();
        // Clearing the reference flag lets a later scale change trigger RefreshCurrentModels.
        _hasReferenceModels = false;
    }
    
    /// <summary>
    /// Same id pairing as the reference path; First throws when a tracked DTO has no matching view
    /// model.
    /// </summary>
    private void UpdateTrackedPositionsFrom<T>(IReadOnlyList<T> trackedProbes) 
        where T : TrackedProbeDto {

        if (trackedProbes is null) {
            throw new ArgumentNullException(nameof(trackedProbes));
        }

        foreach (var trackedProbe in trackedProbes) {
            _probes.OfType<ITrackedProbeVisual3dVm<T>>()
                .First(model => trackedProbe.Id == model.Id)
                .UpdateFrom(trackedProbe, SelectedScaleFactor, _vectorOptions);
        }
    }

    /// <summary>
    /// Probes without a bounding box are skipped. Union mutates the field in place, so the shared
    /// box only grows, and an empty box stays empty until one probe reports bounds. The grid is
    /// then laid out from this box and Media3dExtensions.ZeroPoint.
    /// </summary>
    private void UpdateGridLines() {
        foreach (var model in Probes) {
            if (model.GetBoundingBox() is { } bounds) {
                _globalBoundingBox.Union(bounds);
            }
        }

        GridLines.Update(_globalBoundingBox, Media3dExtensions.ZeroPoint);
    }

    /// <summary>
    /// Called after focus changes and after every reference or tracked update, so the rotation
    /// point follows a moving focused probe.
    /// </summary>
    private void UpdateFocusAndZoom() {
        // Calculate focus point and zoom extents for the focused probe
        IProbeVisual3dVm? model = Probes.SingleOrDefault(item => item.Id == FocusedProbeId);
        Rect3D? bounds = model?.GetBoundingBox();
        
        HasRotationPoint = bounds is not null;
        Point3D initialRotationPoint = RotationPoint;
        if (bounds is not null) {
            // The rotation point is the box centre. X = 0, SizeX = 4, Y = 10, SizeY = 2, Z = -5,
            // SizeZ = 10 gives (2, 11, 0).
            RotationPoint = new Point3D(
                bounds.Value.X + bounds.Value.SizeX * 0.5,
                bounds.Value.Y + bounds.Value.SizeY * 0.5,
                bounds.Value.Z + bounds.Value.SizeZ * 0.5);

            // The delta is measured from the previous rotation point, so the camera shifts by the
            // distance the probe's centre moved since the last call.
            var rotationPointDelta = RotationPoint - initialRotationPoint;
            if (!IsCameraResetRequired && IsViewLoaded) {
                // Set new rotation point without zoom or rotation change
                OffsetCamera?.Invoke(this, new OffsetCameraEventArgs(rotationPointDelta));
            }
        }

        if (IsCameraResetRequired && IsViewLoaded) {
            // Zoom to fit probe or whole model if no probe found
            if (model is null || bounds is not null) {
                ZoomExtents?.Invoke(this, new ZoomExtentsEventArgs(bounds));
                // The flag is cleared only after the zoom is sent, so a reset requested while the
                // view is unloaded happens on a later call once it is loaded.
                IsCameraResetRequired = false;
            }
        }
    }

    /// <summary>
    /// The notification's contents are not used; any change re-reads all reference probes.
    /// </summary>
    private void OnDicAreaVisualPropertiesChangedWithLogger(DicAreaVisualPropertiesChanged ntx) {
        OnDicAreaVisualPropertiesChangedAsync().WithLogger(Log, DialogService);
    }
    
    private async Task OnDicAreaVisualPropertiesChangedAsync() {
        var referenceProbes = await Mediator.Send(new GetMethodReferenceProbes(MethodId)).ConfigureAwait(true);
        
        if (referenceProbes is null) {
            throw new InvalidOperationException("Logic error - failed to retrieve reference probes associated with the method.");
        }

        // DTOs and view models are paired by index, which relies on CreateProbeVms keeping DTO
        // order. A count mismatch throws instead of pairing them wrongly.
        var dicAreaVms = Probes.OfType<DicAreaVisual3dVm>().ToArray();
        if (referenceProbes.DicAreas.Count != dicAreaVms.Length) {
            throw new InvalidOperationException($"Expected exactly {dicAreaVms.Length} item(s), got {referenceProbes.DicAreas.Count}.");
        }
        
        for (int i = 0; i < referenceProbes.DicAreas.Count; i++) {
            var dicAreaVm = dicAreaVms[i];
            var dicAreaDto = referenceProbes.DicAreas[i];
            dicAreaVm.SetColorScale(dicAreaDto, ColorScale);
            dicAreaVm.SetScaleRangeParameters(dicAreaDto);
            // Contours get steps + 1 levels only for a discrete scale with contours enabled, so 10
            // steps give 11; otherwise 0. Wireframe edges get the mesh points, or null when the
            // wireframe is off.
            dicAreaVm.ReinitializeContours(dicAreaDto.ShowContours && dicAreaDto.ColorScaleType == DicAreaColorScaleTypeDto.Discrete 
                ? dicAreaDto.DiscreteColorScaleSteps + 1
                : 0);
            dicAreaVm.ReinitializeEdges(dicAreaDto.ShowWireframe ? dicAreaDto.MeshPoints : null);                            
        }

        // The derived class's refresh redraws the models with the new settings.
        await RefreshCurrentModels().ConfigureAwait(true);
    }

    private void OnRodLineVisualPropertiesChangedWithLogger(RodLineVisualPropertiesChanged ntx) {
        OnRodLineVisualPropertiesChangedAsync().WithLogger(Log, DialogService);
    }
    
    private async Task OnRodLineVisualPropertiesChangedAsync() {
        var referenceProbes = await Mediator.Send(new GetMethodReferenceProbes(MethodId)).ConfigureAwait(true);
        
        if (referenceProbes is null) {
            throw new InvalidOperationException("Logic error - failed to retrieve reference probes associated with the method.");
        }
        
        // Same index pairing as for DIC areas, updating only the segment value distribution.
        var rodLineVms = Probes.OfType<RodLineProbeVisual3dVm>().ToArray();
        if (referenceProbes.RodLines.Count != rodLineVms.Length) {
            throw new InvalidOperationException($"Expected exactly {rodLineVms.Length} item(s), got {referenceProbes.RodLines.Count}.");
        }
        
        for (int i = 0; i < referenceProbes.RodLines.Count; i++) {
            rodLineVms[i].SetSegmentValueDistributionParameters(referenceProbes.RodLines[i]);
        }
        
        await RefreshCurrentModels().ConfigureAwait(true);
    }
    
    private void OnExtremeLineVisualPropertiesChangedWithLogger(ExtremeLineVisualPropertiesChanged ntx) {
        OnExtremeLineVisualPropertiesChangedAsync().WithLogger(Log, DialogService);
    }

    private async Task OnExtremeLineVisualPropertiesChangedAsync() {
        var referenceProbes = await Mediator.Send(new GetMethodReferenceProbes(MethodId)).ConfigureAwait(true);
        
        if (referenceProbes is null) {
            throw new InvalidOperationException("Logic error - failed to retrieve reference probes associated with the method.");
        }

        // Same index pairing, updating only the segment value distribution of extreme lines.
        var extremeLineVms = Probes.OfType<ExtremeLineProbeVisual3dVm>().ToArray();
        if (referenceProbes.ExtremeLines.Count != extremeLineVms.Length) {
            throw new InvalidOperationException($"Expected exactly {extremeLineVms.Length} item(s), got {referenceProbes.ExtremeLines.Count}.");
        }
        
        for (int i = 0; i < referenceProbes.ExtremeLines.Count; i++) {
            extremeLineVms[i].SetSegmentValueDistributionParameters(referenceProbes.ExtremeLines[i]);
        }
        
        await RefreshCurrentModels().ConfigureAwait(true);
    }
    
    private void OnBendLineVisualPropertiesChangedWithLogger(BendLineVisualPropertiesChanged ntx) {
        OnBendLineVisualPropertiesChangedAsync().WithLogger(Log, DialogService);
    }

    private async Task OnBendLineVisualPropertiesChangedAsync() {
        var referenceProbes = await Mediator.Send(new GetMethodReferenceProbes(MethodId)).ConfigureAwait(true);
        
        if (referenceProbes is null) {
            throw new InvalidOperationException("Logic error - failed to retrieve reference probes associated with the method.");
        }

        // Same index pairing, updating only the segment value distribution of bend lines.
        var bendLineVms = Probes.OfType<BendLineProbeVisual3dVm>().ToArray();
        if (referenceProbes.BendLines.Count != bendLineVms.Length) {
            throw new InvalidOperationException($"Expected exactly {bendLineVms.Length} item(s), got {referenceProbes.BendLines.Count}.");
        }
        
        for (int i = 0; i < referenceProbes.BendLines.Count; i++) {
            bendLineVms[i].SetSegmentValueDistributionParameters(referenceProbes.BendLines[i]);
        }
        
        await RefreshCurrentModels().ConfigureAwait(true);
    }
    
    private void OnNetProbeVisualPropertiesChangedWithLogger(NetProbeVisualPropertiesChanged ntx) {
        OnNetProbeVisualPropertiesChangedAsync().WithLogger(Log, DialogService);
    }

    private async Task OnNetProbeVisualPropertiesChangedAsync() {
        var referenceProbes = await Mediator.Send(new GetMethodReferenceProbes(MethodId)).ConfigureAwait(true);
        
        if (referenceProbes is null) {
            throw new InvalidOperationException("Logic error - failed to retrieve reference probes associated with the method.");
        }

        // Same index pairing, updating only the edge value distribution of nets.
        var netVms = Probes.OfType<NetProbeVisual3dVm>().ToArray();
        if (referenceProbes.Nets.Count != netVms.Length) {
            throw new InvalidOperationException($"Expected exactly {netVms.Length} item(s), got {referenceProbes.Nets.Count}.");
        }
        
        for (int i = 0; i < referenceProbes.Nets.Count; i++) {
            netVms[i].SetEdgeValueDistributionParameters(referenceProbes.Nets[i]);
        }
        
        await RefreshCurrentModels().ConfigureAwait(true);
    }
    
    private void OnMethodVectorOptionsChangedWithLogger(MethodVectorOptionsChanged ntx) {
        // Notifications for other methods are ignored. The new options are stored even with no
        // probes loaded and are used by the next tracked update.
        if (ntx.MethodId != MethodId) {
            return;
        }
        
        _vectorOptions = ntx.VectorOptions;
        if (_probes.Count > 0) {
            RefreshCurrentModels().WithLogger(Log, DialogService);
        }
    }

    /// <summary>
    /// Supplied by the derived class; the list is passed to every DIC area view model.
    /// </summary>
    protected abstract Task<IReadOnlyList<Size2I>> GetImageAoISizes();

    /// <summary>
    /// Within this class it is called only from the timer tick, while the refresh lock is held.
    /// </summary>
    protected abstract Task RefreshMeasuredModels();
    /// <summary>
    /// Called after scale changes, visual-property and vector-option notifications, and on resume
    /// from suspension.
    /// </summary>
    protected abstract Task RefreshCurrentModels();

    private readonly IExtremeLineLayoutService _extremeLineLs;
    private readonly IRodLineLayoutService _rodLineLs;
    private readonly ICrackProbeLayoutService _crackProbeLs;
    private readonly ITorsionLineLayoutService _torsionLineLs;
    private readonly IRosetteProbeLayoutService _rosetteProbeLs;
    private readonly ObservableCollection<IProbeVisual3dVm> _probes = new ObservableCollection<IProbeVisual3dVm>();
    /// <summary>
    /// Serializes timer-driven refreshes with scale-factor changes.
    /// </summary>
    private readonly AsyncLock _modelRefreshAsyncLock = new AsyncLock();
    /// <summary>
    /// Null between deactivation and the next successful activation.
    /// </summary>
    private IDisplayCoordinatesMapper? _coordinatesMapper;
    private DicAreaVisual3dDisplayMode _dicAreaDisplayMode;
    private MethodVectorOptionsDto? _vectorOptions;
    private bool _isMeasurementPaused;
    private bool _isSuspended;
    private bool _loopErrorOccurred;
    private bool _hasReferenceModels;
    /// <summary>
    /// Accumulated union of all probe bounds; Rect3D.Empty means nothing has been accumulated yet.
    /// </summary>
    private Rect3D _globalBoundingBox;
    /// <summary>
    /// 0 until SetCameraDirection first reports a zoom.
    /// </summary>
    private double _currentZoomValue;
    private int _selectedScaleFactor;
    private IStereoCameraAccessor? _stereoCameraAccessor;
    private bool _isMeasurementRunning;
    private bool _isCameraResetRequired;
    private bool _isRefreshPendingWhileSuspended;
    private bool _hasRodLines;
    private bool _hasDicAreas;
    private bool _hasScaleApplicableProbes;
    private bool _hasRotationPoint;
    private Point3D _rotationPoint;
    private bool _isFocusedProbeShown;
    /// <summary>
    /// Null until SetReferenceModels or OnDeactivateAsync assigns it.
    /// </summary>
    private FocusableProbeIdViewModel[] _focusableProbeIds = null!;
    private string? _methodId;
    private bool _is3D;
    private bool _isActivated;
    private bool _isViewLoaded;
    private string _focusedProbeId = string.Empty;
    
    /// <summary>
    /// Five colours running from blue through cyan, green and yellow to red, shared by every
    /// coloured probe view model.
    /// </summary>
    private static readonly Color[] ColorScale = [
        Color.FromRgb(0, 0, 255), Color.FromRgb(0, 255, 255), Color.FromRgb(0, 255, 0),
        Color.FromRgb(255, 255, 0), Color.FromRgb(255, 0, 0)
    ];
    protected static readonly ILogger Log = LogManager.GetLogger(typeof(Graph3dPanelViewModelBase));
}
