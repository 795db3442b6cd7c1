/*
 * Runs mesh point detection on the most recent camera images. It fetches the latest frames, from
 * all cameras or only from the stereo accessor's camera ids, and saves them as detection
 * snapshots. It then passes the first image, with the caller's spacing, quality, clustering and
 * boundary settings, to the base class detection.
 */
using System;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Cameras;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Methods.Services
{
    internal class MeshDetectionService : MeshDetectionServiceBase, IMeshDetectionService
    {
        private readonly ICameraGroupManager _cameraManager;
        private readonly IImageRepository<RealtimeMethod> _imageRepository;

        public MeshDetectionService(ICameraGroupManager cameraManager, IImageRepository<RealtimeMethod> imageRepository,
            IStereoCameraAccessor stereoCameraAccessor)
            : base(stereoCameraAccessor)
        {
            _cameraManager = cameraManager ?? throw new ArgumentNullException(nameof(cameraManager));
            _imageRepository = imageRepository ?? throw new ArgumentNullException(nameof(imageRepository));
        }

        public MeshDetectionResultsDto DetectPoints(IDisplayCoordinatesMapper mapper, int spacingPx,
            double patternQuality, double clusteringFactor, int maximumBoundaryDistancePx,
            DicAreaMeshDetectionModeDto detectionMode)
        {
            // The image list is disposed when the method returns, which is after the base
            // detection has used the first image.
            using var firstCameraImages = StereoCameraAccessor is null
                ? _cameraManager.GetLastImages()
                : _cameraManager.GetLastImagesById(StereoCameraAccessor.GetCameraIds(true));

            // When no frame has arrived yet, this returns an InvalidNoImage result instead of
            // throwing, unlike the crack probe path.
            if (firstCameraImages is null)
            {
                return new MeshDetectionResultsDto(MeshDetectionValidity.InvalidNoImage);
            }

            DetectionServiceHelper.SaveDetectionImages(_imageRepository, firstCameraImages);
            // Detection uses only index 0; the other images are saved but not detected on.
            return DetectPoints(firstCameraImages[0], mapper, spacingPx, patternQuality,
                clusteringFactor, maximumBoundaryDistancePx, detectionMode);
        }
    }
}
