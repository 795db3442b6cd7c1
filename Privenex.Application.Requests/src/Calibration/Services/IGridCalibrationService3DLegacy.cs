using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Services
{
    /// <summary>
    /// Grid calibration of a stereo camera pair from offline grid images.
    /// </summary>
    public interface IGridCalibrationService3DLegacy : IGridCalibrationServiceLegacy
    {
        /// <summary>
        /// Computes the stereo calibrations from the detected grids.
        /// </summary>
        IReadOnlyList<IComputedCalibration> ComputeAndGetCalibrations();
    }
}
