/*
 * Marker request for 2D calibration names, whose response type comes from the base.
 */
namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetAllCalibrationNames2D : GetAllCalibrationNamesBase
    {

    }
}
