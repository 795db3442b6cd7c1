/*
 * Marker request for 3D calibration names, whose response type comes from the base.
 */
namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetAllCalibrationNames3D : GetAllCalibrationNamesBase
    {

    }
}
