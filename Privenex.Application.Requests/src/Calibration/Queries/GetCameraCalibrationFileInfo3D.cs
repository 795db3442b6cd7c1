/*
 * Requests the file info of one 3D calibration by id. The id check and the flags live in the
 * shared base request.
 */
namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetCameraCalibrationFileInfo3D : GetCameraCalibrationFileInfoBase
    {
        public GetCameraCalibrationFileInfo3D(string calibrationId, bool queryCameraStatus, bool queryMethodNamesReferencingCalibration)
            : base(calibrationId, queryCameraStatus, queryMethodNamesReferencingCalibration) { }
    }
}
