using System.Collections.Generic;
using System.Linq;

namespace Privenex.Application.Requests.Calibration.Services
{
    /// <summary>
    /// Computes the calibrations and returns them in one call.
    /// </summary>
    public interface ICalibrationService
    {
        // Services implement one of the two forms; each default hands on to the other.
        IReadOnlyList<IComputedCalibration> ComputeAndGetCalibrations() => ComputeAndGetCalibration() is { } calibration ? new[] { calibration } : null;

        IComputedCalibration ComputeAndGetCalibration() => ComputeAndGetCalibrations()?.FirstOrDefault();
    }
}
