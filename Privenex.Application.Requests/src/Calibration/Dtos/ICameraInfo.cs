using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    /// <summary>
    /// The id and resolution arrays come from separate methods.
    /// </summary>
    public interface ICameraInfo
    {
        string CameraIdShortened { get; }
        
        string CameraInfoString { get; }

        /// <summary>
        /// True for a camera (or a pair holding one) whose images cannot be tracked, e.g. a thermal camera.
        /// </summary>
        bool IsCameraNonTrackable { get; }

        string[] GetCameraIds();

        Size2I[] GetMaxResolutionsPx();
    }
}
