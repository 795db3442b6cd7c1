/*
 * Calibration camera details with connection and trackability state, convertible to an ICameraInfo
 * through ToCameraInfo.
 */
namespace Privenex.Application.Requests.Calibration.Dtos
{
    public interface ICalibrationCameraInfo
    {
        string CameraIdShortened { get; }

        string CameraInfoString { get; }

        bool IsCameraConnected { get; }

        bool IsCameraNonTrackable { get; }

        ICameraInfo ToCameraInfo();
    }
}
