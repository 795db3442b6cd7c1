/*
 * This MediatR request bundles everything a handler needs to build a 3D display coordinates
 * mapper: the computed calibrations, the stereo camera pairs, the correspondence finder options,
 * the AoIs, and the stereo estimates for one frame of a named record and method. Nothing is
 * computed here. The constructor copies each argument into a get-only property, and the handler
 * returns an IDisplayCoordinatesMapperWithOptions3D. The two optional arguments let callers leave
 * out the raw-mapper switch and the camera offset.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries
{
    public class GetCoordinatesMapper3dForComputedCalibrationsOffline : IRequest<IDisplayCoordinatesMapperWithOptions3D>
    {
        /// <summary>
        /// No argument is checked, so nulls and lists of differing lengths pass straight through to
        /// the handler. The lists are held by reference, so later changes to a mutable list behind
        /// them remain visible through the properties.
        /// </summary>
        public GetCoordinatesMapper3dForComputedCalibrationsOffline(
            IReadOnlyList<IComputedCalibration3D> computedCalibrations,
            IReadOnlyList<StereoCameraPair> cameraPairs,
            CorrespondenceFinderOptionsDto correspondenceFinderOptions,
            IReadOnlyList<Rectangle2I> aoIs,
            string methodName,
            string recordName,
            int frameIndex,
            IReadOnlyList<IStereoEstimates> stereoEstimates,
            bool useRawMapper = false,
            double offsetTowardsCamera = 220)
        {
            ComputedCalibrations = computedCalibrations;
            CameraPairs = cameraPairs;
            CorrespondenceFinderOptions = correspondenceFinderOptions;
            AoIs = aoIs;
            MethodName = methodName;
            RecordName = recordName;
            FrameIndex = frameIndex;
            StereoEstimates = stereoEstimates;
            UseRawMapper = useRawMapper;
            OffsetTowardsCamera = offsetTowardsCamera;
        }

        public IReadOnlyList<IComputedCalibration3D> ComputedCalibrations { get; }

        public IReadOnlyList<StereoCameraPair> CameraPairs { get; }

        public CorrespondenceFinderOptionsDto CorrespondenceFinderOptions { get; }

        public IReadOnlyList<Rectangle2I> AoIs { get; }

        public string MethodName { get; }

        public string RecordName { get; }

        /// <summary>
        /// This is an int with no range check, so a negative index is accepted.
        /// </summary>
        public int FrameIndex { get; }

        public IReadOnlyList<IStereoEstimates> StereoEstimates { get; }

        /// <summary>
        /// This is false unless the caller passes true explicitly.
        /// </summary>
        public bool UseRawMapper { get; }

        /// <summary>
        /// This is 220 when the caller leaves out the last constructor argument.
        /// </summary>
        public double OffsetTowardsCamera { get; }
    }
}
