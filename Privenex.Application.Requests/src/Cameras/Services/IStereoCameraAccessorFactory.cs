/*
 * Declares creation of a stereo camera accessor either from explicit camera pairs or from a 3D
 * calibration id.
 */
using GalriNor.Types.Calibration.Stereo3D;
using System.Collections.Generic;


namespace Privenex.Application.Requests.Cameras.Services
{
    public interface IStereoCameraAccessorFactory
    {
        IStereoCameraAccessor Create(IReadOnlyList<StereoCameraPair> pairs);
        IStereoCameraAccessor Create(string calibration3dId);
    }
}
