/*
 * Requests the file infos of 3D calibrations. All options and the List<FileInfoDto> response come
 * from the shared base request.
 */
namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetAllCalibrationFileInfos3D : GetAllCalibrationFileInfosBase
    {
        public GetAllCalibrationFileInfos3D(bool includeInvalid, bool queryCameraStatus, bool queryMethodNamesReferencingCalibrations)
            : base(includeInvalid, queryCameraStatus, queryMethodNamesReferencingCalibrations) { }
    }
}
