/*
 * A MediatR request with camera infos, computed camera models, a length unit name and the grid's
 * distance to the reference plane, answered with an ISimpleCalibrationServiceLegacy. Unlike most
 * requests here, the constructor stores its arguments without null checks, so null lists or a null
 * unit name reach the handler unchanged.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands;

/// <summary>
/// Creates the <see cref="ISimpleCalibrationServiceLegacy"/> from the computed camera models.
/// </summary>
public class CreateSimpleCalibrationServiceLegacy : IRequest<ISimpleCalibrationServiceLegacy>
{
    public CreateSimpleCalibrationServiceLegacy(
        IReadOnlyList<CameraInfoDto> cameraInfoDtos,
        IReadOnlyList<IComputedCameraModel> computedCameraModels,
        string lengthUnitName,
        decimal gridDistanceToReferencePlane)
    {
        CameraInfoDtos = cameraInfoDtos;
        ComputedCameraModels = computedCameraModels;
        LengthUnitName = lengthUnitName;
        GridDistanceToReferencePlane = gridDistanceToReferencePlane;
    }

    public IReadOnlyList<CameraInfoDto> CameraInfoDtos { get; }

    public IReadOnlyList<IComputedCameraModel> ComputedCameraModels { get; }

    public string LengthUnitName { get; }

    /// <summary>
    /// Held as decimal, so a distance such as 0.1 given by the caller is kept exactly, without
    /// binary rounding.
    /// </summary>
    public decimal GridDistanceToReferencePlane { get; }
}
