/*
 * Holds a unit name plus two lists the caller fills after construction: stereo camera pair infos
 * and pairs of computed camera models.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using System.Collections.Generic;

namespace Privenex.Application.Requests.PostProcessMeasurement.Dtos;

public class OfflineCalibration3dInfoDto
{
    public OfflineCalibration3dInfoDto(string unitName)
    {
        UnitName = unitName;
    }

    public string UnitName { get; }

    /// <summary>
    /// The property is get-only, but the list itself is mutable and starts empty.
    /// </summary>
    public List<StereoCameraInfoDto> CameraPairs { get; } = new();

    public List<(IComputedCameraModel, IComputedCameraModel)> CameraModels { get; } = new();
}
