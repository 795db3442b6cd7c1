using GalriNor.Types.Geometry;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Services
{
    /// <summary>
    /// Intrinsic camera model with its reprojection quality in pixels; the calibration steps hand it on
    /// as the camera's computed calibration.
    /// </summary>
    public interface IComputedCameraModel : IComputedCalibration
    {
        Size2I FullImageSizePx { get; }
        double RmsReprojectionErrorPx { get; }
        /// <summary>
        /// Holds one error value per calibration image.
        /// </summary>
        IReadOnlyList<double> ImageReprojectionErrorsPx { get; }
    }
}
