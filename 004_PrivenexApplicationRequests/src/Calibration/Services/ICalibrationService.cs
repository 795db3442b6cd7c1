using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Services
{
    /// <summary>
    /// Computes the calibrations and returns them in one call.
    /// </summary>
    public interface ICalibrationService
    {
        IReadOnlyList<IComputedCalibration> ComputeAndGetCalibrations();
    }
}
