/*
 * Declares asynchronous searches over camera images with their models, one over single cameras and
 * one over stereo pairs. Each returns a successful-detection dto for the given grid description.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface ISuccessfulCoordinateSystemDetectionFinder
    {
        Task<SuccessfulCoordinateSystemDetectionCameraDto> FindFirstValidCameraAsync(IReadOnlyList<CameraImagesWithModelDto> cameraImagesWithModels, CalibrationGridInfoDto gridInfoDto);
        Task<SuccessfulCoordinateSystemDetectionCameraPairDto> FindFirstValidCameraPairAsync(IReadOnlyList<StereoCameraPairImagesWithModelsDto> cameraPairImagesWithModels, CalibrationGridInfoDto gridInfoDto);
    }
}
