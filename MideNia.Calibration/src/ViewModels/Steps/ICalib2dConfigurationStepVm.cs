/*
 * Wizard step that collects the configuration for a 2D calibration. It covers the name,
 * calibration type, length unit, settings, origins distance and whether cameras are independent.
 * It also reports which selected cameras still need a camera-model calibration and which camera
 * models are selected.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalib2dConfigurationStepVm : IWizardStepVm
{
    bool IsModificationOfExisting { get; }
    string CalibrationName { get; }
    CalibrationType SelectedCalibrationType { get; }
    string LengthUnit { get; }
    CalibrationSettingsDto GetCalibrationSettings();
    double OriginsDistance { get; }
    bool CamerasIndependent { get; }
    bool CalibrateCameraModel { get; }
    IReadOnlyList<CameraInfoDto> SelectedCameraInfo { get; }
    /// <summary>
    /// Flag that answers whether GetCamerasRequiringCameraModelCalibration has anything to return.
    /// </summary>
    bool AnyCameraNeedsModelCalibration { get; }
    IReadOnlyList<CameraInfoDto> GetCamerasRequiringCameraModelCalibration();
    IReadOnlyList<CameraModelDto> GetSelectedCameraModels();
}
