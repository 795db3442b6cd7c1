/*
 * Declares how detail cameras are aligned to a scene camera chosen by index. One way matches
 * images asynchronously and reports progress as an int. The other builds 2D calibrations by hand
 * from coordinate-system points of the scene and the detail cameras.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IDetailCameraAlignmentService2D
    {
        string UnitName { get; }
        double EstimateDownscaleFactor(int sceneCameraIndex);
        Task<DetailCameraAlignmentResultDto> MatchCameraImagesAsync(int sceneCameraIndex, DetailCameraAlignmentOptionsDto options, System.IProgress<int> progress);
        IReadOnlyList<IComputedCalibration2D> AlignDetailCamerasManually(int sceneCameraIndex, IReadOnlyList<CoordinateSystemPointsDto> sceneCsDtos, IReadOnlyList<CoordinateSystemPointsDto> detailCsDtos);
    }
}
