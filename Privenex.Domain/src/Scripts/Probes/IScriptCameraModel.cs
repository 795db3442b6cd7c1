/*
 * Exposes one camera's calibration results to scripts: pixel intrinsics, distortion coefficients
 * and calibration quality figures such as reprojection error and covered area.
 */
using GalriNor.Types.Geometry;

namespace Privenex.Domain.Scripts.Probes
{
    /// <summary>
    /// Read-only camera calibration data for custom value scripts.
    /// </summary>
    public interface IScriptCameraModel
    {
        /// <summary>
        /// All members are get-only, so scripts cannot change a calibration through this interface.
        /// </summary>
        string CameraId { get; }
        double ReprojectionErrorPx { get; }
        double CoveredAreaPercent { get; }
        double MaxDistortionMovement { get; }
        Size2I FullImageSizePx { get; }
        Point2D FocalLengthPx { get; }
        Point2D PrincipalPointPx { get; }
        double DistortionCoefficientK1 { get; }
        double DistortionCoefficientK2 { get; }
        double DistortionCoefficientP1 { get; }
        double DistortionCoefficientP2 { get; }
        double DistortionCoefficientK3 { get; }
        int DetectedImageCount { get; }
        double MaxDistortionErrorPx { get; }
    }
}
