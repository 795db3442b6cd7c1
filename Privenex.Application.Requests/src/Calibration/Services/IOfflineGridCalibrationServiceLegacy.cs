/*
 * Extends ICalibrationService with grid detection over image files given by path; its grid
 * distance is a decimal, not a double.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IOfflineGridCalibrationServiceLegacy : ICalibrationService
    {
        Task<GridDetectionResultDto> DetectFileGridsAsync(decimal gridDistanceToReferencePlane, IReadOnlyList<string> gridImageFilePaths);
    }
}
