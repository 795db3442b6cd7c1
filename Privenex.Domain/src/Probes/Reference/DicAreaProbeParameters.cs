/*
 * Bundles the input for an area probe update: the polygon outline, hole rings, custom points, a
 * precomputed mesh of points and triangles, and the settings for generating a mesh. The
 * position-only flag and the coordinate mapper go to the base, which rejects a null mapper. Unlike
 * the line and point parameter types, IsValid here never consults the mapper, so any geometry,
 * even empty, is accepted.
 */
namespace Privenex.Domain.Probes.Reference
{
    using System.Collections.Generic;
    using GalriNor.Types.Calibration;
    using GalriNor.Types.Geometry;
    using GalriNor.Types.PolygonArea;

    public class DicAreaProbeParameters : ProbeParameters
    {
        #region Public Constructors

        public DicAreaProbeParameters(
            IReadOnlyList<Point3D> polygonVertices,
            IReadOnlyList<Point3D> customPoints,
            IReadOnlyList<IReadOnlyList<Point3D>> holeVertices,
            IReadOnlyList<Point3D> meshPoints,
            IReadOnlyList<PlaneIndexedTriangle> meshTriangles,
            int approximatePointCount,
            PolygonAreaGeneratorType areaMeshType,
            int smoothingStepCount,
            bool updateOnlyPositionKeepL0,
            IDisplayCoordinatesMapper mapper)
            : base(updateOnlyPositionKeepL0, mapper)
        {
            // Every list is stored as passed, with no null check and no copy.
            PolygonVertices = polygonVertices;
            CustomPoints = customPoints;
            HoleVertices = holeVertices;
            MeshPoints = meshPoints;
            MeshTriangles = meshTriangles;
            ApproximatePointCount = approximatePointCount;
            AreaMeshType = areaMeshType;
            SmoothingStepCount = smoothingStepCount;
        }

        public IReadOnlyList<Point3D> PolygonVertices { get; }

        public IReadOnlyList<Point3D> CustomPoints { get; }

        /// <summary>
        /// Nested lists: one vertex list for each hole.
        /// </summary>
        public IReadOnlyList<IReadOnlyList<Point3D>> HoleVertices { get; }

        public IReadOnlyList<Point3D> MeshPoints { get; }

        public IReadOnlyList<PlaneIndexedTriangle> MeshTriangles { get; }

        public int ApproximatePointCount { get; }

        public PolygonAreaGeneratorType AreaMeshType { get; }

        public int SmoothingStepCount { get; }
        #endregion Public Constructors

        /// <summary>
        /// Because this returns true, the mapper-based point and line checks used by the other
        /// parameter types never reject an area update.
        /// </summary>
        public override bool IsValid()
        {
            // ipak uvijek validni jer mozda pustamo prazno pa se popuni
            return true;
        }
    }
}
