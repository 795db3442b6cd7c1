/*
 * Configuration step for composite 3D setups. It lists the cameras that need a camera-model
 * calibration, and for each camera pair it returns two camera models, either of which may be null.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalib3dCompositeConfigurationStepVm : ICalib3dConfigurationStepVm
{
    IReadOnlyList<ICameraInfo> GetCamerasRequiringCameraModelCalibration();

    IReadOnlyList<(CameraModelDto? firstCameraModel, CameraModelDto? secondCameraModel)>
        GetAssociatedCameraModels();

    bool AnyCameraNeedsModelCalibration { get; }
}
