/*
 * Carries what a MediatR handler needs to build an ISimpleCalibrationService: the cameras, the
 * camera models already computed, a length unit name and the grid distance to the reference plane.
 * Sending it yields the service. The command holds no logic, and its values cannot change after
 * construction.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands;

/// <summary>
/// Command, um die <see cref="ISimpleCalibrationService"/> zu erstellen.
/// </summary>
public class CreateSimpleCalibrationService : IRequest<ISimpleCalibrationService>
{
    #region constructors

    public CreateSimpleCalibrationService(
        IReadOnlyList<CameraInfoDto> cameraInfoDtos,
        IReadOnlyList<IComputedCalibration> computedCameraModels,
        string lengthUnitName,
        decimal gridDistanceToReferencePlane)
    {
        // Each argument is stored as given, with no null checks, so a null list or unit name
        // reaches the handler unchanged.
        CameraInfoDtos = cameraInfoDtos;
        ComputedCameraModels = computedCameraModels;
        LengthUnitName = lengthUnitName;
        GridDistanceToReferencePlane = gridDistanceToReferencePlane;
    }

    #endregion

    #region public properties

    /// <summary>
    /// Liste der Kameras, deren Bilder zur Berechnung der Kalibrierung verwendet werden können.
    /// </summary>
    public IReadOnlyList<CameraInfoDto> CameraInfoDtos { get; }

    public IReadOnlyList<IComputedCalibration> ComputedCameraModels { get; }

    public string LengthUnitName { get; }

    public decimal GridDistanceToReferencePlane { get; }

    #endregion
}
