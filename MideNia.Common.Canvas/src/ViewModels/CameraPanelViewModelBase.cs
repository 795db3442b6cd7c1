/*
 * Base view model for a camera panel that shows a method's images on a canvas and keeps the probes
 * drawn there in step with the domain, which it reaches only through MediatR requests. The
 * constructor builds one shared probes canvas and wires its probe-position and coordinate-system
 * commands. SetCanvas must then attach the view, and MethodId and Is3D must be set before
 * OnActivateAsync runs. Activation loads the coordinate mapper, image setup, detectors and
 * reference probes, then subscribes to domain notifications and canvas events. From then on, user
 * edits on the canvas flow back as add, update or delete requests, and notifications push fresh
 * domain data onto the canvas. OnDeactivateAsync detaches everything and clears per-method state,
 * while derived classes supply images, setup and their own activation steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Canvas.Notifications;
using MideNia.Common.Canvas.Resources;
using MideNia.Common.Canvas.ViewModels.Overlays.Common;
using MideNia.Common.Canvas.ViewModels.Probes;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Measurement.ViewModels;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using MediatR;
using Nito.AsyncEx;
using Prism.Commands;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Interfaces;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.ProbeServices;

namespace MideNia.Common.Canvas.ViewModels;

/// <summary>
/// Derived classes supply AoI sizes, image setup, brief method info, image and measured-probe
/// refreshes, the positions-only flag and their own OnActivate/OnDeactivate steps; the probe and
/// notification handling in between is shared.
/// </summary>
public abstract class CameraPanelViewModelBase : ICameraPanelViewModel
{
    /// <summary>
    /// One logger for all instances; it is handed to WithLogger for the fire-and-forget tasks
    /// started throughout this class.
    /// </summary>
    private static readonly ILogger Log = LogManager.GetLogger(typeof(CameraPanelViewModelBase));

    /// <summary>
    /// Serializes canvas rebuilds. OnSecondaryCamerasShown holds it while reinitializing images,
    /// and OnDeactivateAsync takes it before Cleanup, so cleanup does not interleave with a
    /// paired-camera switch. It is protected so derived refresh code can take it as well.
    /// </summary>
    protected AsyncLock ImageRefreshAsyncLock { get; } = new();

    /// <summary>
    /// The mediator, license manager, probe info provider and dialog service are null-checked. The
    /// layout services and reference probe factory are only forwarded to the canvas view model.
    /// </summary>
    protected CameraPanelViewModelBase(IMediator mediator, ILicenseManager licenseManager, IProbeInfoProvider probeInfoProvider, IDialogService dialogService, IBendLineLayoutService bendLineLs, ITransLineLayoutService transLineLs, ICrackProbeLayoutService crackProbeLs, IExtremeLineLayoutService extremeLineLs, IRodLineLayoutService rodLineLs, ITorsionLineLayoutService torsionLineLs, IDicAreaLayoutService dicAreaLs, IRosetteProbeLayoutService rosetteProbeLs, IReferenceProbeDtoFactory referenceProbeFactory, IProbeIdGeneratorService probeIdGeneratorService)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        _probeInfoProvider = probeInfoProvider ?? throw new ArgumentNullException(nameof(probeInfoProvider));
        // Used only in ProbesCanvasOnProbeRemoved, to release the ID of a probe that is removed
        // while it is still being added.
        _probeIdGeneratorService = probeIdGeneratorService;
        DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

        // We should share 1 instance for all markers in the canvas, to minimize the amount of UI objects.
        ProbesCanvas = new ProbesCanvasViewModel(bendLineLs, transLineLs, crackProbeLs,
            extremeLineLs, rodLineLs, torsionLineLs, dicAreaLs, rosetteProbeLs,
            mediator, referenceProbeFactory);
        // Re-raises only the two canvas properties that this class exposes under the same names,
        // so bindings to SelectedMarkerViewModel and EntryProbeType update when the canvas changes
        // them.
        ProbesCanvas.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName is nameof(SelectedMarkerViewModel) or nameof(EntryProbeType))
            {
                OnPropertyChanged(e.PropertyName!);
            }
        };

        // Replaces the canvas's position command, which the view invokes for a modified probe. A
        // probe still being added (set by ProbesCanvasOnProbeAdded) takes priority over the
        // argument. It gets its shape finalized and is then committed in the background.
        // CanExecute is false while a measurement runs, and ObservesProperty re-evaluates it
        // whenever IsMeasurementRunning changes.
        ProbesCanvas.UpdateProbePositionCommand = new DelegateCommand<IProbeViewModel>(
            probeVm =>
            {
                // Probe that has just been added is moved by the user
                var updatedProbeVm = _addedMarkerVm ?? probeVm!;
                // Finalizing comes before UpdateReferenceProbePositionAsync builds the DTO, so a
                // freshly drawn line, area or ladder already has its initial geometry when it is
                // converted.
                FinalizeProbeMovement(updatedProbeVm);
                // Not awaited: WithLogger takes the task, so the command returns immediately.
                UpdateReferenceProbePositionAsync(updatedProbeVm).WithLogger(Log);
            },
            probeVm => probeVm != null && !IsMeasurementRunning
        ).ObservesProperty(() => IsMeasurementRunning);
        
        // Uses the same gating as the position command. UpdateCoordinateSystemAsync itself throws
        // for 3D methods.
        ProbesCanvas.UpdateCoordinateSystemCommand = new DelegateCommand<ICoordinateSystemViewModel>(
            csVm => UpdateCoordinateSystemAsync(csVm!).WithLogger(Log),
            csVm => csVm != null && !IsMeasurementRunning
        ).ObservesProperty(() => IsMeasurementRunning);

    }
    
    protected IDialogService DialogService { get; }
    
    protected ProbesCanvasViewModel ProbesCanvas { get; }

    /// <summary>
    /// Assigned only in OnActivateAsync for 3D methods and cleared on deactivation; derived classes
    /// can read it.
    /// </summary>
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
    /// True from the canvas's ProbeAdded event until UpdateReferenceProbePositionAsync passes its
    /// initial checks and reaches its finally block, or until deactivation.
    /// </summary>
    private bool IsAddingProbeInProgress => _addedMarkerVm != null;

    /// <summary>
    /// Drives CanExecute of both canvas commands through ObservesProperty. While it is true,
    /// reference-probe updates are refused with a warning.
    /// </summary>
    protected bool IsMeasurementRunning
    {
        get => _isMeasurementRunning;
        private set
        {
            if (_isMeasurementRunning == value) return;
            _isMeasurementRunning = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Setting it requires an attached canvas. When probes can be modified and the first paired
    /// cameras are shown, the value controls CanEditMarkersByMouse. Otherwise it controls only
    /// CanSelectMarkersByMouse. OnActivateAsync and OnMeasurementNotificationAsync set it to true
    /// exactly when the measurement is stopped.
    /// </summary>
    private bool IsProbeInteractivityEnabled
    {
        get => _isProbeInteractivityEnabled;
        set
        {
            if (ImageCanvas == null)
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            
            _isProbeInteractivityEnabled = value;
            OnPropertyChanged();

            if (IsProbeModificationSupported && !ProbesCanvas.AreSecondaryCamerasShown)
            {
                ImageCanvas.CanEditMarkersByMouse = value;
            }
            else
            {
                ImageCanvas.CanSelectMarkersByMouse = value;
            }
        }
    }

    /// <summary>
    /// Whether currently viewed deformed images are being shown. Can only be toggled by the user in <see cref="DeformationCameraPanelViewModel"/>.
    /// </summary>
    public bool AreDeformedImagesShown
    {
        get => _areDeformedImagesShown;
        // Showing deformed images disables coordinate-system unlocking, forces point entry, and
        // recomputes the canvas edit and selection flags. Clearing it re-enables unlocking but
        // leaves EntryProbeType unchanged.
        protected set
        {
            if (_areDeformedImagesShown == value) return;
            _areDeformedImagesShown = value;
            OnPropertyChanged();

            ProbesCanvas.IsCoordinateSystemUnlockAvailable = !value; // Hack for now, we can compare deformed images onto the first one - allow to lock to any of them
            if (value)
            {
                EntryProbeType = ProbeTypeDto.Point; // For more intuitive comparing between reference and deformed images
            }
            RefreshCanvasModificationProperties();
        }
    }

    #region Wrapper Properties to Probes

    /// <summary>
    /// So that the user can click to images to auto-generate point observation measurements.
    /// </summary>
    public ProbeTypeDto EntryProbeType
    {
        // Backed only by the canvas; this class keeps no copy.
        get => ProbesCanvas.EntryProbeType;
        set
        {
            if (EntryProbeType == value) return;
            ProbesCanvas.EntryProbeType = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Null until SetCanvas hands the view to the canvas view model.
    /// </summary>
    public IVideoRecorderCanvasView? ImageCanvas => ProbesCanvas.ImageCanvas;

    #endregion Wrapper Properties to Probes

    /// <summary>
    /// Uses an ordinal comparison, so only an exact change notifies. OnActivateAsync throws when it
    /// is still null.
    /// </summary>
    public string? MethodId
    {
        get => _methodId;
        set
        {
            if (string.Equals(_methodId, value, StringComparison.Ordinal))
                return;

            _methodId = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Whether this instance corresponds to a 3D or 2D method. Set the property before this viewmodel is used.
    /// </summary>
    public bool Is3D
    {
        // OnActivateAsync compares it with the mapper loaded from the domain and throws on a
        // mismatch, so it must match the method before activation.
        get => _is3D;
        set
        {
            if (_is3D == value)
                return;

            _is3D = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Set from outside. The reference-probe, coordinate-system and probe add/remove handlers do
    /// nothing while it is false, and UpdateReferenceProbePositionAsync returns early.
    /// </summary>
    public bool IsActivated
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
    
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Must be called before activation, because OnActivateAsync and most helpers throw when
    /// ImageCanvas is null.
    /// </summary>
    public void SetCanvas(IVideoRecorderCanvasView imageCanvas)
    {
        ProbesCanvas.SetCanvas(imageCanvas);
    }

    public ICommand CopyProbeCommand => ProbesCanvas.CopyProbeCommand;

    /// <summary>
    /// The view must bind to this command to be notified when the user is deleting a marker so
    /// that we can delete the underlying DTO in the domain.
    /// </summary>
    public DelegateCommand<IProbeViewModel> DeleteProbeCommand => ProbesCanvas.DeleteProbeCommand;

    /// <summary>
    /// The view must bind to this command to be notified when the user is modifying a marker so
    /// that we can update the underlying DTO in the domain.
    /// </summary>
    public DelegateCommand<IProbeViewModel> UpdateProbePositionCommand
    {
        // Replacing it drops the constructor's command and its measurement gating.
        // UpdateReferenceProbePositionAsync then consults the new command's CanExecute.
        get => ProbesCanvas.UpdateProbePositionCommand;
        set
        {
            if (Equals(UpdateProbePositionCommand, value))
                return;

            ProbesCanvas.UpdateProbePositionCommand = value;
            OnPropertyChanged();
        }
    }

    public IDisplayCoordinatesMapper? CoordinatesMapper
    {
        get => _coordinatesMapper;
        // Only a non-null mapper is pushed to the canvas, so assigning null on deactivation leaves
        // the canvas holding its last mapper.
        private set
        {
            if (Equals(_coordinatesMapper, value))
                return;

            _coordinatesMapper = value;
            OnPropertyChanged();

            if (CoordinatesMapper != null)
            {
                ProbesCanvas.UpdateCoordinatesMapper(CoordinatesMapper);
            }
        }
    }

    public IProbeViewModel? SelectedMarkerViewModel => ProbesCanvas.SelectedMarkerViewModel;
    public IProbesCanvasViewModel ProbesCanvasViewModel => this.ProbesCanvas;

    /// <summary>
    /// Writes the canvas flag that governs addition as well as deletion.
    /// </summary>
    public bool IsProbeDeletionSupported
    {
        get => ProbesCanvas.IsProbeAdditionOrDeletionSupported;
        set
        {
            if (IsProbeDeletionSupported == value)
                return;

            ProbesCanvas.IsProbeAdditionOrDeletionSupported = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Read by RefreshCanvasModificationProperties, SetReferenceProbesAsync and the interactivity
    /// setter. Changing it does not by itself refresh the canvas.
    /// </summary>
    public bool IsProbeModificationSupported
    {
        get => _isProbeModificationSupported;
        set
        {
            if (_isProbeModificationSupported == value)
                return;

            _isProbeModificationSupported = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The order of steps matters here. The mapper comes first, because camera flags, images and
    /// coordinate systems depend on it. Images are initialized before probes are loaded. The canvas
    /// ProbeAdded, ProbeRemoved and PropertyChanged handlers are attached last, so the initial load
    /// does not run through them.
    /// </summary>
    public async Task OnActivateAsync()
    {
        if (ImageCanvas == null)
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");
        if (MethodId == null)
            throw new InvalidOperationException("Logic error - method ID must be specified.");
        
        CoordinatesMapper = await _mediator.Send(new GetCurrentCoordinatesMapper(MethodId));
        // With no mapper, the rest of activation, including every subscription, is skipped.
        if (CoordinatesMapper == null)
            return; // Nothing more to be done.

        if (CoordinatesMapper.Is3D != Is3D)
            throw new InvalidOperationException("Logic error - the coordinate mapper does not match the associated method.");
        
            
        // A 3D mapper implies paired cameras. Multi-camera point mapping needs more than one
        // camera: CameraCount 2 gives true, 1 gives false. Multiple selection is always switched
        // off here.
        ProbesCanvas.HasPairedCameras = CoordinatesMapper.Is3D;
        ProbesCanvas.HasMultiCameraPointMapping = CoordinatesMapper.CameraCount > 1;
        ProbesCanvas.IsMultipleProbeSelectionEnabled = false;

        ProbesCanvas.UpdateCoordinatesMapper(CoordinatesMapper);

        var imageSetupDto = await GetImageSetup();

        ImageCanvas.CanvasRotation = imageSetupDto.CameraRotation;

        ProbesCanvas.LineWidthMultiplier = imageSetupDto.LineWidthMultiplier;
        
        // Restores the saved paired-camera choice. When secondary cameras are shown, the 3D mapper
        // stops mapping to the first paired camera.
        if (ProbesCanvasViewModel.HasPairedCameras && CoordinatesMapper is IDisplayCoordinatesMapper3D mapper3D)
        {
            ProbesCanvasViewModel.AreSecondaryCamerasShown = imageSetupDto.AreSecondaryCamerasShown;
            mapper3D.MapToFirstPairedCamera = !imageSetupDto.AreSecondaryCamerasShown;
        }
        
        if (ProbesCanvasViewModel.HasMultiCameraPointMapping && CoordinatesMapper != null)
        {
            ProbesCanvasViewModel.ArePointsMappedToFirstCamera = imageSetupDto.ArePointsMappedToFirstCamera;
            CoordinatesMapper.PrioritizeMappingToFirstCameraOrPair = imageSetupDto.ArePointsMappedToFirstCamera;
        }

        if (Is3D)
        {
            StereoCameraAccessor = await _mediator.Send(new CreateStereoCameraAccessorForMethod(MethodId));
        }
        
        // Relies on the rotation and camera flags set above and on the AoI sizes from the derived
        // class.
        await InitializeCanvasImages();
        
        _vectorOptions = await _mediator.Send(new GetMethodVectorOptions(MethodId));
        _allCoordinateSystems = await _mediator.Send(new GetCoordinateSystemsForMethod(MethodId));

        // Needs _allCoordinateSystems from the line above and, for 3D, AreSecondaryCamerasShown
        // restored from the image setup.
        var csDtos = GetShownCoordinateSystems();
        ProbesCanvas.UpdateCoordinateSystem(csDtos);
        if (ProbesCanvasViewModel.IsCoordinateSystemAvailable)
        {
            ProbesCanvasViewModel.IsCoordinateSystemVisible = imageSetupDto.IsCoordinateSystemShown;
        }

        var trackingOptions = await _mediator.Send(new GetGlobalTrackingSettings());
        ProbesCanvas.SetScaleDecimalPlaces(trackingOptions.ScaleDecimalPlaces);
        
        var transLineDetector = await _mediator.Send(new CreateTransLineDetectionService());
        ProbesCanvas.SetEdgeDetector(transLineDetector);
        
        var crackProbeDetector = await _mediator.Send(new CreateCrackProbeDetectionService());
        ProbesCanvas.SetEdgeDetector(crackProbeDetector);
        
        var meshDetector = await _mediator.Send(new CreateMeshDetectionService());
        ProbesCanvas.SetMeshDetector(meshDetector);
        
        var edgeDetector = await _mediator.Send(new CreateSampleEdgeDetectionService());
        ProbesCanvas.SetTorsionLineDetector(edgeDetector);
        
        var valsaBexoolEstimator = await _mediator.Send(new CreateValsaBexoolEstimationService(MethodId));
        ProbesCanvas.SetValsaBexoolEstimationService(valsaBexoolEstimator);
        
        var converter = await _mediator.Send(new CreateMethodValueConverterService(MethodId));
        ProbesCanvas.SetValueConverterService(converter);

        var shapeDetector = await _mediator.Send(new CreateShapeDetectionService());

        // True when any running output device has the exact, case-sensitive description "API".
        bool supportsL0FromOutput = (await _mediator.Send(new GetRunningOutputDevices()))
            .Any(item => item.Description == "API");

        var bendLineOptions = trackingOptions.DefaultCirclePairDetectionOptions;
        var specimenAiOptions = trackingOptions.DefaultSpecimenAiDetectionOptions;
            
        ProbesCanvas.UpdateOverlayServices(_licenseManager, _probeInfoProvider, DialogService, shapeDetector, supportsL0FromOutput, bendLineOptions, specimenAiOptions);

        if (MethodId == null)
            throw new InvalidOperationException("Logic error - method ID must be assigned.");
        var method = await GetBriefMethodInfo(MethodId);
        ProbesCanvas.SetSpecimenThicknessOrDiameter(method.SpecimenThickness, method.SpecimenDiameter);
        
        // Subscribing before the status is read means that a status change after this point still
        // reaches OnMeasurementNotification while activation is awaiting.
        EventNotifier.SubscribeUi<MeasurementNotification>(OnMeasurementNotification);
        
        var status = await _mediator.Send(new GetMeasurementStatus(MethodId));
        // A running measurement therefore starts with probes locked. This setter relies on the
        // ImageCanvas check at the top of the method.
        IsProbeInteractivityEnabled = status.IsStopped;
        IsMeasurementRunning = status.IsRunning;
        // Runs before ProbeAdded is handled, so any probes placed by this load are not treated as
        // additions by the user.
        await SetReferenceProbesAsync();

        await OnActivate();
        
        // These subscriptions follow the derived OnActivate, so their handlers only run on a panel
        // that has finished activating.
        EventNotifier.SubscribeUi<MethodVectorOptionsChanged>(OnMethodVectorOptionsChangedWithLogger);
        EventNotifier.SubscribeUi<CalibrationParametersChanged>(OnCalibrationParametersChanged);
        EventNotifier.SubscribeUi<CoordinateSystemChangedNotification>(OnCoordinateSystemChangedNotification);
        EventNotifier.SubscribeUi<ProbeParametersChanged>(OnProbeParametersChanged);
        EventNotifier.SubscribeUi<ReferenceProbesChangedNotification>(OnReferenceProbesChangedNotification);
        EventNotifier.SubscribeUi<ReferenceProbesImportedNotification>(OnReferenceProbesImportedNotification);

        ProbesCanvas.ProbeAdded += ProbesCanvasOnProbeAdded;
        ProbesCanvas.ProbeRemoved += ProbesCanvasOnProbeRemoved;
        ProbesCanvas.PropertyChanged += ProbesCanvasOnPropertyChanged;
    }
    
    /// <summary>
    /// Undoes activation in reverse order. Canvas and notification handlers are detached first, so
    /// probes removed by Cleanup never reach ProbesCanvasOnProbeRemoved and are not deleted from
    /// the domain. Then the derived hook runs, the canvas is cleaned under the image lock, and
    /// per-method state is cleared. If deformed images were shown, resetting that flag refreshes
    /// the canvas flags, so ImageCanvas must still be attached.
    /// </summary>
    public async Task OnDeactivateAsync()
    {
        ProbesCanvas.ProbeAdded -= ProbesCanvasOnProbeAdded; // Event could be fired when probe modification finished!
        ProbesCanvas.ProbeRemoved -= ProbesCanvasOnProbeRemoved;
        ProbesCanvas.PropertyChanged -= ProbesCanvasOnPropertyChanged;
        
        EventNotifier.Unsubscribe<MethodVectorOptionsChanged>(OnMethodVectorOptionsChangedWithLogger);
        EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
        EventNotifier.Unsubscribe<CalibrationParametersChanged>(OnCalibrationParametersChanged);
        EventNotifier.Unsubscribe<CoordinateSystemChangedNotification>(OnCoordinateSystemChangedNotification);
        EventNotifier.Unsubscribe<ProbeParametersChanged>(OnProbeParametersChanged);
        EventNotifier.Unsubscribe<ReferenceProbesChangedNotification>(OnReferenceProbesChangedNotification);
        EventNotifier.Unsubscribe<ReferenceProbesImportedNotification>(OnReferenceProbesImportedNotification);

        await OnDeactivate();

        using (await ImageRefreshAsyncLock.LockAsync())
        {
            ProbesCanvas.Cleanup();
        }
        
        AreDeformedImagesShown = false;
        StereoCameraAccessor = null;
        _addedMarkerVm = null;
        _allCoordinateSystems = null;

        CoordinatesMapper = null;
    }

    /// <summary>
    /// Built from the probes currently on the canvas, not read from the domain.
    /// </summary>
    public ReferenceProbesDto CreateReferenceDto()
    {
        return ProbesCanvas.CreateReferenceDto();
    }

    #region Protected and Private Implementation

    /// <summary>
    /// switchingPairedCameras is passed through to the canvas; only OnSecondaryCamerasShown passes
    /// true.
    /// </summary>
    private async Task InitializeCanvasImages(bool switchingPairedCameras = false)
    {
        if (ImageCanvas == null)
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");

        var aoiSizes = await GetImageAoISizes();
        ImageCanvas.InitializeImages(aoiSizes, switchingPairedCameras);
    }

    /// <summary>
    /// Computed positions are applied only while a measurement runs, using the current
    /// _vectorOptions. The canvas is redrawn in either case.
    /// </summary>
    protected async Task UpdateTrackedProbes()
    {
        if (ImageCanvas == null)
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");

        var dto = await _mediator.Send(new GetLastComputedProbes(MethodId, true));
        if (dto != null && IsMeasurementRunning)
        {
            ProbesCanvas.UpdateTrackedPositions(dto, _vectorOptions);
        }

        ImageCanvas.RefreshCanvas();
    }

    /// <summary>
    /// Refreshes all reference probes onto which we can aim (bend lines, and crack probe points) according to the domain.
    /// </summary>
    protected async Task UpdateAllReferenceProbesAsync()
    {
        // The IDs are copied into an array first, so the awaited loop in
        // UpdateReferenceProbesAsync never enumerates the canvas's collection.
        var probeIds = ProbesCanvas.GetAllProbes().Select(item => item.Id).ToArray();
        await UpdateReferenceProbesAsync(probeIds);
    }

    /// <summary>
    /// Rereads each listed probe from the domain and overwrites its reference positions on the
    /// canvas. Probes deleted in the meantime are skipped with a warning. The warning refresh and
    /// canvas redraw run once, after the loop. While a measurement runs, nothing is changed.
    /// </summary>
    private async Task UpdateReferenceProbesAsync(IReadOnlyCollection<string> probeIds)
    {
        if (IsMeasurementRunning)
        {
            Log.Warn($"Cannot update probes in method '{MethodId}' because the measurement is running.");
            return;
        }

        if (MethodId == null)
            throw new InvalidOperationException("Logic error - method ID must be assigned.");
        if (ImageCanvas == null)
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");

        foreach (var probeId in probeIds)
        {
            var dto = await _mediator.Send(new GetReferenceProbe(MethodId, probeId));
            if (dto == null)
            {
                Log.Warn($"Attempted to update reference probe '{probeId}', but it was deleted in the meantime.");
                continue;
            }
            
            ProbesCanvas.SetReferencePositionsFrom(dto, true);
        }
        
        await RefreshWorldMappingWarningVisibility();
        ImageCanvas.RefreshCanvas();
    }

    /// <summary>
    /// Commits a probe the user edited. The probe that was just added is inserted into the domain;
    /// any other probe updates its existing reference. If no DTO can be built, an existing probe is
    /// reloaded from the domain, which restores its stored positions, while a new one is left for
    /// the finally block. Once past the first checks, the finally block clears _addedMarkerVm and
    /// deletes a new probe whose addition failed.
    /// </summary>
    private async Task UpdateReferenceProbePositionAsync(IProbeViewModel updatedProbeVm)
    {
        if (!IsActivated
         || UpdateProbePositionCommand == null || !UpdateProbePositionCommand.CanExecute(updatedProbeVm)
         || updatedProbeVm == null)
        {
            return;
        }
        
        // Captured before any await, because deactivation can clear _addedMarkerVm while this
        // method is suspended.
        var isProbeBeingAdded = IsAddingProbeInProgress;
        bool addProbeSucceeded = false;

        try
        {
            if (IsMeasurementRunning)
            {
                Log.Warn($"Cannot update probe '{updatedProbeVm.Id}' position because the measurement is running.");
                return;
            }

            string? methodId = MethodId;
            if (methodId == null)
            {
                Log.Warn($"Cannot update reference probe '{updatedProbeVm.Id}' position as no method is open.");
                return;
            }

            var changedProbeDto = updatedProbeVm.TryCreateGenericReferenceDto(allowCoordinateMapping: true);
            if (changedProbeDto != null)
            {
                if (isProbeBeingAdded)
                {
                    addProbeSucceeded = await TryAddReferenceProbe(changedProbeDto);
                }
                else
                {
                    // UpdateProbePositionsOnly lets the derived class tell the domain whether only
                    // positions changed.
                    await _mediator.Send(new UpdateReferenceProbe(methodId, changedProbeDto, UpdateProbePositionsOnly));
                }
                return;
            }
        
            if (!isProbeBeingAdded)
                await UpdateReferenceProbesAsync([updatedProbeVm.Id]);
        }
        finally
        {
            // Contains skips probes already gone from the canvas. _addedMarkerVm is still set
            // during DeleteProbe, so if it raises ProbeRemoved, the handler only releases the ID
            // instead of deleting from the domain.
            if (isProbeBeingAdded && !addProbeSucceeded && ProbesCanvas.GetAllProbes().Contains(updatedProbeVm))
            {
                ProbesCanvas.DeleteProbe(updatedProbeVm);
            }
            _addedMarkerVm = null;
        }
    }

    /// <summary>
    /// The mapper is reloaded first, and assigning it pushes it to the canvas. The coordinate
    /// systems and then every reference probe are mapped with it.
    /// </summary>
    private async Task OnCoordinateSystemChangedNotificationAsync()
    {
        if (MethodId == null)
            throw new InvalidOperationException("Logic error - method ID must be assigned.");

        await UpdateCoordinatesMapperFromDomainAsync();
        _allCoordinateSystems = await _mediator.Send(new GetCoordinateSystemsForMethod(MethodId));

        var csDtos = GetShownCoordinateSystems();
        ProbesCanvas.UpdateCoordinateSystem(csDtos);
        await UpdateAllReferenceProbesAsync();
    }

    /// <summary>
    /// Accepts a coordinate system dragged on the canvas of a 2D method. The camera index is the
    /// view model's position in CoordinateLines. If origin, X point and Y point all lie on that
    /// camera within its AoI (checked with Contains and 0.5), the origin and X point are sent to
    /// the domain. Otherwise the canvas is reset to the stored systems, which undoes the drag.
    /// </summary>
    private async Task UpdateCoordinateSystemAsync(ICoordinateSystemViewModel viewModel)
    {
        if (MethodId == null)
            throw new InvalidOperationException("Method must be open.");
        if (ImageCanvas == null)
            throw new InvalidOperationException("Image canvas must be initialized.");

        if (Is3D)
            throw new InvalidOperationException("Updating coordinate system is currently available only for 2D methods.");

        int cameraIndex = ProbesCanvas.CoordinateLines.IndexOf(viewModel);
        var aoiSizes = await GetImageAoISizes();
        
        var aoiSize = aoiSizes[cameraIndex];
        
        if (IsOnValidCamera(viewModel.Pt0) && IsOnValidCamera(viewModel.PtX) && IsOnValidCamera(viewModel.PtY))
        {
            var updateCommand = new UpdateCoordinateSystem2D(
                MethodId,
                viewModel.Pt0!.Value,
                viewModel.PtX!.Value);
            await _mediator.Send(updateCommand);
        }
        else
        {
            var all = GetShownCoordinateSystems();
            ProbesCanvas.UpdateCoordinateSystem(all);
            ImageCanvas.RefreshCanvas();
        }
        return;

        bool IsOnValidCamera(CameraPointPx? cameraPoint)
        {
            return cameraPoint.HasValue
                   && cameraPoint.Value.CameraIndex == cameraIndex
                   && aoiSize.Contains(cameraPoint.Value.PointPx, 0.5);
        }
    }

    /// <summary>
    /// Gets coordinate systems that are currently visible - either the reference or deformed paired camera is shown.
    /// </summary>
    private IReadOnlyList<CoordinateSystemPointsDto> GetShownCoordinateSystems()
    {
        // For 3D methods, the stored list is filtered by index parity: even indices are kept when
        // the first cameras are shown, and odd ones otherwise. For example, four entries give
        // indices 0 and 2, or 1 and 3. _allCoordinateSystems must already be loaded.
        if (!Is3D)
        {
            return _allCoordinateSystems!;
        } // Need to shuffle to get it as in ProbesCanvas.CoordinateLines
        
        int modulo = ProbesCanvas.AreSecondaryCamerasShown ? 1 : 0;
        return _allCoordinateSystems!
            .Where((item, id) => id % 2 == modulo)
            .ToArray();
    }

    /// <summary>
    /// Notification handlers are synchronous, so the async work is started here and handed to
    /// WithLogger.
    /// </summary>
    private void OnMeasurementNotification(MeasurementNotification ntx)
    {
        OnMeasurementNotificationAsync(ntx).WithLogger(Log);
    }
    
    /// <summary>
    /// Notifications for another method are ignored with a warning. Only the probe IDs listed in
    /// the notification are reloaded.
    /// </summary>
    private void OnReferenceProbesChangedNotification(ReferenceProbesChangedNotification ntx)
    {
        if (!IsActivated)
            return;
        
        if (MethodId != ntx.MethodId)
        {
            Log.Warn($"Cannot update reference probes in method '{ntx.MethodId}' because this method is not currently open.");
            return;
        }

        UpdateReferenceProbesAsync(ntx.ProbeIds).WithLogger(Log);
    }

    private void OnReferenceProbesImportedNotification(ReferenceProbesImportedNotification ntx)
    {
        if (!IsActivated)
            return;
        
        if (MethodId != ntx.MethodId)
        {
            Log.Warn($"Cannot update reference probes in method '{ntx.MethodId}' because this method is not currently open.");
            return;
        }

        // While the flag is set, ProbesCanvasOnProbeRemoved ignores the removals made by
        // RemoveAllProbes, so the replaced probes are not deleted from the domain.
        _isResettingProbes = true;
        ProbesCanvas.RemoveAllProbes();
        SetReferenceProbesAsync().WithLogger(Log);
        _isResettingProbes = false;
    }

    private void OnCoordinateSystemChangedNotification(CoordinateSystemChangedNotification ntx)
    {
        if (!IsActivated)
            return;
        
        if (MethodId != ntx.MethodId)
        {
            Log.Warn($"Cannot update coordinate system in method '{ntx.MethodId}' because this method is not currently open.");
            return;
        }

        OnCoordinateSystemChangedNotificationAsync().WithLogger(Log);
    }

    /// <summary>
    /// There is no activation or method check here; UpdateReferenceProbePositionAsync checks
    /// IsActivated and the command's CanExecute itself.
    /// </summary>
    private void OnProbeParametersChanged(ProbeParametersChanged probeParametersChanged)
    {
        UpdateReferenceProbePositionAsync(probeParametersChanged.ProbeViewModel).WithLogger(Log);
    }

    /// <summary>
    /// Filters by method and stores the options for later tracked-probe updates, then redraws with
    /// them. Here WithLogger also receives DialogService.
    /// </summary>
    private void OnMethodVectorOptionsChangedWithLogger(MethodVectorOptionsChanged ntx)
    {
        if (ntx.MethodId != MethodId)
            return;

        _vectorOptions = ntx.VectorOptions;
        UpdateTrackedProbes().WithLogger(Log, DialogService);
    }

    private void OnCalibrationParametersChanged(CalibrationParametersChanged ntx)
    {
        OnCalibrationParametersChangedAsync(ntx).WithLogger(Log);
    }

    /// <summary>
    /// Virtual, so derived panels can extend it. The interactivity and running flags update before
    /// the method check, so they change even when that check then throws. For 3D mappers, a stopped
    /// measurement reloads the mapper from the domain.
    /// </summary>
    protected virtual async Task OnMeasurementNotificationAsync(MeasurementNotification ntx)
    {
        IsProbeInteractivityEnabled = ntx.IsStopped;
        IsMeasurementRunning = ntx.IsRunning;
        
        if (MethodId == null || CoordinatesMapper == null)
        {
            throw new InvalidOperationException("Method must be open.");
        }
        if (CoordinatesMapper.Is3D && ntx.IsStopped)
        {
            await UpdateCoordinatesMapperFromDomainAsync();
        }
    }
    
    /// <summary>
    /// Refreshes specimen dimensions, then coordinate systems, then the mapper, and finally
    /// measured probes through the derived class.
    /// </summary>
    private async Task OnCalibrationParametersChangedAsync(CalibrationParametersChanged ntx)
    {
        if (MethodId != ntx.MethodId)
            return;
        
        var method = await GetBriefMethodInfo(MethodId);
        ProbesCanvas.SetSpecimenThicknessOrDiameter(method.SpecimenThickness, method.SpecimenDiameter);

        _allCoordinateSystems = await _mediator.Send(new GetCoordinateSystemsForMethod(MethodId));
        
        var csDtos = GetShownCoordinateSystems();
        ProbesCanvas.UpdateCoordinateSystem(csDtos);
        await UpdateCoordinatesMapperFromDomainAsync();
        await RefreshMeasuredProbesAsync();
    }

    /// <summary>
    /// The canvas's current paired-camera and first-camera choices are copied onto the returned
    /// mapper before it is stored. Assigning CoordinatesMapper then pushes it to the canvas.
    /// </summary>
    private async Task UpdateCoordinatesMapperFromDomainAsync()
    {
        var mapper = await _mediator.Send(new GetCurrentCoordinatesMapper(MethodId));
        if (mapper is IDisplayCoordinatesMapper3D mapper3D)
        {
            mapper3D.MapToFirstPairedCamera = !ProbesCanvas.AreSecondaryCamerasShown;
        }
        mapper.PrioritizeMappingToFirstCameraOrPair = ProbesCanvas.ArePointsMappedToFirstCamera;
        CoordinatesMapper = mapper;
    }

    /// <summary>
    /// Loads every reference probe of the method onto the canvas, with modification disabled while
    /// they are placed. The finally block restores the flag with the same rule as
    /// RefreshCanvasModificationProperties: editable only when modification is supported and
    /// neither secondary cameras nor deformed images are shown. A null result leaves the canvas
    /// untouched.
    /// </summary>
    private async Task SetReferenceProbesAsync()
    {
        if (ImageCanvas == null)
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");

        var referenceProbes = await _mediator.Send(new GetMethodReferenceProbes(MethodId));
        if (referenceProbes == null)
            return;

        ImageCanvas.IsModificationDisabled = true;

        try
        {
            ProbesCanvas.SetReferenceProbes(referenceProbes);
            await RefreshWorldMappingWarningVisibility();
        }
        finally
        {
            ImageCanvas.IsModificationDisabled = !IsProbeModificationSupported || ProbesCanvas.AreSecondaryCamerasShown || AreDeformedImagesShown;
        }
    }

    /// <summary>
    /// When a new probe has just been added to the canvas (e.g. line), manual initialization might be needed.
    /// </summary>
    private static void FinalizeProbeMovement(IProbeViewModel updatedProbeVm)
    {
        // The type tests run in order and only the first match applies. An extreme-line probe that
        // also matched ILineProbeViewModel would get only the extreme-line branch, including
        // IsL0Fixed.
        if (updatedProbeVm is PointProbeViewModel pointProbeVm)
        {
            pointProbeVm.ClearName();
        }
        else if (updatedProbeVm is IExtremeLineProbeViewModel lineVm)
        {
            lineVm.InitializeLineIfZero(); // Wait for user to move the 'real' probe to get a sensible direction
            lineVm.IsL0Fixed = true; // User won't be moving the probe ever again
        }
        else if (updatedProbeVm is ILineProbeViewModel probeLineVm)
        {
            probeLineVm.InitializeLineIfZero();
        }
        else if (updatedProbeVm is IDicAreaProbeViewModel polygonVm)
        {
            polygonVm.InitializePolygonIfEmpty();
            polygonVm.FinalizeProbeMovement();
        }
        else if (updatedProbeVm is IValsaBexoolProbeViewModel ladderVm)
        {
            ladderVm.InitializeLadderIfEmpty();
            ladderVm.FinalizeProbeMovement();
        }
    }

    /// <summary>
    /// Remembers the new marker, so the next position update adds it to the domain instead of
    /// updating an existing reference. Ignored while the panel is inactive.
    /// </summary>
    private void ProbesCanvasOnProbeAdded(object? sender, ProbeAddedEventArgs e)
    {
        if (!IsActivated)
            return;

        _addedMarkerVm = e.NewProbe;
    }

    /// <summary>
    /// Outside an addition, a removed probe is deleted from the domain. During an addition the
    /// probe was never committed, so only its generated ID is released.
    /// </summary>
    private void ProbesCanvasOnProbeRemoved(object? sender, ProbeRemovedEventArgs e)
    {
        if (!IsActivated || _isResettingProbes)
            return;

        if (!IsAddingProbeInProgress)
        {
            DeleteProbeFromDomainAsync(e.OldProbe.Id).WithLogger(Log, DialogService, Strings.FailedToRemoveProbe);
        }
        else
        {
            // Must make sure that if we remove this 'tail' Id, in the end, there is no uncommitted operation in progress at all.
            // If that was so, we would probably commit (Save) what the user thinks he cancelled.
            _probeIdGeneratorService.RemoveId(e.OldProbe.Id);
        }
    }
    
    /// <summary>
    /// The warning is refreshed afterwards because its visibility depends on which probes remain.
    /// </summary>
    private async Task DeleteProbeFromDomainAsync(string probeId)
    {
        if (MethodId == null)
            throw new InvalidOperationException("Method must be open.");
        
        await _mediator.Send(new DeleteReferenceProbe(MethodId, probeId));
        await RefreshWorldMappingWarningVisibility();
    }

    /// <returns>True if reference probe was added to the Domain, false if it was not (e.g. its ID is already in use).</returns>
    private async Task<bool> TryAddReferenceProbe(ReferenceProbeDto dto)
    {
        if (dto == null)
            throw new ArgumentNullException(nameof(dto));
        if (MethodId == null)
            throw new InvalidOperationException();
        
        string methodId = MethodId;
        // Success is confirmed by reading the probe back by ID. Any exception from the add or the
        // read is logged and counts as failure, so the caller's finally block removes the marker.
        try
        {
            await _mediator.Send(new AddReferenceProbe(methodId, dto));
            
            var newProbeDto = await _mediator.Send(new GetReferenceProbe(methodId, dto.Id));
            if (newProbeDto == null)
            {
                Log.Warn($"New reference probe '{dto.Id}' has not been added to the domain.");
                return false;
            }
            
            await RefreshWorldMappingWarningVisibility();
            return true;
        }
        catch (Exception ex)
        {
            Log.Warn($"Cannot add new reference probe '{dto.Id}'.", ex);
            return false;
        }
    }

    /// <summary>
    /// Property names are matched as literal strings, and other properties are ignored.
    /// </summary>
    private void ProbesCanvasOnPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            case "AreSecondaryCamerasShown":
                OnSecondaryCamerasShown().WithLogger(Log);
                break;
            case "ArePointsMappedToFirstCamera":
                OnPointsMappedToFirstCameras().WithLogger(Log);
                break;
        }
    }

    /// <summary>
    /// Unsupported modification, secondary cameras or deformed images each put the canvas into
    /// selection-only mode. For example, with modification supported and deformed images shown,
    /// IsModificationDisabled is true and only CanSelectMarkersByMouse follows interactivity.
    /// </summary>
    private void RefreshCanvasModificationProperties()
    {
        if (ImageCanvas == null)
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");

        ImageCanvas.IsModificationDisabled = !IsProbeModificationSupported || ProbesCanvas.AreSecondaryCamerasShown || AreDeformedImagesShown;
        if (IsProbeModificationSupported && !ProbesCanvas.AreSecondaryCamerasShown && !AreDeformedImagesShown)
        {
            ImageCanvas.CanEditMarkersByMouse = IsProbeInteractivityEnabled;
        }
        else
        {
            ImageCanvas.CanSelectMarkersByMouse = IsProbeInteractivityEnabled;
        }
    }

    /// <summary>
    /// Only a 3D mapper can show the warning. In Regular mode it appears when any probe has an
    /// estimated position. In Planar and Cylindrical modes it appears as soon as any probe exists.
    /// Any other mode throws. With no mapper, or a 2D mapper, the warning is hidden.
    /// </summary>
    private async Task RefreshWorldMappingWarningVisibility()
    {
        bool isVisible = false;
        bool isMapped3D = CoordinatesMapper?.Is3D ?? false;
        if (isMapped3D)
        {
            var correspondenceMode = await _mediator.Send(new GetCorrespondenceFindingMode(MethodId));
            isVisible = correspondenceMode switch
            {
                CorrespondenceFindingModeDto.Regular => ProbesCanvas.GetAllProbes().Any(p => p.HasEstimatedPosition()),
                CorrespondenceFindingModeDto.Planar => ProbesCanvas.GetAllProbes().Any(),
                CorrespondenceFindingModeDto.Cylindrical => ProbesCanvas.GetAllProbes().Any(),
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        ProbesCanvas.IsWorldMappingWarningVisible = isVisible;
    }
    
    /// <summary>
    /// Copies the canvas choice onto the mapper, then lets the derived class redraw measured
    /// probes.
    /// </summary>
    private async Task OnPointsMappedToFirstCameras()
    {
        if (CoordinatesMapper == null)
            throw new InvalidOperationException("Logic error - coordinates mapper must already be assigned.");
            
        CoordinatesMapper.PrioritizeMappingToFirstCameraOrPair = ProbesCanvas.ArePointsMappedToFirstCamera;
        await RefreshMeasuredProbesAsync();
    }

    /// <summary>
    /// Handles a switch between paired cameras. A null mapper throws InvalidOperationException; a
    /// non-3D mapper fails the cast. When switching to secondary cameras, the selected probe is
    /// committed while the mapper still maps to the first pair. Then the mapper switches, and
    /// images, coordinate systems, shown images and measured probes are rebuilt under the image
    /// lock. Finally the edit and selection flags are recomputed.
    /// </summary>
    private async Task OnSecondaryCamerasShown()
    {
        var coordinatesMapper3D = (IDisplayCoordinatesMapper3D?)CoordinatesMapper;
        if (coordinatesMapper3D == null)
        {
            throw new InvalidOperationException("3D coordinates mapper must be available when switching between paired cameras.");
        }

        if (ProbesCanvas.AreSecondaryCamerasShown)
        {
            // We must first issue secondary camera probe updates and consequently switch to deformed mapping
            await UpdateReferenceProbePositionAsync(SelectedMarkerViewModel!);
        }
        coordinatesMapper3D.MapToFirstPairedCamera = !ProbesCanvas.AreSecondaryCamerasShown; // mapping to 1st reference OR deformed depends on user's settings
            
        using (await ImageRefreshAsyncLock.LockAsync())
        {
            await InitializeCanvasImages(switchingPairedCameras: true);
            
            // After deletion of all probes, this gets updated by notification handler,
            // but in library-update mode the probe collection viewmodel itself is not notified of the change.
            var csDtos = GetShownCoordinateSystems();
            ProbesCanvas.UpdateCoordinateSystem(csDtos);
        
            await RefreshShownImagesAsync();
            await RefreshMeasuredProbesAsync();
        }
        
        RefreshCanvasModificationProperties();
    }

    /// <summary>
    /// Update all images and/or probe positions.
    /// </summary>
    protected abstract Task RefreshShownImagesAsync();
    
    /// <summary>
    /// Called after mapper changes (calibration, first-camera mapping, paired-camera switch) so
    /// that derived classes redraw measured positions.
    /// </summary>
    protected abstract Task RefreshMeasuredProbesAsync(); 

    /// <summary>
    /// For 3D methods only - if last probe changed was just the position of already existing probe 
    /// (point or DIC area, for 2D methods since we have authoritative reference points - which is not the case we want to fix later)
    /// so that we can skip reloading the backing images and other stuff, which is required only if a new probe has been added or deleted.
    /// </summary>
    protected abstract bool UpdateProbePositionsOnly { get; }

    /// <summary>
    /// One size per camera, indexed as the camera indices used by UpdateCoordinateSystemAsync.
    /// </summary>
    protected abstract Task<IReadOnlyList<Size2I>> GetImageAoISizes();
    
    protected abstract Task<MethodBasicImageSetupDto> GetImageSetup();
    
    protected abstract Task<MethodFileInfoDto> GetBriefMethodInfo(string methodId);
    
    protected abstract Task OnActivate();
    protected abstract Task OnDeactivate();

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    
    private IStereoCameraAccessor? _stereoCameraAccessor;
    private bool _isActivated;
    private bool _isMeasurementRunning;
    private string? _methodId;
    private bool _is3D;
    
    /// <summary>
    /// Starts true; OnActivateAsync replaces it from the measurement status.
    /// </summary>
    private bool _isProbeInteractivityEnabled = true;
    private readonly IMediator _mediator;
    private readonly ILicenseManager _licenseManager;
    private readonly IProbeInfoProvider _probeInfoProvider;
    private readonly IProbeIdGeneratorService _probeIdGeneratorService;

    /// <summary>
    /// Loaded on activation and on coordinate-system or calibration changes. Deactivation clears
    /// it, and GetShownCoordinateSystems requires it to be loaded.
    /// </summary>
    private List<CoordinateSystemPointsDto>? _allCoordinateSystems;
    /// <summary>
    /// The marker added on the canvas but not yet committed; non-null means an addition is in
    /// progress.
    /// </summary>
    private IProbeViewModel? _addedMarkerVm;
    private bool _isResettingProbes;
    private bool _areDeformedImagesShown;
    private bool _isProbeModificationSupported = true;

    private IDisplayCoordinatesMapper? _coordinatesMapper;
    /// <summary>
    /// Null until activation loads it; MethodVectorOptionsChanged replaces it later.
    /// </summary>
    private MethodVectorOptionsDto? _vectorOptions;

    #endregion

}
