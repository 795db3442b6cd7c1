using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IComputedCalibration
    {
        /// <summary>
        /// Each computed calibration gives a working distance and can change its scale compensation
        /// factor.
        /// </summary>
        double WorkingDistance { get; }

        /// <summary>
        /// Reprojection quality: the RMS error and, where kept, one error per calibration image (else null).
        /// </summary>
        double RmsReprojectionErrorPx { get; }
        IReadOnlyList<double> ImageReprojectionErrorsPx { get; }

        bool IsFocalLengthCalibrated { get; }

        void ChangeScaleCompensationFactor(double scaleCompensationFactor);
    }

    /// <summary>
    /// The 2D variant adds the projection error in pixels and an average pixel size.
    /// </summary>
    public interface IComputedCalibration2D : IComputedCalibration
    {
        double GetProjectionErrorsPx();

        double GetAveragePixelSize();
    }
}
