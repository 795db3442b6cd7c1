/*
 * Creates an IRecalibrationStereoCameraAccessor from a list of stereo camera pairs, a list of
 * areas of interest, a method name, a record name and a frame index.
 */
using System.Collections.Generic;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration.Stereo3D;

namespace Privenex.Application.Requests.Cameras.Services;

/// <summary>
/// Factory zum Erstellen eines <see cref="IRecalibrationStereoCameraAccessor"/>.
/// </summary>
public interface IRecalibrationStereoCameraAccessorFactory
{
    IRecalibrationStereoCameraAccessor Create(
        IReadOnlyList<StereoCameraPair> pairs,
        IReadOnlyList<Rectangle2I> aoIs,
        string methodName,
        string recordName,
        int frameIndex);
}
