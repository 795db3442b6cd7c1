/*
 * Creates a new image provider on each call, passing it this factory's camera manager and optional
 * stereo accessor. The caller owns the returned provider and disposes it, as the crack probe
 * service does with a using declaration.
 */
using System;
using Privenex.Domain.Cameras;
using GalriNor.Types.Calibration.Stereo3D;

namespace Privenex.Application.Methods.Services
{
    public class ImageForDetectionProviderFactory : IImageForDetectionProviderFactory
    {
        private readonly ICameraGroupManager _cameraGroupManager;

        private readonly IStereoCameraAccessor? _stereoCameraAccessor;

        public ImageForDetectionProviderFactory(ICameraGroupManager cameraGroupManager,
            IStereoCameraAccessor? stereoCameraAccessor)
        {
            _cameraGroupManager = cameraGroupManager ?? throw new ArgumentNullException(nameof(cameraGroupManager));
            _stereoCameraAccessor = stereoCameraAccessor;
        }

        public IImageForDetectionProvider Create()
        {
            return new ImageForDetectionProvider(_cameraGroupManager, _stereoCameraAccessor);
        }
    }
}
