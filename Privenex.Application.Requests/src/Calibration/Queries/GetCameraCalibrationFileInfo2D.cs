/*
 * Requests the file info of one 2D calibration by id. The id check and the flags live in the
 * shared base request.
 */
namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetCameraCalibrationFileInfo2D : GetCameraCalibrationFileInfoBase
    {
        public GetCameraCalibrationFileInfo2D(string calibrationId, bool queryCameraStatus, bool queryMethodNamesReferencingCalibration)
            : base(calibrationId, queryCameraStatus, queryMethodNamesReferencingCalibration) { }
    }
}
