using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Factories;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Types;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Calibration.Factories
{
    /// <summary>
    /// PerspectiveHelperServiceFactory class.
    /// </summary>
    public class PerspectiveHelperServiceFactory: IPerspectiveHelperServiceFactory
    {
        #region Function members

        /// <summary>
        /// Creates instance that implements <see cref="IPerspectiveHelperService"/>.
        /// </summary>
        /// <param name="cameraModel">The camera model.</param>
        /// <param name="pt0">Point in the 2D space that represents the first origin.</param>
        /// <param name="ptX">Point in the 2D space that represents the first point on line that represents x axis from <paramref name="pt0"/>.</param>
        /// <param name="ptY">Point in the 2D space that represents the first point on line that represents y axis from <paramref name="pt0"/>.</param>
        /// <param name="ptXy">Point in the 2D space that is on the line that does not go through <paramref name="pt0"/> 
        /// that is parallel to the axis from <paramref name="pt0"/> to <paramref name="ptX"/> or <paramref name="pt0"/> to <paramref name="ptY"/>.</param>
        /// <param name="worldXLength">The length in the real world between points <paramref name="pt0"/> and <paramref name="ptX"/>.</param>
        /// <param name="worldYLength">The length in the real world between points <paramref name="pt0"/> and <paramref name="ptY"/>.</param>
        /// <returns>Instance that implements <see cref="IPerspectiveHelperService"/>.</returns>
        public IPerspectiveHelperService Create(IComputedCalibration cameraModel, Point2D pt0, Point2D ptX, Point2D ptY, Point2D ptXy, double worldXLength, double worldYLength)
        {
            // All arguments are passed through unchanged; no check is made here that the points
            // are distinct or the lengths are positive.
            return new PerspectiveHelperService(
                cameraModel,
                pt0,
                ptX,
                ptY,
                ptXy,
                worldXLength,
                worldYLength);
        }
        #endregion
    }
}
