/*
 * Adjusts an existing stored calibration, identified by an id passed to PreInitialize. Each loader
 * override sends a mediator query keyed by that id, and throws InvalidOperationException while the
 * id is unset. Initial settings combine the stored grid and camera distance with global defaults.
 * No stereo estimates are supplied, and each pair's caliper line is an arbitrary line across its
 * full image AoIs. Caliper lines stay hidden while the scale is locked, and Cleanup clears the id,
 * so PreInitialize is needed again before reuse.
 */
using Utils.Wpf.Ui.Dialogs;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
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

namespace MideNia.Calibration.ViewModels.Steps
{
  public class CalibCsOnlyCompositeAdjustmentVm : CalibRealtimeCompositeAdjustmentVmBase, ICalibCsOnlyCompositeAdjustmentVm
  {
    /// <summary>
    /// Stays null until PreInitialize and is set back to null by Cleanup; every loader checks it
    /// first.
    /// </summary>
    private string _originalCalibrationId;

    /// <summary>
    /// Starts locked, and Cleanup re-locks it, so each use begins with the caliper lines hidden.
    /// </summary>
    private bool _isScaleLocked = true;


    public CalibCsOnlyCompositeAdjustmentVm(IDialogService dialogService,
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
    /// Caliper lines are shown only while the scale is unlocked. Assigning the current value
    /// returns early, with no event and no visibility change.
    /// </summary>
    public override bool IsScaleLocked
    {
      get { return _isScaleLocked; }
      set
      {
        if (_isScaleLocked == value) return;
        _isScaleLocked = value;
        OnPropertyChanged(nameof(IsScaleLocked));
        // Every caliper line is cast to Caliper3dViewModel, so an element of any other type throws
        // InvalidCastException.
        foreach (var caliperLine in CaliperLines.Cast<Caliper3dViewModel>()) caliperLine.IsVisible = !value;
        // Redraws so the visibility change shows; the null-conditional skips this when no canvas
        // is attached yet.
        ImageCanvas?.RefreshCanvas();
      }
    }


    /// <summary>
    /// A null id throws ArgumentNullException, so this never clears the field; only Cleanup does.
    /// </summary>
    public void PreInitialize(string originalCalibrationId)
    {
      _originalCalibrationId = originalCalibrationId ?? throw new ArgumentNullException(nameof(originalCalibrationId));
    }


    public override async Task<IReadOnlyList<StereoCameraInfoDto>> GetSelectedPairInfoAsync()
    {
      if (_originalCalibrationId == null)
        throw new InvalidOperationException("Logic error - PreInitialize() must be called first.");
      var calibrationInfo = await Mediator.Send(new GetCameraCalibrationInfo3D(_originalCalibrationId, false, false)).ConfigureAwait(true);
      // Only the stereo entries of the stored camera infos are kept; OfType drops every other
      // kind.
      return calibrationInfo.GetCameraInfos().OfType<StereoCameraInfoDto>().ToList();
    }

    protected override async Task<CalibrationSettingsDto> GetInitialCalibrationSettingsAsync()
    {
      if (_originalCalibrationId == null)
        throw new InvalidOperationException("Logic error - PreInitialize() must be called first.");

      var calibrationInfo = await Mediator.Send(new GetCameraCalibrationInfo3D(_originalCalibrationId, false, false)).ConfigureAwait(true);
      // A stored calibration without grid info cannot seed the settings, so it fails here.
      if (calibrationInfo.CalibrationGrid == null)
        throw new NotSupportedException("Logic error - 3D calibration infos are expected to have calibration grid info as a part of them.");
      var settings = await Mediator.Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);
      // The stored camera distance wins when present; when it is null the global default is used
      // (stored null with a default of 120 gives 120). The other fields always come from the
      // global defaults.
      var calibrationSettings = new CalibrationSettingsDto(calibrationInfo.CalibrationGrid, settings.DefaultSettings.UseComplexDistortions, calibrationInfo.CameraOriginsDistance ?? settings.DefaultSettings.CamerasDistance)
      {
        CamerasIndependent = settings.DefaultSettings.CamerasIndependent,
        MaxUndistortionErrorPx = settings.DefaultSettings.MaxUndistortionErrorPx,
        GridThickness = settings.DefaultSettings.GridThickness
      };
      return calibrationSettings;
    }

    protected override async Task<IReadOnlyList<IComputedCalibration3D>> GetAdjustedCalibrationsAsync()
    {
      if (_originalCalibrationId == null)
        throw new InvalidOperationException("Logic error - PreInitialize() must be called first.");

      return await Mediator.Send(new GetStereoCalibrationsForAdjustment(_originalCalibrationId)).ConfigureAwait(true);
    }

    protected override CorrespondenceFinderOptionsDto GetInitialCorrespondenceFinderOptions()
    {
      return OptionsFactory.CreateCorrespondenceFinderDefault();
    }

    /// <summary>
    /// Returns null, not an empty list, so no initial stereo estimates are supplied for this step.
    /// </summary>
    protected override IReadOnlyList<IStereoEstimates> GetInitialStereoEstimates()
    {
      return null;
    }

    protected override Line3D GetInitialCaliperLine(int pairIndex)
    {
      if (AdjustedCalibrations == null)
        throw new InvalidOperationException("Logic error - InitializeAdjustedCalibrationsAsync() must be called (and assigned) first.");

      // Simple scale adjustment - find a sufficiently long line using the whole AoIs
      (var leftAoIPx, var rightAoIPx) = GetImageAoIs(pairIndex);
      // pairIndex indexes AdjustedCalibrations directly, so an index past the loaded pairs throws.
      return AdjustedCalibrations[pairIndex].GetArbitraryLine(leftAoIPx, rightAoIPx);
    }


    /// <summary>
    /// The base runs first, then the scale is re-locked through the setter, which hides any visible
    /// caliper lines before the id is cleared.
    /// </summary>
    public override void Cleanup()
    {
      base.Cleanup();
      IsScaleLocked = true;
      _originalCalibrationId = null;
    }
  }
}
