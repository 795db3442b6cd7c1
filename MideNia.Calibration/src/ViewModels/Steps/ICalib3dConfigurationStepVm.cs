/*
 * Wizard step for configuring a 3D calibration from camera pairs. It exposes the calibration name,
 * settings, selected pair info and whether another pair can be added. It also lets a camera
 * preview be selected or be put in place of the first or second camera of an existing pair.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalib3dConfigurationStepVm : IWizardStepVm
{
    bool CanAddNewPair { get; }
    string CalibrationName { get; }
    CalibrationSettingsDto GetCalibrationSettings();

    IReadOnlyList<ICameraInfo> SelectedPairInfo { get; }

    void SelectCamera(Common.Camera.ViewModels.CameraPreviewViewModel vm);
    void ReplaceFirstCameraOfPair(CameraPairViewModel pairVm, Common.Camera.ViewModels.CameraPreviewViewModel newCameraVm);
    void ReplaceSecondCameraOfPair(CameraPairViewModel pairVm, Common.Camera.ViewModels.CameraPreviewViewModel newCameraVm);
}
