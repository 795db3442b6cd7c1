/*
 * Extends the 3D display mapper with read access to stereo estimates and with updates to its
 * correspondence-finder options. ICylinderDetectionService.GetCalibration takes this mapper type.
 */
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Types.Calibration.Stereo3D;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Common.Services
{
    public interface IDisplayCoordinatesMapperWithOptions3D : IDisplayCoordinatesMapper3D
    {
        IReadOnlyList<IStereoEstimates> GetStereoEstimates();
        void UpdateOptions(CorrespondenceFinderOptionsDto dto);
    }
}
