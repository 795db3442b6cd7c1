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

        string[] GetCameraIds();

        Size2I[] GetMaxResolutionsPx();
    }
}
