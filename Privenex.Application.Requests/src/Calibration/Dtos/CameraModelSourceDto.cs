/*
 * Where a camera model comes from; Calibration2D is 0 and the default.
 */
namespace Privenex.Application.Requests.Calibration.Dtos
{
    public enum CameraModelSourceDto
    {
        Calibration2D,
        Calibration3D,
        CameraModelDatabase
    }
}
