/*
 * Runs the grid-definition calibration step: it detects the calibration grid at one or more
 * distances from the reference plane and keeps one DetectedGridInfo entry per detection. A
 * detection goes from DetectCalibrationGridAsync to the base class's DetectSingleGridAsync, which
 * calls back into the DetectGrid override here. That override uses the realtime grid service and,
 * when cameras are independent, fills cameras that found nothing from the previous result for the
 * same distance. InitializeAsync has to run first, since it sets the camera-independence flag, the
 * grid position and the single-distance mode that detection reads. Deleting an entry removes it
 * from the service, the per-distance cache and the bound list together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Devices;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Utils.Wpf.Ui.Dialogs;
using MideNia.Calibration.Resources;
using MideNia.Common.Options;

namespace MideNia.Calibration.ViewModels.Steps
{
  using static DialogResultExtensions;

  public sealed class CalibGridDefinitionVm : CalibGridDefinitionVmBase, ICalibGridDefinitionVm
  {
    #region CTORS

    public CalibGridDefinitionVm(
      IMediator mediator,
      IDialogService dialogService,
      ICameraControlViewModel cameraControlViewModel, IDeviceControlViewModel deviceControlViewModel) : base(mediator, dialogService,
      cameraControlViewModel, deviceControlViewModel)
    {
      if (CameraControlViewModel != null)
        CameraControlViewModel.IsIndependentShutterAvailable = true;

      // Default position until InitializeAsync replaces it in single-distance mode.
      SelectedGridPosition = GridPositionViewModel.Create(GridPosition.GridOnReferencePlane);

      // Both commands start an async task without awaiting it; WithLogger logs its failures, and
      // for deletion the failure is also shown through the dialog service with the
      // DeleteDetectedGridFailed text.
      DetectCalibrationGridCommand = new DelegateCommand(() => DetectCalibrationGridAsync().WithLogger(Log));
      DeleteDetectedGridInfoCommand = new DelegateCommand<DetectedGridInfo>(info =>
        DeleteGridInfoAsync(info)
          .WithLogger(Log,
            dialogService, Strings.DeleteDetectedGridFailed));
    }

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Explicit cast: a null service stays null, which DetectGrid and DeleteGridInfoAsync check,
    /// while a service of another type throws InvalidCastException here.
    /// </summary>
    private IRealtimeGridCalibrationService RealtimeGridCalibrationService => (IRealtimeGridCalibrationService) CalibrationService;
    /// <summary>
    /// In multi-distance mode this holds one entry per distance; in single-distance mode it is
    /// cleared before each detection, so it holds at most one.
    /// </summary>
    public ObservableCollection<DetectedGridInfo> DetectedGridInfos { get; } = new ObservableCollection<DetectedGridInfo>();

    #region CONTROLS BINDING 

    /// <summary>
    /// Copied from the configuration step in InitializeAsync; it is passed to the service and
    /// selects the gap-filling path in DetectGrid.
    /// </summary>
    private bool _camerasIndependent;
    private bool _isProgressDialogShown;

    /// <summary>
    /// Raises the inverse property too, so bindings on either one update.
    /// </summary>
    public bool IsProgressDialogShown
    {
      get => _isProgressDialogShown;
      set
      {
        if (_isProgressDialogShown == value)
          return;

        _isProgressDialogShown = value;
        OnPropertyChanged(nameof(IsNotProgressDialogShown));
        OnPropertyChanged(nameof(IsProgressDialogShown));
      }
    }

    public bool IsNotProgressDialogShown => !IsProgressDialogShown;

    private bool _isSingleDistanceCalibrated;

    /// <summary>
    /// Chooses the single-distance branch in DetectCalibrationGridAsync, where the distance comes
    /// from SelectedGridPosition rather than GridDistanceToReferencePlane.
    /// </summary>
    public bool IsSingleDistanceCalibrated
    {
      get => _isSingleDistanceCalibrated;
      set
      {
        if (_isSingleDistanceCalibrated == value)
          return;

        _isSingleDistanceCalibrated = value;
        OnPropertyChanged(nameof(IsSingleDistanceCalibrated));
      }
    }

    private decimal _gridDistanceToReferencePlane;
    /// <summary>
    /// The setter does not refresh the coordinate system; callers invoke OnGridDistanceChanged for
    /// that.
    /// </summary>
    public decimal GridDistanceToReferencePlane
    {
      get => _gridDistanceToReferencePlane;
      set
      {
        if (decimal.Equals(_gridDistanceToReferencePlane, value))
          return;

        _gridDistanceToReferencePlane = value;
        OnPropertyChanged(nameof(GridDistanceToReferencePlane));
      }
   
    }

    private GridPositionViewModel _selectedGridPosition;

    public GridPositionViewModel SelectedGridPosition
    {
      get => _selectedGridPosition;
      set
      {
        if (Equals(_selectedGridPosition, value))
          return;

        _selectedGridPosition = value;
        OnPropertyChanged(nameof(SelectedGridPosition));
      }
    }

    private DetectedGridInfo _lastDetectedGridInfo;
    /// <summary>
    /// Keyed by distance; DetectGrid reads it in independent-camera mode to supply grids for
    /// cameras that found none in a new attempt.
    /// </summary>
    private readonly Dictionary<decimal, GridDetectionResultDto> _lastDetectionResultForDistance = new Dictionary<decimal, GridDetectionResultDto>();

    public DetectedGridInfo LastDetectedGridInfo
    {
      get => _lastDetectedGridInfo;
      private set
      {
        if (Equals(_lastDetectedGridInfo, value))
          return;

        _lastDetectedGridInfo = value;
        OnPropertyChanged(nameof(LastDetectedGridInfo));
      }
    }


    #endregion

    #region COMMANDS

    public ICommand DetectCalibrationGridCommand { get; }
    public ICommand DeleteDetectedGridInfoCommand { get; }

    #endregion

    #endregion

    #region METHODS

    #region LIVE STATES AND TRANSITIONS

    public override async Task InitializeAsync(
      ICalib2dConfigurationStepVm configurationStep,
      ICalib2dCalibrationMethodStepVm calibrationMethodStep,
      IReadOnlyList<IComputedCalibration> cameraModels,
      string originalCalibrationId)
    {
      // Base initialization completes before the step-specific state below is derived.
      await base.InitializeAsync(configurationStep, calibrationMethodStep, cameraModels, originalCalibrationId).ConfigureAwait(true);

      _camerasIndependent = configurationStep.CamerasIndependent;

      if (calibrationMethodStep?.CalibrateSingleDistance == true)
      {
        var configuration = configurationStep.GetCalibrationSettings();

        SelectedGridPosition = GridPositionViewModel.Create(calibrationMethodStep.GridPosition);
        SelectedGridPosition.GridThickness = configuration.GridThickness;

        // All on an empty list returns true, so an empty model list counts as calibrated, while a
        // null list counts as not calibrated.
        IsSingleDistanceCalibrated = cameraModels != null && cameraModels.All((item => item.IsFocalLengthCalibrated));
      }
      else
        IsSingleDistanceCalibrated = false;

      // Refreshes with the current distance, which is 0 after Cleanup.
      OnGridDistanceChanged();
    }

    protected override async Task<ICalibrationService> CreateCalibrationServiceAsync(
      IReadOnlyList<CameraInfoDto> cameraInfoDtos,
      CalibrationSettingsDto calibrationSettings,
      IReadOnlyList<IComputedCalibration> computedCameraModels)
    {
      var command = new CreateRealtimeGridCalibrationService(cameraInfoDtos, calibrationSettings, computedCameraModels);
      return await Mediator.Send(command).ConfigureAwait(true);
    }

    public void OnGridDistanceChanged()
    {
      RefreshOriginalCoordinateSystem(GridDistanceToReferencePlane).WithLogger(Log);
    }

    #endregion

    protected override string GetMissingCalibrationsWarning()
    {
      return Strings.CannotFinishMissingCalibrations;
    }

    protected override IReadOnlyList<DetectedGridInfo> GetDetectedGridInfos()
    {
      return DetectedGridInfos;
    }

    /// <summary>
    /// Any entry, valid or failed, makes discarding ask for confirmation.
    /// </summary>
    public override bool ConfirmDiscard => DetectedGridInfos.Count > 0;

    private async Task DetectCalibrationGridAsync()
    {
      // -1 means the new entry is appended; the single-distance branch leaves it at -1, so the
      // result is added to the just-cleared list.
      int index = -1;
      decimal distanceToReferencePlane;
      if (IsSingleDistanceCalibrated)
      {
        if (DetectedGridInfos.Any(item => item.IsValid))
        {
          if (!await CanOverrideDetectedGridAsync(isSingleDistance: true).ConfigureAwait(true))
            return;
        }

        // The list is cleared after the user agrees, so single-distance mode never keeps more than
        // one entry.
        distanceToReferencePlane = (decimal) SelectedGridPosition.GetGridOffset();
        DetectedGridInfos.Clear();
      }
      else
      {
        distanceToReferencePlane = GridDistanceToReferencePlane;
        // Exact decimal match: detecting again at 50 replaces the entry at 50. A failed entry
        // there is replaced without asking, because only a valid one triggers the question.
        var gridInfo = DetectedGridInfos.FirstOrDefault(o => o.Distance == GridDistanceToReferencePlane);
        index = DetectedGridInfos.IndexOf(gridInfo);
        if (index != -1 && gridInfo?.IsValid == true)
        {
          if (!await CanOverrideDetectedGridAsync(isSingleDistance: false).ConfigureAwait(true))
            return;
        }
      }

      // DetectSingleGridAsync catches failures inside its try block and returns an entry instead,
      // so the flag is cleared after those failures too.
      IsProgressDialogShown = true;
      var detectedGridInfo = await DetectSingleGridAsync(distanceToReferencePlane).ConfigureAwait(true);
      IsProgressDialogShown = false;

      if (index == -1)
        DetectedGridInfos.Add(detectedGridInfo);
      else
        DetectedGridInfos[index] = detectedGridInfo;

      LastDetectedGridInfo = detectedGridInfo;
      // Validation errors are re-raised after every detection, because a failed entry can replace
      // a valid one.
      FireErrorsChanged();
    }

    protected override async Task<GridDetectionResultDto> DetectGrid(decimal distanceToReferencePlane)
    {
      if (RealtimeGridCalibrationService == null)
        throw new InvalidOperationException("Calibration service must be available at this point.");

      var result = await RealtimeGridCalibrationService.DetectCameraGridsAsync(distanceToReferencePlane, _camerasIndependent).ConfigureAwait(true);

      // With dependent cameras, or a single grid slot, the result is returned unchanged and the
      // cache is not touched.
      if (!_camerasIndependent || result.DetectedGrids.Count == 1)
        return result;

      // Each null slot takes the grid at the same camera index from the last result for this
      // distance, and the merged result is marked Valid. Example: last [A, B] and new [A2, null]
      // give [A2, B].
      if (_lastDetectionResultForDistance.TryGetValue(distanceToReferencePlane, out var lastResult))
      {
        result = new GridDetectionResultDto(
          result.DetectedGrids.Select((dto, id) => dto ?? lastResult.DetectedGrids[id]).ToList(),
          DetectedGridValidityType.Valid);
      }

      // The merged result is stored, so a camera keeps its last found grid across repeated
      // attempts at the same distance.
      _lastDetectionResultForDistance[distanceToReferencePlane] = result;
      return result;
    }

    private async Task DeleteGridInfoAsync(DetectedGridInfo gridInfo)
    {
      // Declining the question leaves the service, the cache and the list unchanged.
      if (!await CanDeleteDetectedGridAsync().ConfigureAwait(true))
        return;

      if (RealtimeGridCalibrationService == null)
        throw new InvalidOperationException("Calibration service has not been created.");

      // The grid is removed from the service, the cache and the bound list, in that order, all
      // keyed by the entry's distance.
      RealtimeGridCalibrationService.DeleteDetectedGrid(gridInfo.Distance);
      _lastDetectionResultForDistance.Remove(gridInfo.Distance);
      DetectedGridInfos.Remove(gridInfo);
    }

    private async Task<bool> CanDeleteDetectedGridAsync()
    {
      return DialogResultExtensions.IsAffirmative(await DialogService
        .ShowQuestion(Strings.DeleteDetectedGrid, Strings.DeleteDetectedGridQuestion).ConfigureAwait(true));
    }

    /// <summary>
    /// SelectedGridPosition and LastDetectedGridInfo keep their values; the other step state
    /// returns to its defaults.
    /// </summary>
    public override void Cleanup()
    {
      base.Cleanup();
      GridDistanceToReferencePlane = 0;
      IsSingleDistanceCalibrated = false;
      _camerasIndependent = false;
      _lastDetectionResultForDistance.Clear();
      DetectedGridInfos.Clear();
    }

    #endregion
  }
}
