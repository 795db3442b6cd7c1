/*
 * MediatR request for a 3D display coordinates mapper, built from computed calibrations, stereo
 * camera pairs, correspondence finder options and stereo estimates. The request only stores these
 * values and does no null or length checks. Any agreement between the lists is therefore left to
 * the sender and the handler.
 */
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;

using GalriNor.Types.Calibration.Stereo3D;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetCoordinatesMapper3dForComputedCalibrations : IRequest<IDisplayCoordinatesMapperWithOptions3D>
    {
        public GetCoordinatesMapper3dForComputedCalibrations(
            IReadOnlyList<IComputedCalibration3D> computedCalibrations,
            IReadOnlyList<StereoCameraPair> cameraPairs,
            CorrespondenceFinderOptionsDto correspondenceFinderOptions,
            IReadOnlyList<IStereoEstimates> stereoEstimates,
            bool useRawMapper)
        {
            ComputedCalibrations = computedCalibrations;
            CameraPairs = cameraPairs;
            CorrespondenceFinderOptions = correspondenceFinderOptions;
            StereoEstimates = stereoEstimates;
            UseRawMapper = useRawMapper;
        }

        public IReadOnlyList<IComputedCalibration3D> ComputedCalibrations { get; }
        public IReadOnlyList<StereoCameraPair> CameraPairs { get; }
        public CorrespondenceFinderOptionsDto CorrespondenceFinderOptions { get; }
        public IReadOnlyList<IStereoEstimates> StereoEstimates { get; }
        /// <summary>
        /// This flag is passed to the handler unchanged.
        /// </summary>
        public bool UseRawMapper { get; }
    }
}
