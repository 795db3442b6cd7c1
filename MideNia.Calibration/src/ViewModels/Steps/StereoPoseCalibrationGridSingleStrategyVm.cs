/*
 * Drives one step of a stereo-pose calibration. For each selected camera pair, it detects a
 * calibration grid in the latest image from each camera and computes that pair's stereo pose from
 * the two detections. InitializeAsync must run first: it sizes three per-pair lists to the number
 * of pairs, and every later lookup indexes them with SelectedPairIndex. Changing
 * SelectedCameraPair rebuilds the canvas overlays from the stored detections for that pair. The
 * detect command captures the pair before each await and drops its results if the selection has
 * changed by the time the await finishes. Cleanup resets all this state so the instance can be
 * initialized again.
 */
namespace MideNia.Calibration.ViewModels.Steps;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Utilities;
using Utils.Logger;
using Prism.Commands;
using WpfCanvas.Overlays.Markers.ViewModels;
using MediatR;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;
using Nito.Mvvm;

/// <summary>
/// View model for the grid-based stereo-pose calibration strategy.
/// Uses a calibration grid to estimate the stereo pose.
/// </summary>
public class StereoPoseCalibrationGridSingleStrategyVm : IStereoPoseCalibrationGridSingleStrategyVm
{
    private readonly IDialogService _dialogService;
    private readonly IMediator       _mediator;
    private readonly IGridDetectionService      _gridDetectionService;
    private readonly IStereoPoseCalibrationService _calibrationService;
    private readonly IDebugImagesStorageService         _visibleImagesStorageService;
    
    /// <summary>
    /// Flat list holding two entries per camera pair, one for each camera, in pair order;
    /// RefreshOriginalCoordinateSystemsIfAny reads it that way.
    /// </summary>
    private IReadOnlyList<CoordinateSystemPointsDto>? _originalCoordinateSystemDtos;
    /// <summary>
    /// One tuple of camera models per pair, in the same order as AvailableCameraPairs, so it is
    /// indexed with SelectedPairIndex.
    /// </summary>
    private IReadOnlyList<(IComputedCameraModel, IComputedCameraModel)>? _cameraModels;
    private CalibrationSettingsDto?           _calibrationSettings;
    /// <summary>
    /// Maximum image sizes of the two cameras in the selected pair, in camera order; set whenever a
    /// non-null pair is selected.
    /// </summary>
    private GalriNor.Types.Geometry.Size2I[]?                  _cameraImageSizes;
    private StereoCameraInfoDto?              _selectedCameraPair;
    /// <summary>
    /// Set by RequestSaveVisibleImages and consumed by the next RefreshShownImagesAsync call that
    /// actually receives images.
    /// </summary>
    private bool                              _isSaveVisibleImagesRequested;

    /// <summary>
    /// Initializes a new instance of the <see cref="StereoPoseCalibrationGridSingleStrategyVm"/> class.
    /// </summary>
    public StereoPoseCalibrationGridSingleStrategyVm(
        IDialogService dialogService,
        IMediator mediator,
        IGridDetectionService gridDetectionService,
        IStereoPoseCalibrationService calibrationService,
        IDebugImagesStorageService visibleImagesStorageService)
    {
        _dialogService = dialogService;
        _mediator = mediator;
        _gridDetectionService = gridDetectionService;
        _calibrationService = calibrationService;
        _visibleImagesStorageService = visibleImagesStorageService;
        // Each run replaces DetectCalibrationGridTask, so the view can bind to the status and
        // errors of the latest detection only.
        DetectCalibrationGridCommand = new DelegateCommand(
            () => DetectCalibrationGridTask = NotifyTask.Create(DetectCalibrationGridAsync).WithLogger(Log));

        DetectedCalibGridVms = new ReadOnlyObservableCollection<ICalibrationGridViewModel>(_detectedCalibGridVms);
        DetectedCoordinateSystemVms = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_detectedCoordinateSystemVms);
        OriginalCoordinateSystemVms = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_originalCoordinateSystemVms);
        // Starts hidden if a dialog is already open, then follows the AnyModalDialogOpen flag of
        // every later notification.
        IsCanvasHidden = _dialogService.IsDialogOpen;

        EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(ntx =>
        {
            IsCanvasHidden = ntx.AnyModalDialogOpen;
        });
    }

    #region General
    private static readonly ILogger Log = LogManager.GetLogger(typeof(StereoPoseCalibrationGridSingleStrategyVm));

    private bool _isCanvasHidden;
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
    
    public bool ConfirmDiscard => true;

    private bool _isActivated;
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

    public string InstructionsHeaderText => Strings.FocusCamerasAdjustFSPShutterDetectGrid;

    private IReadOnlyList<StereoCameraInfoDto>? _availableCameraPairs;
    /// <summary>
    /// The selector is only worth showing when there is more than one pair to choose between.
    /// </summary>
    public bool HasCameraSelection => AvailableCameraPairs != null && AvailableCameraPairs.Count > 1;
    public IReadOnlyList<StereoCameraInfoDto>? AvailableCameraPairs
    {
        get => _availableCameraPairs;
        private set
        {
            if (Equals(_availableCameraPairs, value))
                return;
            _availableCameraPairs = value;
            // Every property raised here is derived from SelectedPairIndex, which depends on this
            // list.
            OnPropertyChanged(nameof(HasCameraSelection));
            OnPropertyChanged(nameof(SelectedPairIndex));
            OnPropertyChanged(nameof(SelectedStereoPose));
            OnPropertyChanged(nameof(CalibrationErrorPx));
            OnPropertyChanged(nameof(DistanceBetweenCamerasInfo));
            OnPropertyChanged(nameof(StereoAngleInfo));
            OnPropertyChanged(nameof(AlignmentGrids));
            OnPropertyChanged(nameof(AvailableCameraPairs));
        }
    }
    public StereoCameraInfoDto? SelectedCameraPair
    {
        get => _selectedCameraPair;
        set
        {
            // This setter has no equality guard, so setting the same pair again still rebuilds the
            // overlays and reinitializes the canvas.
            _selectedCameraPair = value;
            OnPropertyChanged(nameof(SelectedPairIndex));
            OnPropertyChanged(nameof(SelectedStereoPose));
            OnPropertyChanged(nameof(CalibrationErrorPx));
            OnPropertyChanged(nameof(DistanceBetweenCamerasInfo));
            OnPropertyChanged(nameof(StereoAngleInfo));
            OnPropertyChanged(nameof(SelectedCameraPair));
            // A null selection raises the notifications above but leaves the overlays and canvas
            // as they were; Cleanup relies on this after emptying the per-pair lists.
            if (_selectedCameraPair == null)
                return;
            
            ClearDetectedGridInfo();

            // The stored detection for this pair is null when none exists yet or when the last
            // detection failed on either camera.
            var grids = _detectedGridDtos[SelectedPairIndex];
            if (grids != null)
            {
                DisplayDetectedCalibrationGrids(grids.Value.Item1, grids.Value.Item2);
                DisplayDetectedCoordinateSystems(grids.Value.Item1.CoordInfo, grids.Value.Item2.CoordInfo);
            }
            // Does nothing until original coordinate systems have been loaded in InitializeAsync.
            RefreshOriginalCoordinateSystemsIfAny();
            
            // Recompute camera image sizes and update canvases if already initialized
            _cameraImageSizes = _selectedCameraPair.GetMaxResolutionsPx();
            ImageCanvas?.InitializeImages(_cameraImageSizes);
            OnPropertyChanged(nameof(AlignmentGrids));
        }
    }

    /// <summary>
    /// Looks the pair up by reference, not by value. For example, with pairs [A, B] and B selected,
    /// it returns 1. An equal copy of B that is a different instance returns -1.
    /// </summary>
    private int SelectedPairIndex
    {
        get
        {
            if (AvailableCameraPairs == null || SelectedCameraPair == null)
                return -1;
            for (var i = 0; i < AvailableCameraPairs.Count; i++)
            {
                if (ReferenceEquals(SelectedCameraPair, AvailableCameraPairs[i]))
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// Null until settings are supplied; the getter reads the unit name from the settings at each
    /// call.
    /// </summary>
    public string? LengthUnitName => _calibrationSettings?.GridInfo.UnitName;
    private double _gridUnitDistance;
    /// <summary>
    /// Editable by the user. GetGridInfo copies it into every grid description used for detection
    /// and pose computation.
    /// </summary>
    public double GridUnitDistance
    {
        get => _gridUnitDistance;
        set
        {
            if (_gridUnitDistance == value)
                return;
            _gridUnitDistance = value;
            OnPropertyChanged();
        }
    }
    private bool _isModificationOfExisting;
    public bool IsModificationOfExisting
    {
        get => _isModificationOfExisting;
        private set
        {
            if (_isModificationOfExisting == value)
                return;
            _isModificationOfExisting = value;
            OnPropertyChanged();
        }
    }
    
    private bool _isOriginalCoordinateSystemAvailable;
    public bool IsOriginalCoordinateSystemAvailable
    {
        get => _isOriginalCoordinateSystemAvailable;
        private set
        {
            if (_isOriginalCoordinateSystemAvailable == value)
                return;
            _isOriginalCoordinateSystemAvailable = value;
            OnPropertyChanged();
        }   
    }

    private bool _isOriginalCoordinateSystemVisible;
    public bool IsOriginalCoordinateSystemVisible
    {
        get => _isOriginalCoordinateSystemVisible;
        set
        {
            if (_isOriginalCoordinateSystemVisible == value)
                return;
            _isOriginalCoordinateSystemVisible = value;
            OnPropertyChanged();
        }
    }

    private readonly ObservableCollection<ICalibrationGridViewModel> _detectedCalibGridVms = new();
    public ReadOnlyObservableCollection<ICalibrationGridViewModel> DetectedCalibGridVms { get; }
    
    private readonly ObservableCollection<ICoordinateSystemViewModel> _detectedCoordinateSystemVms = new();
    public ReadOnlyObservableCollection<ICoordinateSystemViewModel> DetectedCoordinateSystemVms { get; }
    
    private readonly ObservableCollection<ICoordinateSystemViewModel> _originalCoordinateSystemVms = new();
    public ReadOnlyObservableCollection<ICoordinateSystemViewModel> OriginalCoordinateSystemVms { get; }

    public ICommand DetectCalibrationGridCommand { get; }

    /// <summary>
    /// Starts as an already completed task, so the bound status is never null before the first
    /// detection.
    /// </summary>
    private NotifyTask _detectCalibrationGridTask = NotifyTask.Create(Task.CompletedTask);

    public NotifyTask DetectCalibrationGridTask
    {
        get => _detectCalibrationGridTask;
        private set
        {
            if (Equals(_detectCalibrationGridTask, value))
                return;
            _detectCalibrationGridTask = value;
            OnPropertyChanged();
        }
    }
#endregion
    #region Stereo pose calibration
    
    // Per-stereo-pair state
    private readonly List<IReadOnlyList<GalriNor.Types.Geometry.Rectangle2I>> _alignmentGrids = new();
    private readonly List<IComputedCalibration3D?> _computedStereoPoses = new();
    private readonly List<(DetectedGridDto, DetectedGridDto)?> _detectedGridDtos = new();

    /// <summary>
    /// Returns null when no pair is selected or when the lists are not yet sized for the selected
    /// index.
    /// </summary>
    private IComputedCalibration3D? SelectedStereoPose
        => SelectedPairIndex < 0 || SelectedPairIndex >= _computedStereoPoses.Count ? null : _computedStereoPoses[SelectedPairIndex];

    public double? CalibrationErrorPx => SelectedStereoPose?.RmsReprojectionErrorPx;
    /// <summary>
    /// Formats to one decimal place and appends the unit name with no space; for example, 123.456
    /// with unit "mm" gives "123.5mm", using the current culture's decimal separator.
    /// </summary>
    public string? DistanceBetweenCamerasInfo => SelectedStereoPose == null ? null : SelectedStereoPose.DistanceBetweenCameras.ToString("F1") + LengthUnitName;
    /// <summary>
    /// Uses the same format as the distance; for example, 12.34 gives "12.3°".
    /// </summary>
    public string? StereoAngleInfo => SelectedStereoPose == null ? null : SelectedStereoPose.StereoAngleDeg.ToString("F1") + "°";

    public IReadOnlyList<GalriNor.Types.Geometry.Rectangle2I>? AlignmentGrids
    {
        get => SelectedPairIndex < 0 || SelectedPairIndex >= _alignmentGrids.Count ? null : _alignmentGrids[SelectedPairIndex];
        set
        {
            if (Equals(AlignmentGrids, value))
                return;
            _alignmentGrids[SelectedPairIndex] = value;
            OnPropertyChanged();
        }
    }

    #endregion

    public IImageCanvasView? ImageCanvas
    {
        get;
        private set
        {
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Only sets a flag; the save happens on the next refresh that receives images.
    /// </summary>
    public void RequestSaveVisibleImages()
    {
        _isSaveVisibleImagesRequested = true;
    }

    public void SetCanvas(IImageCanvasView imageCanvas)
    {
        // If a pair was selected before the canvas existed, the sizes are already known and are
        // applied now; otherwise the SelectedCameraPair setter applies them later.
        ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));
        if (_cameraImageSizes != null)
            ImageCanvas.InitializeImages(_cameraImageSizes);
    }

    public async Task InitializeAsync(IReadOnlyList<StereoCameraInfoDto> selectedCameraPairs,
        IReadOnlyList<(IComputedCameraModel, IComputedCameraModel)> cameraModels,
        CalibrationSettingsDto calibrationSettings, string? originalCalibrationId)
    {
        // Only the camera models are null-checked here; an empty pair list makes First below
        // throw.
        if (cameraModels == null) 
            throw new ArgumentNullException(nameof(cameraModels));
        
        AvailableCameraPairs = selectedCameraPairs;
        _alignmentGrids.Clear();
        // The per-pair lists must be sized before SelectedCameraPair is set, because its setter
        // indexes _detectedGridDtos with SelectedPairIndex.
        _alignmentGrids.AddRange(new IReadOnlyList<GalriNor.Types.Geometry.Rectangle2I>[AvailableCameraPairs.Count]);
        _computedStereoPoses.Clear();
        _computedStereoPoses.AddRange(new IComputedCalibration3D?[AvailableCameraPairs.Count]);
        _detectedGridDtos.Clear();
        _detectedGridDtos.AddRange(new (DetectedGridDto, DetectedGridDto)?[AvailableCameraPairs.Count]);
        
        _cameraModels = cameraModels;
        // Set before LengthUnitName is raised and before GetGridInfo can run; both read these
        // settings.
        _calibrationSettings = calibrationSettings;
        GridUnitDistance = calibrationSettings.GridInfo.UnitDistance;
        OnPropertyChanged(nameof(LengthUnitName));
        // Selecting the first pair fills the overlays, image sizes and canvas for it.
        SelectedCameraPair = selectedCameraPairs.First();

        _alignmentGrids.Clear();
        _alignmentGrids.AddRange(new IReadOnlyList<GalriNor.Types.Geometry.Rectangle2I>[AvailableCameraPairs.Count]);
        _cameraModels = cameraModels;

        // This is evaluated from the collection as it is at this point, and again after the
        // earlier coordinate systems are loaded below.
        IsOriginalCoordinateSystemAvailable = _originalCoordinateSystemVms.Count > 0;
        IsOriginalCoordinateSystemVisible = true;
        IsModificationOfExisting = originalCalibrationId != null;
        if (originalCalibrationId != null)
        {
            // The result is expected to hold two coordinate systems per pair in pair order,
            // matching the indexing in RefreshOriginalCoordinateSystemsIfAny.
            var request = new GetCoordinateSystems3dForFile(originalCalibrationId,
                0, null, null);
            // ConfigureAwait(true) keeps the continuation on the captured context, so the
            // observable collections refreshed below are changed on that same context.
            var dtos = await _mediator.Send(request).ConfigureAwait(true);
            _originalCoordinateSystemDtos = dtos;
            RefreshOriginalCoordinateSystemsIfAny();
            IsOriginalCoordinateSystemAvailable = _originalCoordinateSystemVms.Count > 0;
        }
    }
    
    /// <summary>
    /// This step has nothing to persist; its results are exposed through ComputedStereoPoses.
    /// </summary>
    public Task CommitAsync()
    {
        return Task.CompletedTask;
    }

    public Task OnActivateAsync()
    {
        return Task.CompletedTask;
    }

    public Task OnDeactivateAsync()
    {
        return Task.CompletedTask;
    }

    public IReadOnlyList<IComputedCalibration3D?> ComputedStereoPoses => _computedStereoPoses;
    
    /// <summary>
    /// Every pair must have a computed pose. With an empty list, Any returns false, so no error is
    /// reported.
    /// </summary>
    public string? GetValidationErrors()
    {
        if (_computedStereoPoses.Any(item => item == null))
            return Strings.CannotProceedCalibrationNotComputed;
        return null;
    }

    private async Task DetectCalibrationGridAsync()
    {
        if (SelectedCameraPair == null)
            throw new ArgumentNullException(nameof(SelectedCameraPair));
        if (_cameraModels == null)
            throw new ArgumentNullException(nameof(_cameraModels));

        // Captured so that each await below can check whether the user switched pairs meanwhile;
        // results are then dropped rather than written into the other pair's slot.
        var pair = SelectedCameraPair;
        var grids = _detectedGridDtos[SelectedPairIndex];
        if (grids != null)
        {
            // Re-detecting replaces the stored result, so the user must confirm first.
            if (!(await _dialogService.ShowQuestion(Strings.GridAlreadyDetected, Strings.GridAlreadyDetectedSingleDistance)).IsAffirmative())
                return;
            if (!ReferenceEquals(pair, SelectedCameraPair))
                return;
        }
        
        // The old result is discarded before the new detection, so a failed or abandoned detection
        // leaves this pair with no grid.
        _detectedGridDtos[SelectedPairIndex] = null;
        ClearDetectedGridInfo();
        // A null message clears any error shown from an earlier detection.
        OnErrorMessageRequested(null);
        
        // Get camera images for detecting the grid
        var cameraIds = SelectedCameraPair.GetCameraIds();
        var request = new GetLastCameraImages(false, cameraIds);
        // The images are disposed at the end of the method, after both detections have finished
        // with them.
        using var images = await _mediator.Send(request);
        if (images == null)
            return;
        if (!ReferenceEquals(pair, SelectedCameraPair))
            return;
        
        // Detect grids, update overlays, recompute stereo pose
        using var cts = new CancellationTokenSource();
        // Both cameras are detected at the same time. The first image goes with Item1 of the
        // pair's camera models and the second with Item2, in the order returned by GetCameraIds.
        var task1 = DetectCalibrationGridAsync(images[0], _cameraModels[SelectedPairIndex].Item1, cts.Token);
        var task2 = DetectCalibrationGridAsync(images[1], _cameraModels[SelectedPairIndex].Item2, cts.Token);
        var detectionResults = await Task.WhenAll(task1, task2);
        if (!ReferenceEquals(pair, SelectedCameraPair))
            return;
        // The pair is stored only when both cameras found the grid, because the pose needs both.
        if (detectionResults[0].Item1 != null && detectionResults[1].Item1 != null)
            _detectedGridDtos[SelectedPairIndex] = (detectionResults[0].Item1, detectionResults[1].Item1);
        else
            _detectedGridDtos[SelectedPairIndex] = null;
        // Overlays are still drawn for whichever camera succeeded, so a one-sided failure stays
        // visible.
        DisplayDetectedCalibrationGrids(detectionResults[0].Item1, detectionResults[1].Item1);

        var coordInfos = detectionResults.Select(g => g.Item1?.CoordInfo).ToArray();
        DisplayDetectedCoordinateSystems(coordInfos[0], coordInfos[1]);
        
        var gridResults = detectionResults.Select(r => r.Item2).ToArray();
        NotifyDetectionErrors(gridResults);

        // Yields null when no pair of grids is stored, which clears any pose from an earlier
        // detection.
        _computedStereoPoses[SelectedPairIndex] = TryComputeStereoPose();
        OnPropertyChanged(nameof(CalibrationErrorPx));
        OnPropertyChanged(nameof(DistanceBetweenCamerasInfo));
        OnPropertyChanged(nameof(StereoAngleInfo));
    }

    private async Task<(DetectedGridDto?, MarkerDetectionResultDto)> DetectCalibrationGridAsync(GalriNor.Types.Grid.CameraImageB image,
        IComputedCameraModel model, CancellationToken ct)
    {
        var gridInfo = GetGridInfo();
        // Each call builds its own grid info, so both detections use the current GridUnitDistance.
        return await _gridDetectionService.TryDetectAsync(image.Image, gridInfo, model, ct);
    }
    
    private IComputedCalibration3D? TryComputeStereoPose()
    {
        if (_selectedCameraPair == null)
            throw new ArgumentNullException(nameof(_selectedCameraPair));
        if (_cameraModels == null)
            throw new ArgumentNullException(nameof(_cameraModels));
        if (_cameraImageSizes == null)
            throw new ArgumentNullException(nameof(_cameraImageSizes));
        
        var grids = _detectedGridDtos[SelectedPairIndex];
        if (grids == null)
            return null;

        var gridInfo = GetGridInfo();
        // A single grid pair is passed as a one-element sequence, together with both models and
        // both image sizes of the selected pair.
        return _calibrationService.Compute(
            new[] { grids.Value },
            gridInfo,
            _cameraModels[SelectedPairIndex].Item1,
            _cameraModels[SelectedPairIndex].Item2,
            _cameraImageSizes[0],
            _cameraImageSizes[1]);
    }

    /// <summary>
    /// Returns a copy of the calibration grid info with the unit distance
    /// set to <see cref="GridUnitDistance"/>.
    /// </summary>
    private CalibrationGridInfoDto GetGridInfo()
    {
        if (_calibrationSettings == null)
            throw new ArgumentNullException(nameof(_calibrationSettings));
        // Works on a copy, so overriding the unit distance leaves the stored settings unchanged.
        var gridInfo = CalibrationGridInfoDto.CreateFrom(_calibrationSettings.GridInfo);
        gridInfo.UnitDistance = GridUnitDistance;
        return gridInfo;
    }
    
    private void NotifyDetectionErrors(IReadOnlyList<MarkerDetectionResultDto> detectionResults)
    {
        // Drops successful results and merges duplicates, so an error reported by both cameras is
        // listed once.
        var messages = detectionResults
            .Where(r => r != MarkerDetectionResultDto.Ok)
            .Distinct()
            .ToArray();
        // When both results are Ok, this joins nothing and produces an empty string rather than
        // null.
        var msg = string.Join(Environment.NewLine, messages.Select(r => r.GetDescription()));
        OnErrorMessageRequested(msg);
    }

    public async Task<bool> RefreshShownImagesAsync(bool isNewSecond)
    {
        if (ImageCanvas == null)
            throw new ArgumentNullException(nameof(ImageCanvas));
        
        // Get latest live images from camera service
        if (SelectedCameraPair == null)
            throw new ArgumentNullException(nameof(SelectedCameraPair));
        var cameraIds = SelectedCameraPair.GetCameraIds();
        // Unlike the detection request, this passes true to GetLastCameraImages; the images are
        // disposed when the method returns.
        using var images = await _mediator.Send(new GetLastCameraImages(true, cameraIds)).ConfigureAwait(true);
        if (images == null)
            return true;

        // Show updated images
        var imageArray = images.Select(img => img.Image).ToArray();
        ImageCanvas.UpdateImages(imageArray);
        
        // Save images when requested
        if (_isSaveVisibleImagesRequested)
        {
            // The flag is cleared before the save is awaited, so a refresh that starts during the
            // save does not save the same request twice.
            _isSaveVisibleImagesRequested = false;
            await _visibleImagesStorageService.SaveImagesAsync(imageArray);
        }

        return true;
    }

    public void Cleanup()
    {
        // The per-pair lists and settings are emptied before SelectedCameraPair is cleared; the
        // setter returns early on null, so it never indexes them.
        _alignmentGrids.Clear();
        _computedStereoPoses.Clear();
        _detectedGridDtos.Clear();

        _cameraModels = null;
        _calibrationSettings = null;
        _cameraImageSizes = null;

        // An empty size array removes the images from the canvas.
        ImageCanvas?.InitializeImages([]);
        ImageCanvas?.ResetToolbarToDefault();

        SelectedCameraPair = null;
        AvailableCameraPairs = null;

        IsModificationOfExisting = false;
        
        GridUnitDistance = 0;

        ClearDetectedGridInfo();

        _originalCoordinateSystemDtos = null;
        _originalCoordinateSystemVms.Clear();
        IsOriginalCoordinateSystemAvailable = false;
        IsOriginalCoordinateSystemVisible = false;
    }

    public event EventHandler<ErrorMessageRequestedEventArgs>? ErrorMessageRequested;
    /// <summary>
    /// A null message clears the displayed error; any other text replaces it.
    /// </summary>
    private void OnErrorMessageRequested(string? errorMessage)
    {
        var args = new ErrorMessageRequestedEventArgs(errorMessage);
        ErrorMessageRequested?.Invoke(this, args);
    }
    
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name when none is given.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        var args = new PropertyChangedEventArgs(propertyName);
        PropertyChanged?.Invoke(this, args);
    }

    private void DisplayDetectedCalibrationGrids(params DetectedGridDto?[] detectedGrids)
    {
        // The array index is the camera index, 0 or 1. Null entries are skipped but keep their
        // index, so a grid found only in the second image is still tagged 1.
        for (var i = 0; i < detectedGrids.Length; i++)
        {
            var detectedGrid = detectedGrids[i];
            if (detectedGrid == null)
                continue;

            // Appends to the overlay without clearing it; callers clear it first through
            // ClearDetectedGridInfo.
            var vm = new CalibrationGridViewModel(detectedGrid, i);
            _detectedCalibGridVms.Add(vm);
        }
    }

    private void DisplayDetectedCoordinateSystems(params CoordinateSystemPointsDto?[] coordInfos)
    {
        DisplayCoordinateSystems(coordInfos, _detectedCoordinateSystemVms);
    }

    private void RefreshOriginalCoordinateSystemsIfAny()
    {
        if (_originalCoordinateSystemDtos == null)
            return;

        // For example, selected pair index 1 reads entries 2 and 3 of the flat list.
        var dtosToDisplay = new[]
        {
            _originalCoordinateSystemDtos[SelectedPairIndex * 2], _originalCoordinateSystemDtos[SelectedPairIndex * 2 + 1]
        };
        // Only the original overlay is replaced here; the detected overlays are left unchanged.
        _originalCoordinateSystemVms.Clear();
        DisplayCoordinateSystems(dtosToDisplay, _originalCoordinateSystemVms);
    }

    private static void DisplayCoordinateSystems(IReadOnlyList<CoordinateSystemPointsDto?> coordInfos,
        ICollection<ICoordinateSystemViewModel> overlay)
    {
        for (var i = 0; i < coordInfos.Count; i++)
        {
            var coordInfo = coordInfos[i];
            if (coordInfo == null)
                continue;
            // The position in the list becomes the camera index of the overlay, as with the
            // detected grids.
            overlay.Add(new CoordinateSystemViewModel(coordInfo, i));
        }
    }

    private void ClearDetectedGridInfo()
    {
        // Leaves the original coordinate systems in place, since those come from the earlier
        // calibration and not from detection.
        _detectedCalibGridVms.Clear();
        _detectedCoordinateSystemVms.Clear();
    }
}
