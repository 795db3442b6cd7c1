/*
 * Declares creation of an offline stereo accessor from camera pairs, areas of interest, a method
 * name, a record name and a frame index.
 */
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Cameras.Services
{
    public interface IOfflineStereoCameraAccessorFactory
    {
        IOfflineStereoCameraAccessor Create(IReadOnlyList<StereoCameraPair> pairs, IReadOnlyList<Rectangle2I> aoIs, string methodName, string recordName, int frameIndex);
    }
}
