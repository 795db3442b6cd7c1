/*
 * Turns calibration request DTOs into library types and returns a camera model, either fitted from
 * detected grids or built directly from a focal length. Compute checks the grid count, wraps every
 * grid's points and positions with the shared image size and grid description, and passes them to
 * a configured CameraModelComputer. CreateCentered skips fitting entirely. Both paths wrap the
 * library model in ComputedCameraModel, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Geometry;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;

namespace Privenex.Application.Calibration.Services;

using Size2I = GalriNor.Types.Geometry.Size2I;

/// <summary>
/// Implementation of the service that computes the camera model.
/// </summary>
public class CameraModelCalibrationService : ICameraModelCalibrationService
{
    #region IMPLEMENTATION: ICameraModelCalibrationService

    #region REQUEST METHODS: Calibration

    /// <inheritdoc />
    /// <exception cref="ArgumentException">Thrown when fewer than two grids are provided.
    /// </exception>
    public IComputedCameraModel Compute(
        IReadOnlyList<DetectedGridDto> grids,
        CameraInfoDto cameraInfoDto,
        CalibrationGridInfoDto gridInfoDto,
        Size2I imageSize,
        bool useComplexDistortions)
    {
        // The count is checked before any conversion, so a single grid throws ArgumentException
        // without doing any work.
        if (grids.Count < 2)
            throw new ArgumentException("At least two grids are required for calibration.");

        var cameraInfo = new CameraInfo(cameraInfoDto.CameraId, cameraInfoDto.ModelName);
        var calGridInfo = Dtos.CalibrationInfoAssembler.CreateDomainCalibrationInfo(gridInfoDto);
        // Only the distortion model is chosen by the caller; the undistortion criteria are always
        // the library's OpenCV default.
        var computer = new CameraModelComputer
        {
            HaveComplexDistortions = useComplexDistortions,
            UndistortCriteria = UndistortionCriteria.DefaultOpenCv
        };

        // Each grid gets one CalibrationGridPoints in the same index order, and all of them share
        // the same imageSize and calGridInfo.
        var calPoints = new CalibrationGridPoints[grids.Count];
        for (var i = 0; i < grids.Count; i++)
        {
            var grid = grids[i];
            calPoints[i] = new CalibrationGridPoints(imageSize, calGridInfo,
                grid.GridPoints, grid.GridPositions);
        }

        var cameraModel = computer.Compute(cameraInfo, calPoints);

        return new ComputedCameraModel(cameraModel);
    }

    /// <inheritdoc />
    public IComputedCameraModel CreateCentered(CameraInfoDto cameraInfoDto, double focalLengthPx)
    {
        var cameraInfo = new CameraInfo(cameraInfoDto.CameraId, cameraInfoDto.ModelName);
        var maxResolutionPx = cameraInfoDto.MaxResolutionPx;
        // The model is built from the camera's maximum resolution and the given focal length in
        // pixels, with no grid data and no image size involved.
        var cameraModel = CameraModel.CreateCentered(cameraInfo, maxResolutionPx, focalLengthPx);

        return new ComputedCameraModel(cameraModel);
    }

    #endregion
    #endregion

}
