/*
 * Static helpers for detection images. One replaces the saved set of detection snapshots in a
 * repository. The other reads an offline method's reference frame, limited to the stereo cameras
 * when a stereo accessor is given.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Methods.Services
{
    public static class DetectionServiceHelper
    {
        public static void SaveDetectionImages(IImageRepository<RealtimeMethod> imageRepository,
            IReadOnlyList<CameraImageB> images)
        {
            if (imageRepository is null)
            {
                throw new ArgumentNullException(nameof(imageRepository));
            }

            if (images is null)
            {
                throw new ArgumentNullException(nameof(images));
            }

            imageRepository.ClearImages("_detection");
            // The index is formatted with at least two digits, so image 3 becomes
            // _detection-03.bmp and image 12 becomes _detection-12.bmp. The saves run in parallel,
            // so their order is not fixed.
            Parallel.For(0, images.Count, i =>
                imageRepository.SaveImage(images[i].Image, $"{"_detection"}-{i:00}.bmp"));
        }

        public static RetainableList<CameraImageB> GetOfflineReferenceImages(OfflineMethod method,
            IStereoCameraAccessor stereoCameraAccessor)
        {
            if (method.ImagesAccessor is null)
            {
                throw new InvalidOperationException("ImageAccessor must be initialized.");
            }

            // With no stereo accessor, every camera's image at the reference index is returned.
            // Otherwise the stereo camera ids are mapped to indices, and only those cameras are
            // read.
            if (stereoCameraAccessor is null)
            {
                return method.ImagesAccessor.GetImages(method.ReferenceIndex);
            }

            var cameraIds = stereoCameraAccessor.GetCameraIds(true);
            var cameraIndices = stereoCameraAccessor.GetCameraIndices(cameraIds);
            return method.ImagesAccessor.GetImages(method.ReferenceIndex, cameraIndices);
        }
    }
}
