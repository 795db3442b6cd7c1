/*
 * Shared base for grid-definition steps. It runs one grid detection through the abstract
 * DetectGrid, turns each camera's grid into overlay view models and packs the outcome into a
 * DetectedGridInfo. Subclasses supply the detection call, the list of entries to validate and the
 * warning text. Validation passes once any entry is valid. A detection failure is caught and
 * becomes an error message plus a returned entry instead of an exception. The two overlay
 * collections are rebuilt on each detection and cleared in Cleanup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Devices;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using MediatR;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using MideNia.Calibration.Resources;
using GalriNor.Types.Calibration;

namespace MideNia.Calibration.ViewModels.Steps
{
  using static DialogResultExtensions;

  public abstract class CalibGridDefinitionVmBase : CalibDefinitionVmBase
  {
    #region FIELDS AND PROPERTIES

    protected IDialogService DialogService { get; }


    /// <summary>
    /// Only this class changes these lists; bindings see them through the read-only wrappers
    /// created in the constructor.
    /// </summary>
    private readonly ObservableCollection<ICalibrationGridViewModel> _detectedCalibGrids =
      new ObservableCollection<ICalibrationGridViewModel>();
    private readonly ObservableCollection<ICoordinateSystemViewModel> _detectedCoordinateLines =
      new ObservableCollection<ICoordinateSystemViewModel>();
    public ReadOnlyObservableCollection<ICalibrationGridViewModel> DetectedCalibGrids { get; }
    public ReadOnlyObservableCollection<ICoordinateSystemViewModel> DetectedCoordinateLines { get; }

    /// <summary>
    /// A message that is only whitespace counts as no error.
    /// </summary>
    public bool HasDetectionErrors => !string.IsNullOrWhiteSpace(DetectionErrorMessage);

    private string _detectionErrorMessage;

    /// <summary>
    /// Also raises HasDetectionErrors, which is derived from this value.
    /// </summary>
    public string DetectionErrorMessage
    {
      get => _detectionErrorMessage;
      private set
      {
        if (string.Equals(_detectionErrorMessage, value, StringComparison.Ordinal))
          return;

        _detectionErrorMessage = value;
        OnPropertyChanged(nameof(HasDetectionErrors));
        OnPropertyChanged(nameof(DetectionErrorMessage));
      }
    }

    #endregion

    #region CTORS
    protected CalibGridDefinitionVmBase(IMediator mediator, IDialogService dialogService, ICameraControlViewModel cameraControlViewModel, IDeviceControlViewModel deviceControlViewModel) :
      base(mediator, cameraControlViewModel, deviceControlViewModel)
    {
      DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

      DetectedCalibGrids = new ReadOnlyObservableCollection<ICalibrationGridViewModel>(_detectedCalibGrids);
      DetectedCoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_detectedCoordinateLines);
    }
    #endregion

    #region METHODS
    /// <summary>
    /// Null entries count as invalid, and All is true on an empty list, so no detections at all
    /// also returns the warning. Example: entries [invalid, null] give the warning; [invalid,
    /// valid] give null.
    /// </summary>
    public override string GetValidationErrors()
    {
      // must have at least one detection performed
      if (GetDetectedGridInfos().All(i => i?.IsValid != true))
        return GetMissingCalibrationsWarning();

      // no errors
      return null;
    }

    protected abstract string GetMissingCalibrationsWarning();

    protected abstract IReadOnlyList<DetectedGridInfo> GetDetectedGridInfos();

    protected override void InitializeMarkers(
      IReadOnlyList<Size2I> aoiSizes,
      IReadOnlyList<IComputedCalibration> cameraModels,
      bool camerasIndependent)
    {
    }

    /// <summary>
    /// True only for an affirmative answer; the message text depends on single-distance or
    /// multi-distance mode.
    /// </summary>
    protected async Task<bool> CanOverrideDetectedGridAsync(bool isSingleDistance)
    {
      return DialogResultExtensions.IsAffirmative(await DialogService
        .ShowQuestion(Strings.GridAlreadyDetected,
          isSingleDistance
            ? Strings.GridAlreadyDetectedSingleDistance
            : Strings.GridAlreadyDetectedMsg).ConfigureAwait(true));
    }

    protected async Task<DetectedGridInfo> DetectSingleGridAsync(decimal distanceToReferencePlane)
    {
      // Overlays are cleared before detection, so a failed attempt leaves none shown.
      _detectedCalibGrids.Clear();
      _detectedCoordinateLines.Clear();

      try
      {
        if (CalibrationService == null)
          throw new InvalidOperationException(@"Calibration service has not been created.");

        if (CalibConfigurationStep?.SelectedCameraInfo == null)
          throw new InvalidOperationException("Configuration step has invalid state.");

        var result = await DetectGrid(distanceToReferencePlane).ConfigureAwait(true);

        // i is the camera index carried into each CameraPointPx; cameras with a null grid get no
        // overlay.
        for (var i = 0; i < result.DetectedGrids.Count; i++)
        {
          var grid = result.DetectedGrids[i];
          if (grid == null)
            continue;

          var pointsPx = grid.GridPoints.Select(p => new CameraPointPx(i, p, WorldMappingResult.Found)).ToList();
          // Each axis point is optional and stays null when the detection did not report it.
          var originPointPx = grid.CoordInfo?.ImagePt0Px == null
            ? null
            : new CameraPointPx(i, grid.CoordInfo.ImagePt0Px, WorldMappingResult.Found) as CameraPointPx?;
          var xAxisPointPx = grid.CoordInfo?.ImagePtXPx == null ? null
            : new CameraPointPx(i, grid.CoordInfo.ImagePtXPx, WorldMappingResult.Found) as CameraPointPx?;

          var yAxisPointPx = grid.CoordInfo?.ImagePtYPx == null
            ? null : new CameraPointPx(i, grid.CoordInfo.ImagePtYPx.Value, WorldMappingResult.Found) as CameraPointPx?;

          var gridViewModel = new CalibrationGridViewModel(pointsPx, grid.GridPositions, originPointPx, xAxisPointPx, yAxisPointPx);
          _detectedCalibGrids.Add(gridViewModel);
        }

        // Keeps a null slot for each camera without a grid, so the list stays aligned with camera
        // indices.
        var usedCoordGridPoints = result.DetectedGrids.Select(grid => grid?.CoordInfo.ToGridPoints()).ToList();
        AddCoordinateSystems(usedCoordGridPoints, _detectedCoordinateLines);

        // Success clears any message left by an earlier failed attempt.
        DetectionErrorMessage = null;
        return new DetectedGridInfo
        {
          Distance = distanceToReferencePlane,
          Errors = result.AvgReprojectionErrors,
          CoordInfos = usedCoordGridPoints
        };
      }
      catch (Exception ex)
      {
        // For ExtendedCalibrationFailedException, each detection result's description goes on its
        // own line; other exceptions show their own message.
        DetectionErrorMessage = ex is ExtendedCalibrationFailedException exc 
          ? string.Join(Environment.NewLine,
            exc.DetectionResults.Select(r => r.GetDescription())) : ex.Message;
        Log.Warn(ex.Message);

        // The failure entry keeps the requested distance, a one-element error array holding null,
        // and no coordinate infos.
        return new DetectedGridInfo
        {
          Distance = distanceToReferencePlane,
          Errors = new double?[1],
          CoordInfos = null
        };
      }
    }

    protected abstract Task<GridDetectionResultDto> DetectGrid(decimal gridDistanceToReferencePlane);

    /// <summary>
    /// Resets the error message and both overlay lists after the base cleanup.
    /// </summary>
    public override void Cleanup()
    {
      base.Cleanup();
      DetectionErrorMessage = null;
      _detectedCalibGrids.Clear();
      _detectedCoordinateLines.Clear();
    }
    #endregion
  }
}
