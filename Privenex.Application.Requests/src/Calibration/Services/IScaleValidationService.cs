/*
 * Declares four scale validations against a reference length, each taking the grid distance to the
 * reference plane and returning a ScaleValidationResultDto.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using System.Collections.Generic;


namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IScaleValidationService
    {
        /// <summary>
        /// The first two overloads take a computed calibration object: a 2D one with one point
        /// list, or a 3D one with two lists. The last two take a calibration id together with a
        /// successful detection for one camera or for a camera pair.
        /// </summary>
        ScaleValidationResultDto Validate(IComputedCalibration2D computedCalibration2D, IReadOnlyList<CoordinateSystemPointsDto> coordInfos, double gridDistanceToReferencePlane, double referenceLength);
        ScaleValidationResultDto Validate(IComputedCalibration3D computedCalibration3D, IReadOnlyList<CoordinateSystemPointsDto> firstCoordInfos, IReadOnlyList<CoordinateSystemPointsDto> secondCoordInfos, double gridDistanceToReferencePlane, double referenceLength);
        ScaleValidationResultDto Validate(string calibration2DId, SuccessfulCoordinateSystemDetectionCameraDto validCamera, double gridDistanceToReferencePlane, double referenceLength);
        ScaleValidationResultDto Validate(string calibration3DId, SuccessfulCoordinateSystemDetectionCameraPairDto validCameraPair, double gridDistanceToReferencePlane, double referenceLength);
    }
}
