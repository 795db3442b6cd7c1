using GalriNor.Calibration.CameraModel;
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
    /// Builds stereo camera access from an offline method instead of live cameras.
    /// </summary>
    public interface IOfflineStereoCameraAccessorFactory
    {
        IStereoCameraAccessor Create(OfflineMethod method);
    }
}
