using GalriNor.Types.Calibration.Stereo3D;
using OpenCvSharp;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Domain.Methods;
using Privenex.Application.Cameras.Services;
using Privenex.Domain.Cameras;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Services
{
    /// <summary>
    /// Builds stereo camera access from an offline method instead of live cameras, besides the
    /// public factory's accessor for a recorded frame.
    /// </summary>
    public interface IOfflineStereoCameraAccessorFactoryInternal : Privenex.Application.Requests.Cameras.Services.IOfflineStereoCameraAccessorFactory
    {
        IStereoCameraAccessor Create(OfflineMethod method);
    }
}
