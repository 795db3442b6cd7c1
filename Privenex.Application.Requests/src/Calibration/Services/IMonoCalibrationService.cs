/*
 * Declares three ways to turn camera models and camera infos into a read-only list of 2D
 * calibrations: from detected grids, from simple perspective infos, or from simple
 * coordinate-system infos.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IMonoCalibrationService
    {
        /// <summary>
        /// Only this overload takes detected grids and the grid description. Its two distances are
        /// plain doubles with no unit name, unlike the other two overloads.
        /// </summary>
        IReadOnlyList<IComputedCalibration2D> ComputeCalibration(IReadOnlyList<IComputedCameraModel> cameraModels, IReadOnlyList<DetectedGridDto> detectedGrids, IReadOnlyList<CameraInfoDto> cameraInfoDtos, CalibrationGridInfoDto gridInfoDto, double gridDistanceToReferencePlane, double originsDistance);
        IReadOnlyList<IComputedCalibration2D> ComputeCalibration(IReadOnlyList<IComputedCameraModel> computedCameraModels, IReadOnlyList<CameraInfoDto> cameraInfoDtos, IReadOnlyList<SimplePerspectiveInfo> perspectiveInfos, string lengthUnitName);
        IReadOnlyList<IComputedCalibration2D> ComputeCalibration(IReadOnlyList<IComputedCameraModel> computedCameraModels, IReadOnlyList<CameraInfoDto> cameraInfoDtos, IReadOnlyList<SimpleCoordSystemInfo> csInfos, string lengthUnitName);
    }
}
