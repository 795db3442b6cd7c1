namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IComputedCalibration
    {
        /// <summary>
        /// Each computed calibration gives a working distance and can change its scale compensation
        /// factor.
        /// </summary>
        double WorkingDistance { get; }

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
