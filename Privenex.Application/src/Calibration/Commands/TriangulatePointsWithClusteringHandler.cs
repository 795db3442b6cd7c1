/*
 * Builds a non-convex triangle mesh from image points. Before each run it sets up one shared
 * StagingMeshGenerator from the request's template side and clustering factor.
 */
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GalriNor.Tracking.ShapeDetectors;
using GalriNor.Types.PolygonArea;
using Privenex.Application.Requests.Calibration.Commands;

namespace Privenex.Application.Calibration.Commands
{
    public class TriangulatePointsWithClusteringHandler :
        IRequestHandler<TriangulatePointsWithClustering, List<PlaneIndexedTriangle>>
    { 
        /// <summary>
        /// The generator lives on the handler, so its settings persist between requests; each
        /// request overwrites all three before use.
        /// </summary>
        private readonly StagingMeshGenerator _generator = new StagingMeshGenerator();

        public Task<List<PlaneIndexedTriangle>> Handle(TriangulatePointsWithClustering request, CancellationToken cancellationToken)
        {
            this._generator.TemplateSide = request.TemplateSide;
            // Both factors are clamped to 0..5. A clustering factor of 4 gives 4, and 4 × 1.5 = 6
            // is clamped to 5; a factor of -1 gives 0 for both.
            this._generator.MinClusterDistanceFactor = Math.Min(Math.Max(request.ClusteringFactor, 0.0), 5.0);
            this._generator.MaxTriangleRadiusFactor = Math.Min(Math.Max(request.ClusteringFactor * 1.5, 0.0), 5.0);
            var triangles = _generator.CreateNonConvexTriangleMesh(request.ImagePointsPx, request.OnlyLargestCluster).Triangles;
            return Task.FromResult(triangles);
        }
    }
}
