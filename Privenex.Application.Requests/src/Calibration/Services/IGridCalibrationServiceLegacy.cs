/*
 * Declares a stateful grid calibration: grids are detected from cameras, a chosen subset can be
 * removed again, and Reset clears the collected state.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IGridCalibrationServiceLegacy
    {
        double ValidityRotationDeltaDeg { get; }
        int ValidGridPositionCount { get; }
        bool HasEnoughDetectedGrids { get; }

        void RecreateGridFinder(int decimationFactor);
        /// <summary>
        /// The limits on reprojection error, on saving invalid images and on fast movement are
        /// passed with each call rather than stored.
        /// </summary>
        Task<GridDetectionResultDto> DetectCameraGridsAsync(double maxReprojectionErrorPx, bool saveInvalidImages, bool acceptFastMovement);
        void RemoveDetectedGrids(IReadOnlyList<bool> flags);
        void Reset();
    }
}
