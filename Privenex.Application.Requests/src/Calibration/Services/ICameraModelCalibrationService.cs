/*
 * Builds camera models, either fitted from detected grids with camera, grid and image-size data,
 * or centered on a given focal length in pixels.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface ICameraModelCalibrationService
    {
        IComputedCameraModel Compute(
            IReadOnlyList<DetectedGridDto> grids,
            CameraInfoDto cameraInfo,
            CalibrationGridInfoDto gridInfo,
            Size2I imageSize,
            bool useComplexDistortions);

         /// <summary>
         /// CreateCentered needs no grids, only camera info and a focal length in pixels.
         /// </summary>
         IComputedCameraModel CreateCentered(CameraInfoDto cameraInfoDto, double focalLengthPx);
    }
}
