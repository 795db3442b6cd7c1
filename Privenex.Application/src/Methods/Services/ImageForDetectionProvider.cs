/*
 * Holds the latest camera images for one detection run. CaptureImages replaces the held list with
 * the newest frames, taken from all cameras or only from the stereo accessor's camera ids. Images
 * exposes that same list until the next capture or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Cameras;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Methods.Services
{
    public class ImageForDetectionProvider : IImageForDetectionProvider
    {
        private readonly ICameraGroupManager _cameraGroupManager;
        private readonly IStereoCameraAccessor _stereoCameraAccessor;
        private readonly DisposableList<CameraImageB> _referenceImages;

        public ImageForDetectionProvider(ICameraGroupManager cameraGroupManager,
            IStereoCameraAccessor stereoCameraAccessor)
        {
            _cameraGroupManager = cameraGroupManager ?? throw new ArgumentNullException(nameof(cameraGroupManager));
            // Null is accepted here, and CaptureImages then reads the last images of all cameras.
            _stereoCameraAccessor = stereoCameraAccessor;
            _referenceImages = new DisposableList<CameraImageB>();
        }

        public IReadOnlyList<CameraImageB> Images => _referenceImages;

        public void CaptureImages()
        {
            if (_referenceImages.Any())
            {
                _referenceImages.Clear();
            }

            var images = _stereoCameraAccessor is null
                ? _cameraGroupManager.GetLastImages()
                : _cameraGroupManager.GetLastImagesById(_stereoCameraAccessor.GetCameraIds(true));

            // The list was already cleared above, so after this throw Images is empty instead of
            // still holding the previous capture.
            if (images is null)
            {
                throw new InvalidOperationException("No image from camera has come yet.");
            }

            _referenceImages.AddRange(images);
        }

        public void Dispose()
        {
            _referenceImages.Dispose();
        }
    }
}
