/*
 * Runs the adjustment as part of a full calibration, taking its inputs from two earlier steps
 * handed to PreInitialize instead of from stored data. The configuration step supplies the
 * selected pairs and the calibration settings. The pose definition step supplies the computed
 * calibrations, the correspondence options, the stereo estimates and the extreme points used for
 * the caliper lines. Results are wrapped in completed tasks, with no awaited work. Each override
 * throws InvalidOperationException until PreInitialize has run, and Cleanup drops both step
 * references.
 */
using Utils.Wpf.Ui.Dialogs;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Methods.Factories;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Devices;
using GalriNor.Types;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Calibration.Stereo3D;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Calibration.ViewModels.Steps
{
  public partial class CalibFullCompositeAdjustmentVm : CalibRealtimeCompositeAdjustmentVmBase, ICalibFullCompositeAdjustmentVm
  {
    private ICalib3dCompositeConfigurationStepVm _configurationStep;

    private ICalibCameraPoseDefinitionVm _poseDefinition;


    public CalibFullCompositeAdjustmentVm(IDialogService dialogService,
      IMediator mediator,
      ICaliper3dViewModelFactory caliper3dViewModelFactory,
      IDetachableCoordinateSystemViewModelFactory coordinateSystem3dViewModelFactory,
      IComputationOptionsFactory optionsFactory,
      IStereoCameraAccessorFactory stereoCameraAccessorFactory,
      IDeviceControlViewModel deviceControlViewModel,
      ICameraControlViewModel cameraControlViewModel)
      : base(dialogService, mediator, caliper3dViewModelFactory, coordinateSystem3dViewModelFactory, optionsFactory,
        stereoCameraAccessorFactory, deviceControlViewModel, cameraControlViewModel)
    {
    }


    /// <summary>
    /// Always reports unlocked and silently discards any assignment.
    /// </summary>
    public override bool IsScaleLocked { get => false; set { } }


    /// <summary>
    /// Both steps are required. If only poseDefinition is null, _configurationStep has already been
    /// assigned when the exception is thrown.
    /// </summary>
    public void PreInitialize(ICalib3dCompositeConfigurationStepVm configurationStep, ICalibCameraPoseDefinitionVm poseDefinition)
    {
      _configurationStep = configurationStep ?? throw new ArgumentNullException(nameof(configurationStep));
      _poseDefinition = poseDefinition ?? throw new ArgumentNullException(nameof(poseDefinition));
    }


    public override Task<IReadOnlyList<StereoCameraInfoDto>> GetSelectedPairInfoAsync()
    {
      if (_configurationStep == null)
        throw new InvalidOperationException("Logic error - PreInitialize() must be called first.");
      if (_configurationStep.SelectedPairInfo == null)
        throw new InvalidOperationException("CameraIds must be specified.");
      // Copies the selection into an array; an element that is not a StereoCameraInfoDto makes
      // Cast throw InvalidCastException.
      return Task.FromResult<IReadOnlyList<StereoCameraInfoDto>>(_configurationStep.SelectedPairInfo.Cast<StereoCameraInfoDto>().ToArray());
    }

    protected override Task<CalibrationSettingsDto> GetInitialCalibrationSettingsAsync()
    {
      if (_configurationStep == null)
        throw new InvalidOperationException("Logic error - PreInitialize() must be called first.");

      // The configuration step must already have built its settings; a null result is treated as
      // an error, not replaced by defaults.
      var settings = _configurationStep.GetCalibrationSettings();
      if (settings == null)
        throw new InvalidOperationException("Calibration settings should be already initialized.");

      return Task.FromResult(settings);
    }

    protected override Task<IReadOnlyList<IComputedCalibration3D>> GetAdjustedCalibrationsAsync()
    {
      if (_poseDefinition == null)
        throw new InvalidOperationException("Logic error - PreInitialize() must be called first.");

      return Task.FromResult<IReadOnlyList<IComputedCalibration3D>>(_poseDefinition.ComputedCalibrations);
    }

    protected override CorrespondenceFinderOptionsDto GetInitialCorrespondenceFinderOptions()
    {
      if (_poseDefinition == null)
        throw new InvalidOperationException("Logic error - PreInitialize() must be called first.");

      // Starts from the pose step's options, then replaces MaxFinalEpipolarUndistPx with a value
      // the base helper derives from that same step.
      var correspondenceFinderOptions = _poseDefinition.CorrespondenceFinderOptions.CreateDto();
      correspondenceFinderOptions.MaxFinalEpipolarUndistPx = GetIdealMaxEpipolarErrorPxFromCameraPoseStep(_poseDefinition);
      return correspondenceFinderOptions;
    }

    protected override IReadOnlyList<IStereoEstimates> GetInitialStereoEstimates()
    {
      if (_poseDefinition == null)
        throw new InvalidOperationException("Logic error - PreInitialize() must be called first.");

      return _poseDefinition.GetUsedStereoEstimates();
    }

    protected override Line3D GetInitialCaliperLine(int pairIndex)
    {
      if (_poseDefinition == null)
        throw new InvalidOperationException("Logic error - PreInitialize() must be called first.");
      // The line is built in world coordinates, so the adjusted calibrations must already be
      // loaded.
      if (AdjustedCalibrations == null)
        throw new InvalidOperationException("Logic error - GetAdjustedCalibrationsAsync() must be called (and assigned) first.");

      // Create from the two extreme points
      var calibration = AdjustedCalibrations[pairIndex];
      (var point0, var point1) = _poseDefinition.GetDetectedExtremePoints(pairIndex);
      (var leftAoIPx, var rightAoIPx) = GetImageAoIs(pairIndex);
      // Each end is triangulated from its two image positions, using the pair's AoIs, so the
      // line's length reflects that calibration's current scale.
      var pt0 = calibration.TriangulateWorldPosition(point0.Pt0Px, point0.Pt1Px, leftAoIPx, rightAoIPx);
      var pt1 = calibration.TriangulateWorldPosition(point1.Pt0Px, point1.Pt1Px, leftAoIPx, rightAoIPx);
      return new Line3D(pt0, pt1);
    }


    public override void Cleanup()
    {
      base.Cleanup();
      // Clearing both references makes every override throw again until a new PreInitialize call.
      _configurationStep = null;
      _poseDefinition = null;
    }
  }
}
