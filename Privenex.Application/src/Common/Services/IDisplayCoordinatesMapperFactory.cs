/*
 * Declares the factory for display coordinate mappers. It builds a general mapper from an open
 * Method, and 3D mappers with options from computed 3D calibrations, stereo camera pairs,
 * correspondence finder options, stereo estimates and a raw-mapper flag.
 */
namespace Privenex.Application.Common.Services;

using System.Collections.Generic;
using Privenex.Application.Requests.Common.Services;
using Privenex.Domain.Methods;
using GalriNor.Tracking.Search.Stereo;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using Privenex.Application.Requests.Calibration.Services;

public interface IDisplayCoordinatesMapperFactory
{
    GalriNor.Types.Calibration.IDisplayCoordinatesMapper Create(Method method);

    IDisplayCoordinatesMapperWithOptions3D CreateMapper3DFromComputedCalibrations(
        IReadOnlyList<IComputedCalibration3D> calibrations,
        IReadOnlyList<StereoCameraPair> cameraPairs,
        CorrespondenceFinderOptions options,
        IReadOnlyList<IReadOnlyList<IStereoEstimate>> stereoEstimates,
        bool useRawMapper);

    /// <summary>
    /// This overload also takes areas of interest, method and record names, a frame index and an
    /// offset towards the camera.
    /// </summary>
    IDisplayCoordinatesMapperWithOptions3D CreateMapper3DFromComputedCalibrations(
        IReadOnlyList<IComputedCalibration3D> calibrations,
        IReadOnlyList<StereoCameraPair> cameraPairs,
        CorrespondenceFinderOptions options,
        IReadOnlyList<Rectangle2I> aoIs,
        string methodName,
        string recordName,
        int frameIndex,
        IReadOnlyList<IReadOnlyList<IStereoEstimate>> stereoEstimates,
        bool useRawMapper,
        double offsetTowardsCamera);
}
