/*
 * Drives one step of a 2D calibration wizard. OnInitializeAsync must run first: it loads the
 * global calibration settings and the camera selection, and seeds the grid background, unit
 * distance, origins distance and grid position. DetectCalibrationGridCommand takes the last image
 * from each selected camera and detects the grid in each one in parallel. It fills the shared grid
 * and coordinate-system lists and, when no camera reports an error, computes one 2D calibration
 * per camera. ValidateCommand, enabled only once that calibration exists, collects an image batch,
 * checks the scale against a certified length and may apply a compensation factor to every
 * calibration. Errors reach the wizard as text through ErrorsChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.DataTypes;
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.Options;
using MideNia.Common.Wizard;
using MideNia.Calibration.Resources;
using Prism.Commands;
using Utils.Wpf.Ui.Dialogs;
using MaterialDesignThemes.Wpf;
using MediatR;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels;
using Utils.Logger;
using Privenex.WpfUtils.Tasks;
using Nito.Mvvm;
using Utils.Common.Extensions;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// Step of the coordinate system wizard used to configure and detect the calibration grid
/// and compute the 2D calibration using the monocular camera coordinate-system strategy.
/// </summary>
public class MonoGridCoordinateSystemStrategyVm : IMonoCoordinateSystemStrategyVm, IActivatableViewModel, IWizardStepVm, INotifyPropertyChanged
{
    private readonly IMediator _mediator;
    private readonly IDialogService _dialogService;
    private readonly IGridDetectionService _gridDetectionService;
    private readonly IMonoCalibrationService _monoCalibrationService;
    private readonly IImageBatchCollectorFactory _imageBatchCollectorFactory;
    private readonly ISuccessfulCoordinateSystemDetectionFinder _successfulCoordinateSystemDetectionFinder;
    private readonly IScaleValidationService _scaleValidationService;
    private static readonly ILogger Log = LogManager.GetLogger(typeof(MonoGridCoordinateSystemStrategyVm));
    /// <summary>
    /// Created in OnInitializeAsync and cleared by Cleanup. ValidateAsync throws if it is still
    /// null.
    /// </summary>
    private IImageBatchCollector? _imageBatchCollector;
    private string? _lengthUnitName;
    /// <summary>
    /// Starts as an already completed task so bindings have a non-null task before the first
    /// detection.
    /// </summary>
    private NotifyTask _detectCalibrationGridTask = NotifyTask.Create(Task.CompletedTask);
    private IReadOnlyList<CameraInfoDto>? _selectedCameraInfos;
    private IReadOnlyList<IComputedCameraModel>? _selectedCameraModels;
    private CalibrationSettingsDto? _calibrationSettings;
    private IList<ICalibrationGridViewModel>? _detectedGridVms;
    private IList<ICoordinateSystemViewModel>? _detectedCoordinateSystems;
    private IReadOnlyList<IComputedCalibration2D>? _computedCalibration;
    /// <summary>
    /// Set true only when a validation run reaches its end without returning early. It is reset by
    /// each new detection and at the start of each validation, and it decides whether ValidateAsync
    /// asks before overriding an earlier result.
    /// </summary>
    private bool _isCalibrationValidated;
    private bool _isActivated;
    private GridPositionViewModel? _selectedGridPosition;
    private CalibrationGridBackgroundType _gridBackground;
    private double _gridUnitDistance;
    private double _originsDistance;
    private bool _isOriginsDistanceVisible;
    private string? _avgReprojectionErrors;
    private bool _isScaleValidationEnabled;
    private string? _workingDistancesInfo;
    private string? _pixelSizesInfo;

    public MonoGridCoordinateSystemStrategyVm(
        IMediator mediator,
        IDialogService dialogService,
        IGridDetectionService gridDetectionService,
        IMonoCalibrationService monoCalibrationService,
        IImageBatchCollectorFactory imageBatchCollectorFactory,
        ISuccessfulCoordinateSystemDetectionFinder successfulCoordinateSystemDetectionFinder,
        IScaleValidationService scaleValidationService)
    {
        _mediator = mediator;
        _dialogService = dialogService;
        _gridDetectionService = gridDetectionService;
        _monoCalibrationService = monoCalibrationService;
        _imageBatchCollectorFactory = imageBatchCollectorFactory;
        _successfulCoordinateSystemDetectionFinder = successfulCoordinateSystemDetectionFinder;
        _scaleValidationService = scaleValidationService;
        // Built once and kept for the whole life of the view model. OnInitializeAsync refreshes
        // its values from the default scale-validation settings.
        ScaleValidationOptions = new ScaleValidationOptions(mediator, true);
        // Each execution replaces DetectCalibrationGridTask with a new NotifyTask, so the view can
        // bind to the state of the latest run.
        DetectCalibrationGridCommand = new DelegateCommand(() => DetectCalibrationGridTask =
            NotifyTask.Create(DetectCalibrationGridAsync).WithLogger(Log));
        // The task returned by ValidateAsync is not stored. CanExecute follows
        // HasComputedCalibration, and ObservesProperty re-queries it only when PropertyChanged is
        // raised for that name, which the code does by hand.
        ValidateCommand = new DelegateCommand(() => ValidateAsync().WithLogger(Log), () => HasComputedCalibration)
            .ObservesProperty(() => HasComputedCalibration);
    }

    public bool IsActivated
    {
        get => _isActivated;
        set
        {
            if (_isActivated == value) return;
            _isActivated = value;
            OnPropertyChanged();
        }
    }

    public NotifyTask DetectCalibrationGridTask
    {
        get => _detectCalibrationGridTask;
        private set
        {
            if (Equals(_detectCalibrationGridTask, value)) return;
            _detectCalibrationGridTask = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Computed from _computedCalibration and has no setter. Every change to that field must be
    /// followed by OnPropertyChanged(nameof(HasComputedCalibration)), or ValidateCommand keeps a
    /// stale enabled state.
    /// </summary>
    public bool HasComputedCalibration => _computedCalibration != null;

    public GridPositionViewModel? SelectedGridPosition
    {
        get => _selectedGridPosition;
        private set
        {
            if (Equals(_selectedGridPosition, value)) return;
            _selectedGridPosition = value;
            // GridDistanceToReferencePlane is derived from the selected position, so its change is
            // raised together with this one.
            OnPropertyChanged(nameof (GridDistanceToReferencePlane));
            OnPropertyChanged();
        }
    }

    public CalibrationGridBackgroundType GridBackground
    {
        get => _gridBackground;
        set
        {
            if (_gridBackground == value) return;
            _gridBackground = value;
            OnPropertyChanged();
        }
    }

    public double GridUnitDistance
    {
        get => _gridUnitDistance;
        set
        {
            if (_gridUnitDistance == value) return;
            _gridUnitDistance = value;
            OnPropertyChanged();
        }
    }

    public double OriginsDistance
    {
        get => _originsDistance;
        set
        {
            if (_originsDistance == value) return;
            _originsDistance = value;
            OnPropertyChanged();
        }
    }

    public bool IsOriginsDistanceVisible
    {
        get => _isOriginsDistanceVisible;
        private set
        {
            if (_isOriginsDistanceVisible == value) return;
            _isOriginsDistanceVisible = value;
            OnPropertyChanged();
        }
    }

    public string? AvgReprojectionErrors
    {
        get => _avgReprojectionErrors;
        private set
        {
            // An ordinal comparison, so only an exact text change raises PropertyChanged.
            if (string.Equals(_avgReprojectionErrors, value, StringComparison.Ordinal)) return;
            _avgReprojectionErrors = value;
            OnPropertyChanged();
        }
    }

    public bool IsScaleValidationEnabled
    {
        get => _isScaleValidationEnabled;
        private set
        {
            if (_isScaleValidationEnabled == value) return;
            _isScaleValidationEnabled = value;
            OnPropertyChanged();
        }
    }

    public ScaleValidationOptions ScaleValidationOptions { get; }

    public ICommand DetectCalibrationGridCommand { get; }

    public ICommand ValidateCommand { get; }

    /// <summary>
    /// Carries the text to show to the user. An empty string clears any message shown before, as
    /// NotifyDetectionErrors does when nothing failed and ValidateAsync does before it starts.
    /// </summary>
    public event EventHandler<string>? ErrorsChanged;

    public async Task OnInitializeAsync(
        SharedCalibration2dWizardData sharedData,
        IList<ICalibrationGridViewModel> detectedCalibGrids,
        IList<ICoordinateSystemViewModel> detectedCoordinateSystems)
    {
        // Both earlier wizard steps must be set. Their selected strategy and cameras are read
        // below.
        if (sharedData.CoordinateSystemStrategySelectionStep == null)
            throw new InvalidOperationException("Logic error - coordinate system strategy selection step is not set.");

        if (sharedData.CameraSelectionStep == null)
            throw new InvalidOperationException("Logic error - camera selection step is not set.");

        // A new collector is taken for each initialization. The grid and coordinate-system lists
        // are kept by reference, so detection fills the caller's own collections.
        _imageBatchCollector = _imageBatchCollectorFactory.Create();
        _detectedGridVms = detectedCalibGrids;
        _detectedCoordinateSystems = detectedCoordinateSystems;
        GlobalCalibrationSettingsDto globalSettings = await _mediator.Send(new GetGlobalCalibrationSettings());
        _calibrationSettings = globalSettings.DefaultSettings;
        // These setters raise PropertyChanged, so the view shows the defaults loaded from the
        // global settings.
        GridBackground = _calibrationSettings.GridInfo.LightBackground
            ? CalibrationGridBackgroundType.Light
            : CalibrationGridBackgroundType.Dark;
        GridUnitDistance = _calibrationSettings.GridInfo.UnitDistance;
        OriginsDistance = _calibrationSettings.CamerasDistance;
        // The grid position depends on the strategy chosen in the earlier step. Its grid and
        // specimen thickness come from the defaults and feed GetGridOffset.
        SelectedGridPosition = new GridPositionViewModel(sharedData.CoordinateSystemStrategySelectionStep.SelectedStrategy)
        {
            GridThickness = _calibrationSettings.GridThickness,
            SpecimenThickness = _calibrationSettings.SpecimenThickness
        };
        _lengthUnitName = sharedData.UnitName;
        _selectedCameraInfos = sharedData.CameraSelectionStep.GetSelectedCameras();
        _selectedCameraModels = await sharedData.CameraSelectionStep.LoadCameraModelsAsync();
        // The distance between origins is only used with more than one camera. For a single camera
        // the field is hidden.
        IsOriginsDistanceVisible = _selectedCameraInfos.Count > 1;
        // Scale validation is offered only when the default grid is fiducial and the default scale
        // settings ask for a certified grid.
        IsScaleValidationEnabled = _calibrationSettings.GridInfo.IsGridFiducial &&
            globalSettings.ScaleValidationDefaultSettings.UseCertifiedGrid;
        ScaleValidationOptions.UpdateFromDto(globalSettings.ScaleValidationDefaultSettings.Options);
    }

    public async Task OnActivateAsync()
    {
        // The options are activated before their flag is set. OnDeactivateAsync clears the flag
        // first and then deactivates them, in reverse order.
        await ScaleValidationOptions.OnActivateAsync();
        ScaleValidationOptions.IsActivated = true;
    }

    public async Task OnDeactivateAsync()
    {
        ScaleValidationOptions.IsActivated = false;
        await ScaleValidationOptions.OnDeactivateAsync();
    }

    /// <summary>
    /// Drops the data loaded by OnInitializeAsync and the computed results. The grid background,
    /// unit distance and origins distance are kept, because the next initialization seeds them
    /// again.
    /// </summary>
    public void Cleanup()
    {
        _imageBatchCollector = null;
        _detectedGridVms = null;
        _detectedCoordinateSystems = null;
        _calibrationSettings = null;
        _selectedCameraInfos = null;
        _selectedCameraModels = null;
        _lengthUnitName = null;
        _computedCalibration = null;
        // Raised by hand so that ValidateCommand disables now that the calibration is gone.
        OnPropertyChanged(nameof (HasComputedCalibration));
        _isCalibrationValidated = false;
        AvgReprojectionErrors = null;
        WorkingDistancesInfo = null;
        PixelSizesInfo = null;
    }

    public string InfoLabel => Strings.FocusCamerasAdjustFSPShutterDetectGrid;

    public string? WorkingDistancesInfo
    {
        get => _workingDistancesInfo;
        private set
        {
            if (string.Equals(_workingDistancesInfo, value, StringComparison.Ordinal)) return;
            _workingDistancesInfo = value;
            OnPropertyChanged();
        }
    }

    public string? PixelSizesInfo
    {
        get => _pixelSizesInfo;
        private set
        {
            if (string.Equals(_pixelSizesInfo, value, StringComparison.Ordinal)) return;
            _pixelSizesInfo = value;
            OnPropertyChanged();
        }
    }

    public PackIconKind InfoIconKind => PackIconKind.Information;

    /// <summary>
    /// Gives 0 when no grid position has been chosen yet.
    /// </summary>
    public double GridDistanceToReferencePlane => SelectedGridPosition?.GetGridOffset() ?? 0;

    /// <summary>
    /// A null result means the step has no errors. Without a calibration, the step reports one.
    /// </summary>
    public string? GetValidationErrors() =>
        HasComputedCalibration ? null : Strings.CalibrationNotComputed;

    /// <summary>
    /// Throws instead of returning an empty list, so callers must check HasComputedCalibration
    /// first.
    /// </summary>
    public IReadOnlyList<IComputedCalibration2D> GetComputedCalibrations() =>
        _computedCalibration ?? throw new InvalidOperationException("Calibration has not been computed yet.");

    /// <summary>
    /// Every detection starts from empty results. A run that fails or is stopped leaves no
    /// calibration, so ValidateCommand stays disabled until a detection succeeds completely.
    /// </summary>
    private async Task DetectCalibrationGridAsync()
    {
        if (_selectedCameraInfos == null)
            throw new InvalidOperationException("Logic error - selected camera DTOs are not set.");

        if (_detectedGridVms == null)
            throw new InvalidOperationException("Logic error - detected calibration grids are not set.");

        if (_detectedCoordinateSystems == null)
            throw new InvalidOperationException("Logic error - detected coordinate systems are not set.");

        if (_selectedCameraModels == null)
            throw new InvalidOperationException("Logic error - camera models are not set.");

        if (SelectedGridPosition == null)
            throw new InvalidOperationException("Logic error - selected grid position is not set.");

        // Asks before an existing calibration and its scale validation are thrown away.
        if (HasComputedCalibration)
        {
            var overrideResult = await _dialogService.ShowQuestion(Strings.GridAlreadyDetected,
                Strings.GridAlreadyDetectedSingleDistance);

            if (overrideResult.IsNegative())
                return;
        }

        // The shared lists and the info texts are cleared before anything new is detected, so
        // nothing stale from an earlier run stays on screen.
        _detectedGridVms.Clear();
        _detectedCoordinateSystems.Clear();
        _computedCalibration = null;
        WorkingDistancesInfo = null;
        PixelSizesInfo = null;
        // Passing an empty list raises ErrorsChanged with an empty string, which clears the errors
        // of the previous run.
        NotifyDetectionErrors(Array.Empty<MarkerDetectionResultDto>());

        try
        {
            var cameraIds = _selectedCameraInfos.Select(info => info.CameraId).ToArray();
            // The returned images are disposed at the end of the try block. A null result ends the
            // run quietly, and the finally block still raises HasComputedCalibration.
            using var images = await _mediator.Send(new GetLastCameraImages(false, cameraIds));

            if (images is null)
                return;

            var gridInfo = GetGridInfo();
            // Each image is paired with the camera model at the same index, so the images must
            // come back in the same order as cameraIds. Task.WhenAll keeps that order in
            // detectionResults.
            var detectionResults = await Task.WhenAll(images.Select((img, i) =>
                _gridDetectionService.TryDetectAsync(img.Image, gridInfo, _selectedCameraModels[i], CancellationToken.None)));
            // Item1 is the detected grid and can be null. Item2 is the result code checked below.
            var detectedGrids = detectionResults.Select(r => r.Item1).ToArray();

            // Grids and reprojection errors are displayed even when some cameras failed, so the
            // user can see which camera went wrong.
            AvgReprojectionErrors = GetAvgReprojectionErrors(detectedGrids);
            CalibrationUtils.DisplayDetectedCalibrationGrids(detectedGrids, _detectedGridVms);
            CalibrationUtils.DisplayDetectedCoordinateSystems(detectedGrids.Select(g => g?.CoordInfo).ToArray(),
                _detectedCoordinateSystems, OriginsDistance);

            var detectionErrors = detectionResults.Select(r => r.Item2).ToArray();

            // Any result other than Ok stops the run here, so a calibration is only computed when
            // every camera detected the grid.
            if (NotifyDetectionErrors(detectionErrors))
                return;

            var grids = detectedGrids.Select(grid => grid).ToArray();
            var gridOffset = SelectedGridPosition.GetGridOffset();
            // One calibration is computed per camera. The offset comes from the grid position and
            // the origins distance places the cameras relative to each other.
            _computedCalibration = _monoCalibrationService.ComputeCalibration(_selectedCameraModels, grids, _selectedCameraInfos, gridInfo, gridOffset, OriginsDistance);
            UpdateInfos();
            // A new calibration always needs a new scale validation.
            _isCalibrationValidated = false;
        }
        catch (Exception e)
        {
            // Failures are logged and reported with the exception message. The finally block
            // notifies HasComputedCalibration on every path, early returns included.
            Log.Error($"The computation of 2D calibration from the detected grid failed.", e);
            ErrorsChanged?.Invoke(this, Strings.ComputationFailed + Environment.NewLine + e.Message);
        }
        finally
        {
            OnPropertyChanged(nameof (HasComputedCalibration));
        }
    }

    /// <summary>
    /// Checks the computed scale against a certified length measured in a fresh image batch. If
    /// compensation is needed and the user accepts, the factor is applied to every computed
    /// calibration.
    /// </summary>
    private async Task ValidateAsync()
    {
        if (_imageBatchCollector == null)
            throw new InvalidOperationException("Logic error - ImageBatchCollector must be initialized.");

        if (_selectedCameraInfos == null)
            throw new InvalidOperationException("Logic error - selected camera DTOs are not set.");

        if (_selectedCameraModels == null)
            throw new InvalidOperationException("Logic error - camera models are not set.");

        if (_computedCalibration == null)
            throw new InvalidOperationException("Logic error - calibration has not been computed yet.");

        if (SelectedGridPosition == null)
            throw new InvalidOperationException("Logic error - selected grid position is not set.");

        // Asks before replacing a scale that was already validated or applied.
        if (_isCalibrationValidated)
        {
            var overrideConfirmed = await _dialogService.ShowQuestion(Strings.ScaleAlreadyApplied, Strings.ScaleAlreadyAppliedOverride);

            if (overrideConfirmed.IsNegative())
                return;
        }

        // Warns before an acquisition that the options flag as too long, and lets the user stop.
        if (ScaleValidationOptions.IsAcquisitionTimeTooLong)
        {
            var confirmed = await _dialogService.ShowQuestion(Common.Resources.Strings.Warning,
                ScaleValidationOptions.AcquisitionTimeTooltip + " " + Common.Resources.Strings.DoYouWantToContinue);

            if (confirmed.IsNegative())
                return;
        }

        // The factor is reset to 1 before measuring. For example, a factor of 1.002 applied
        // earlier is removed, so the new result is measured on the uncompensated calibration. If
        // the run is cancelled or fails, the calibration stays at 1 and is not marked validated.
        _isCalibrationValidated = false;

        foreach (var calibration in _computedCalibration)
            calibration.ChangeScaleCompensationFactor(1);

        UpdateInfos();
        // Clears any earlier error text before the new run.
        ErrorsChanged?.Invoke(this, string.Empty);

        try
        {
            // The token goes to the progress dialog, so cancelling that dialog stops the wait for
            // images.
            using var cts = new CancellationTokenSource();
            ScaleValidationResultDto validationResult;

            using (_dialogService.ShowProgressDialog(Common.Resources.Strings.ScaleValidationInProgress, true, cts))
            {
                var cameraIds = _selectedCameraInfos.Select(info => info.CameraId).ToList();
                using var imagesByCamera = await _imageBatchCollector.WaitForImagesAsync(cameraIds, ScaleValidationOptions.ImageCount,
                    cts.Token);

                // A cancelled run returns without a message, and the factor stays at 1.
                if (cts.IsCancellationRequested)
                    return;

                // A null batch means too few images arrived in time.
                if (imagesByCamera == null)
                {
                    Log.Error("Image acquisition timed out before the required number of images was collected.");
                    ErrorsChanged?.Invoke(this, Common.Resources.Strings.ImageAcquisitionFailed);
                    return;
                }

                // Models and image sets are paired by index, so imagesByCamera must follow the
                // order of the selected cameras.
                var cameraImagesWithModels = _selectedCameraModels.Select((m, i) =>
                    new CameraImagesWithModelDto(m, imagesByCamera[i])).ToList();
                var gridInfo = GetGridInfo();
                // Gives the first camera whose grid was found in all of its images. Its
                // CameraIndex picks the calibration to validate below.
                var successfulDetection = await _successfulCoordinateSystemDetectionFinder.FindFirstValidCameraAsync(cameraImagesWithModels, gridInfo);

                if (successfulDetection == null)
                {
                    Log.Error("Grid was not successfully detected in all images for any camera.");
                    ErrorsChanged?.Invoke(this, Common.Resources.Strings.ScaleValidationInsufficientMeasurements);
                    return;
                }

                var gridOffset = SelectedGridPosition.GetGridOffset();
                // Only the calibration of the chosen camera is measured. The resulting factor is
                // later applied to every calibration.
                validationResult = _scaleValidationService.Validate(_computedCalibration[successfulDetection.CameraIndex], successfulDetection.CoordInfos, gridOffset, ScaleValidationOptions.CertifiedLength);
            }

            // There are three outcomes. If no compensation is needed, an info message is shown and
            // the run counts as validated. If compensation is needed but the result is invalid, a
            // failure message is shown and the run is not validated. Otherwise the user must
            // confirm before the factor is applied.
            if (validationResult.IsScaleCompensationRequired)
            {
                if (!validationResult.IsValid)
                {
                    await _dialogService.ShowInfo(Common.Resources.Strings.ScaleValidationFailed,
                        Strings.ScaleValidationErrorExceedsAllowedLimit);
                    return;
                }

                var dialogVm = new ScaleValidationResultDialogViewModel(validationResult,
                    Common.Resources.Strings.ApplyComputedScaleCompensationFactorQuestion);

                var result = await _dialogService.ShowCustomDialog(dialogVm, new DialogSettings { OkButtonText = Common.Resources.Strings.Apply });

                if (result.IsNegative())
                    return;

                foreach (var calibration in _computedCalibration)
                    calibration.ChangeScaleCompensationFactor(validationResult.ScaleCompensationFactor);

                UpdateInfos();
            }
            else
            {
                await _dialogService.ShowInfo(Common.Resources.Strings.ScaleValidationResults,
                    Common.Resources.Strings.ScaleValidationSuccessfulInfo);
            }

            // Reached only on the two paths that finish: no compensation was needed, or the factor
            // was applied.
            _isCalibrationValidated = true;
        }
        catch (Exception e)
        {
            Log.Error($"The scale validation of 2D calibration from the detected grid failed.", e);
            ErrorsChanged?.Invoke(this, Strings.ScaleValidationFailedDot + Environment.NewLine + e.Message);
        }
    }

    /// <summary>
    /// Rebuilds the working-distance and pixel-size texts from the current calibrations. It is
    /// called again after each factor change, because the factor changes these values.
    /// </summary>
    private void UpdateInfos()
    {
        if (_computedCalibration == null)
            throw new InvalidOperationException("Logic error - calibration has not been computed yet.");

        if (_lengthUnitName == null)
            throw new InvalidOperationException("Logic error - length unit name is not set.");

        WorkingDistancesInfo = CalibrationUtils.GetWorkingDistancesInfo(_computedCalibration, _lengthUnitName);
        PixelSizesInfo = CalibrationUtils.GetAveragePixelSizeInfo(_computedCalibration, _lengthUnitName);
    }

    /// <summary>
    /// Starts from the default grid settings and overrides them with the values the user can edit
    /// in this step and the wizard's length unit. Detection and validation therefore use the same
    /// grid description.
    /// </summary>
    private CalibrationGridInfoDto GetGridInfo()
    {
        if (_calibrationSettings == null)
            throw new InvalidOperationException("Logic error - calibration settings are not set.");

        var gridInfo = CalibrationGridInfoDto.CreateFrom(_calibrationSettings.GridInfo);
        gridInfo.LightBackground = GridBackground == CalibrationGridBackgroundType.Light;
        gridInfo.UnitDistance = GridUnitDistance;
        gridInfo.UnitName = _lengthUnitName;
        return gridInfo;
    }

    /// <summary>
    /// Drops Ok results and merges duplicates, then sends one description per line. For example,
    /// [Ok, E, E] gives the single line for E and returns true. ErrorsChanged is always raised, so
    /// an all-Ok list clears earlier errors.
    /// </summary>
    private bool NotifyDetectionErrors(IReadOnlyList<MarkerDetectionResultDto> detectionResults)
    {
        var detectionErrors = detectionResults.Where(r => r != MarkerDetectionResultDto.Ok).Distinct().ToArray();
        var errorsText = string.Join(Environment.NewLine, detectionErrors.Select(r => r.GetDescription()));
        ErrorsChanged?.Invoke(this, errorsText);
        return detectionErrors.Length > 0;
    }

    /// <summary>
    /// Uses the N2 format in the current culture and "-" for a missing grid. No grids give an empty
    /// string, one grid with 0.4567 gives "0.46", and two grids, one missing, give "[0.46; -]".
    /// </summary>
    private static string GetAvgReprojectionErrors(IReadOnlyList<DetectedGridDto?> grids) => grids.Count switch
    {
        0 => string.Empty,
        1 => grids[0]?.AvgReprojectionError.ToString("N2") ?? "-",
        _ => $"[{string.Join("; ", grids.Select(item => item?.AvgReprojectionError.ToString("N2") ?? "-"))}]"
    };

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the name of the calling property. Setters that notify another
    /// property pass that name explicitly.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
