/*
 * Requests the file infos of 2D calibrations. All options and the List<FileInfoDto> response come
 * from the shared base request.
 */
namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetAllCalibrationFileInfos2D : GetAllCalibrationFileInfosBase
    {
        public GetAllCalibrationFileInfos2D(bool includeInvalid, bool queryCameraStatus, bool queryMethodNamesReferencingCalibrations)
            : base(includeInvalid, queryCameraStatus, queryMethodNamesReferencingCalibrations) { }
    }
}
