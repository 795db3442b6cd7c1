using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalriNor.Calibration;
using GalriNor.Types.Calibration;
using GalriNor.Common.PolygonArea;
using GalriNor.Tracking.ShapeDetectors;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.PolygonArea;
using GalriNor.Types.Utilities;
using MoreLinq;
using Privenex.Application.Requests.Methods.Dtos;

namespace Privenex.Application.Methods.Services
{
    /// <summary>
    /// Base implementation of <see cref="Requests.Methods.Services.IMeshDetectionService">"mesh detection service"</see>.
    /// </summary>
    public abstract class MeshDetectionServiceBase
    {
        /// <summary>
        /// The <see cref="StagingMeshGenerator"/> instance used.
        /// </summary>
        private readonly StagingMeshGenerator _generator = new StagingMeshGenerator();

        /// <summary>
        /// Initializes a new instance of the <see cref="MeshDetectionServiceBase"/> class.
        /// </summary>
        /// <param name="stereoCameraAccessor">The target stereo camera accessor.</param>
        protected MeshDetectionServiceBase(IStereoCameraAccessor stereoCameraAccessor)
        {
            // stereo
            StereoCameraAccessor = stereoCameraAccessor;
            // DetectPoints overwrites this from the detection mode on every call, so it only
            // matters before the first detection.
            _generator.JoinPolygons = true;
        }

        // ------------------------------------------------------------------------
        // properties

        /// <summary>
        /// Gets <see cref="IStereoCameraAccessor"/> instance.
        /// </summary>
        protected IStereoCameraAccessor StereoCameraAccessor { get; }

        // ------------------------------------------------------------------------
        // protected

        /// <summary>
        /// Processes actual points detection using specified source image.
        /// </summary>
        /// <param name="image">The source image.</param>
        /// <param name="mapper">The target mapper instance.</param>
        /// <param name="spacingPx">The desired spacing, in pixels.</param>
        /// <param name="patternQuality">The quality threshold required.</param>
        /// <param name="clusteringFactor">The relative distance required for clusters.</param>
        /// <param name="maximumBoundaryDistancePx">The maximal distance for corner simplification, in pixels.</param>
        /// <param name="detectionMode">The detection mode used.</param>
        /// <returns>Detected points.</returns>
        protected MeshDetectionResultsDto DetectPoints(
            CameraImageB image,
            IDisplayCoordinatesMapper mapper,
            int spacingPx,
            double patternQuality,
            double clusteringFactor,
            int maximumBoundaryDistancePx,
            DicAreaMeshDetectionModeDto detectionMode)
        {
            // update mode
            _generator.JoinPolygons = detectionMode == DicAreaMeshDetectionModeDto.JoinedPolygonsWithInnerPoints;

            // detection
            _generator.TemplateSide = spacingPx;
            _generator.MinTemplateQuality = patternQuality;
            // The clustering factor is clamped to the range 0 to 5, so a negative value becomes 0
            // and anything above 5 becomes 5.
            _generator.MinClusterDistanceFactor = Math.Min(Math.Max(clusteringFactor, 0.0), 5.0);
            // The triangle radius factor is 1.5 times the clustering factor, clamped to the same
            // range; a factor of 2 gives 3, and a factor of 4 gives 6, which is capped at 5.
            _generator.MaxTriangleRadiusFactor = Math.Min(Math.Max(clusteringFactor * 1.5, 0.0), 5.0);
            var pointsPx = _generator.DetectQualityPoints(image.Image);
            // At least four detected points are needed before any triangulation or polygon is
            // attempted.
            if (pointsPx.Length < 4) return new MeshDetectionResultsDto(MeshDetectionValidity.InvalidNoPoints);

            // pre-filter invalid camera/world points
            (var preFilteredPtsPx, var preFilteredPtsWorld) = FilterPointsByWorldMappingParallel(mapper, pointsPx);
            // Only points whose mapping returned a value remain here, so pointsPx and
            // preFilteredPtsWorld stay index-aligned from this step on.
            pointsPx = preFilteredPtsPx.Select(item => item.PointPx).ToArray();
            if (pointsPx.Length < 4) return new MeshDetectionResultsDto(MeshDetectionValidity.InvalidNoCorrespondences);

            // building polygons
            var nonConvexMesh = _generator.CreateNonConvexTriangleMesh(pointsPx);
            // Triangles and polygons are built from the pre-filtered points only, so points
            // without a world mapping never shape the boundary.
            var nonConvexPolygons = _generator.CreateNonConvexPolygons(nonConvexMesh.Triangles, pointsPx);
            if (nonConvexPolygons.Count == 0)
                return new MeshDetectionResultsDto(MeshDetectionValidity.InvalidNoPoints);

            // building polygon
            var polygonPtsPx = (_generator.JoinPolygons
                    ? nonConvexPolygons.Single()
                    : nonConvexPolygons.MaxBy(item => item.Area))
                .GetSimplifiedShape(pointsPx, maximumBoundaryDistancePx);
            // A simplified shape of three or fewer vertices is reported as an insufficient area,
            // so at least four boundary vertices are always returned.
            if (polygonPtsPx.Length <= 3)
                return new MeshDetectionResultsDto(MeshDetectionValidity.InvalidNoPoints);

            // map actual points
            (var completePtsPx, var completePtsWorld) = FilterPointsByWorldMapping(mapper, polygonPtsPx);

            // return results
            if (detectionMode == DicAreaMeshDetectionModeDto.SinglePolygonBoundaryOnly)
                return new MeshDetectionResultsDto(
                    completePtsPx,
                    completePtsWorld);
            (var innerPtsPx, var innerPtsWorld) = FilterInnerPoints(
                preFilteredPtsPx, preFilteredPtsWorld,
                polygonPtsPx);
            // In the other modes the boundary vertices are returned together with the pre-filtered
            // points that lie inside the boundary polygon.
            return new MeshDetectionResultsDto(
                completePtsPx, completePtsWorld,
                innerPtsPx, innerPtsWorld);
        }

        /// <summary>
        /// Filters out points that cannot be mapped properly.
        /// </summary>
        /// <param name="mapper">The target mapper instance.</param>
        /// <param name="pointsPx">The source points in pixels.</param>
        /// <returns>Filtered points.</returns>
        private static (List<CameraPointPx> filteredPtsPx, List<Point3D> filteredPtsWorld) FilterPointsByWorldMappingParallel(
            IDisplayCoordinatesMapper mapper,
            IReadOnlyList<Point2D> pointsPx)
        {
            // map actual points
            var filteredPtsPx = new List<CameraPointPx>(pointsPx.Count);
            var filteredPtsWorld = new List<Point3D>(pointsPx.Count);
            // Output order follows thread completion, not input order, but each pixel point and
            // its world point are added under the same lock, so the two lists keep matching
            // indices.
            Parallel.For(0, pointsPx.Count, i =>
                {
                    var pt = pointsPx[i];
                    var itemPx = new CameraPointPx(0, pt, WorldMappingResult.Estimated);
                    var mapResult = mapper.SingleImageToWorld(itemPx);

                    // skip invalid data
                    if (!mapResult.HasValue) return;
                    // A point whose mapping returned a value is kept even when it is not as full as the mapper
                    // (a 3D mapper falling back to one camera); it is only tagged as estimated.
                    itemPx = itemPx.WithResult(mapResult.Value.is3D == mapper.Is3D ? WorldMappingResult.Found : WorldMappingResult.Estimated);

                    // store
                    lock (filteredPtsPx)
                    {
                        filteredPtsPx.Add(itemPx);
                        filteredPtsWorld.Add(mapResult.Value.wPt);
                    }
                }
            );
            return (filteredPtsPx, filteredPtsWorld);
        }

        /// <summary>
        /// Filters out mesh points that cannot be mapped properly.
        /// </summary>
        /// <param name="mapper">The target mapper instance.</param>
        /// <param name="pointsPx">The source points in pixels.</param>
        /// <returns>Filtered points.</returns>
        private static (List<CameraPointPx> filteredPtsPx, List<Point3D> filteredPtsWorld) FilterPointsByWorldMapping(
            IDisplayCoordinatesMapper mapper,
            IReadOnlyList<Point2D> pointsPx)
        {
            // map actual points
            var filteredPtsPx = new List<CameraPointPx>(pointsPx.Count);
            var filteredPtsWorld = new List<Point3D>(pointsPx.Count);
            // This runs sequentially, so the polygon vertex order is kept, which the boundary
            // depends on.
            foreach (var pt in pointsPx)
            {
                var itemPx = new CameraPointPx(0, pt, WorldMappingResult.Estimated);
                var mapResult = mapper.SingleImageToWorld(itemPx);

                // skip invalid data
                if (!mapResult.HasValue) continue;
                itemPx = itemPx.WithResult(mapResult.Value.is3D == mapper.Is3D ? WorldMappingResult.Found : WorldMappingResult.Estimated);

                // store
                filteredPtsPx.Add(itemPx);
                filteredPtsWorld.Add(mapResult.Value.wPt);
            }
            return (filteredPtsPx, filteredPtsWorld);
        }

        /// <summary>
        /// Filters out points that are not within the specified polygon.
        /// </summary>
        /// <param name="meshPointsPx">The mesh points in pixels.</param>
        /// <param name="meshPointsWorld">The mesh points in world coordinates.</param>
        /// <param name="polygonPointsPx">The polygon vertices.</param>
        /// <returns>Filtered points.</returns>
        private static (List<CameraPointPx> filteredPtsPx, List<Point3D> filteredPtsWorld) FilterInnerPoints(
            IReadOnlyList<CameraPointPx> meshPointsPx,
            IReadOnlyList<Point3D> meshPointsWorld,
            IReadOnlyList<Point2D> polygonPointsPx)
        {
            var filteredPtsPx = new List<CameraPointPx>(meshPointsPx.Count);
            var filteredPtsWorld = new List<Point3D>(meshPointsPx.Count);
            // Results come out in arbitrary order, but the pixel and world lists are filled under
            // one lock and stay paired by index.
            Parallel.For(0, meshPointsPx.Count, i =>
            {
                var pointPx = meshPointsPx[i];

                // use only points within polygon
                if (!pointPx.PointPx.IntersectWithPolygon(polygonPointsPx)) return;

                // store
                lock (filteredPtsPx)
                {
                    filteredPtsPx.Add(pointPx);
                    // The world point is taken by the same index i, which relies on the two input
                    // lists being index-aligned.
                    filteredPtsWorld.Add(meshPointsWorld[i]);
                }
            });
            return (filteredPtsPx, filteredPtsWorld);
        }
    }
}
