using System;
using GalriNor.Calibration;
using GalriNor.Types.Calibration;
using GalriNor.Common.PolygonArea;
using GalriNor.Tracking.ShapeDetectors;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MoreLinq;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods;

namespace Privenex.Application.Methods.Services
{
    /// <summary>
    /// Provides the implementation of <see cref="IDetectionService"/> on offline data.
    /// </summary>
    public class OfflineMeshDetectionService : MeshDetectionServiceBase, IMeshDetectionService, IDetectionService
    {
        /// <summary>
        /// The application instance.
        /// </summary>
        private readonly IDomainApp _app;

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineMeshDetectionService"/> class.
        /// </summary>
        /// <param name="app">The target application.</param>
        /// <param name="stereoCameraAccessor">The target stereo camera accessor.</param>
        public OfflineMeshDetectionService(IDomainApp app, IStereoCameraAccessor stereoCameraAccessor) :
            base(stereoCameraAccessor)
        {
            // app and params
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        /// <summary>
        /// Detects mesh points in the reference image of the open post-process method.
        /// </summary>
        /// <param name="mapper">The target mapper instance.</param>
        /// <param name="spacingPx">The desired spacing, in pixels.</param>
        /// <param name="patternQuality">The quality threshold required.</param>
        /// <param name="clusteringFactor">The relative distance required for clusters.</param>
        /// <param name="maximumBoundaryDistancePx">The maximal distance for corner simplification, in pixels.</param>
        /// <param name="detectionMode">The detection mode used.</param>
        /// <returns>Detection results.</returns>
        public MeshDetectionResultsDto DetectPoints(
            IDisplayCoordinatesMapper mapper,
            int spacingPx,
            double patternQuality,
            double clusteringFactor,
            int maximumBoundaryDistancePx,
            DicAreaMeshDetectionModeDto detectionMode)
        {
            // Offline detection always works on the stored reference images of an open
            // post-process method.
            if (!(_app.Method is OfflineMethod method)) throw new NotSupportedException("Post-process method must be open.");
            if (method.ImagesAccessor == null) throw new InvalidOperationException("ImageAccessor must be initialized.");

            // acquire images
            using (var images = DetectionServiceHelper.GetOfflineReferenceImages(method, StereoCameraAccessor))
            {
                // quit if data no longer available
                if (images == null) return new MeshDetectionResultsDto(MeshDetectionValidity.InvalidNoImage);

                // run detection
                return DetectPoints(
                    images[0], mapper, 
                    spacingPx, patternQuality, clusteringFactor, maximumBoundaryDistancePx,
                    detectionMode);
            }
        }
    }
}
