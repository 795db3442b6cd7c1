/*
 * Point on a mesh edge given as a fraction from I0 to I1, from which a 3D position or an
 * interpolated scalar is computed.
 */
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.PolygonArea {
    public readonly struct WeightedEdgePoint {
        public OrientedEdge Edge { get; }
        public double Weight01 { get; }

        public WeightedEdgePoint(OrientedEdge edge, double weight01) {
            Edge = edge;
            Weight01 = weight01;
        }

        [Pure]
        internal static WeightedEdgePoint CreateForPoint(int pointIndex)
            => new WeightedEdgePoint(new OrientedEdge(pointIndex, pointIndex),
                1d);

        [Pure]
        public Point3D GetPoint(IReadOnlyList<Point3D?> vertices) {
            var p0 = vertices[Edge.I0];
            var p1 = vertices[Edge.I1];
            if (p0 == null || p1 == null)
                throw new System.InvalidOperationException(
                    $"Intersected edge must have defined points.");
            // Weight 0 gives vertex I0, 1 gives vertex I1, and 0.25 a point a quarter of the way
            // from I0.
            return p0.Value + (p1.Value - p0.Value) * Weight01;
        }

        [Pure]
        public double? GetValue(IReadOnlyList<double?> values)
            => values[Edge.I0] + ((values[Edge.I1] - values[Edge.I0])
                                  * Weight01);

        public override string ToString()
            => $"{Edge}@{Weight01:F3}";
    }
}
