/*
 * Represents a triangle as three indices into a point list held by the caller, and gathers helpers
 * built on it. Instance methods resolve the indices against a list, check nullable points, and
 * test or flip the winding so that C lies on the positive side of A→B. Static methods build
 * per-point neighbour lists, the set of all edges and the set of boundary edges from a triangle
 * collection. The remaining static methods are formulas on side lengths or coordinates: Heron's
 * area, height, circumcircle radius, centroid and an aspect ratio.
 */
using GalriNor.Types.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;

using JetBrains.Annotations;

namespace GalriNor.Types.PolygonArea
{
    public readonly struct PlaneIndexedTriangle
    {
        /// <summary>
        /// No range check is done here. An index outside the list makes the list indexer throw when
        /// points are read.
        /// </summary>
        public readonly int IdxA;
        public readonly int IdxB;
        public readonly int IdxC;

        public PlaneIndexedTriangle(int idxA, int idxB, int idxC)
        {
            IdxA = idxA;
            IdxB = idxB;
            IdxC = idxC;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public bool IsValid<T>([NotNull, ItemCanBeNull] IReadOnlyList<T?> points) where T : struct =>
            points[IdxA].HasValue && points[IdxB].HasValue && points[IdxC].HasValue;

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public void GetPoints<T>([NotNull] IReadOnlyList<T> points, [NotNull] out T a, [NotNull] out T b, [NotNull] out T c) where T : struct
        {
            a = points[IdxA];
            b = points[IdxB];
            c = points[IdxC];
        }

        /// <summary>
        /// Checks A, B and C in that order and returns false at the first empty entry. The ref
        /// arguments are written only when all three have values; otherwise they are left as
        /// passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        [ContractAnnotation("=>false, a:null,b:null,c:null")]
        [ContractAnnotation("=>true,a:notnull,b:notnull,c:notnull")]
        public bool GetValidPoints<T>([NotNull, ItemCanBeNull] IReadOnlyList<T?> points, [CanBeNull] ref T a, [CanBeNull] ref T b, [CanBeNull] ref T c) where T : struct
        {
            var aCheck = points[IdxA];
            if (!aCheck.HasValue) {
                return false;
            }

            var bCheck = points[IdxB];
            if (!bCheck.HasValue) {
                return false;
            }

            var cCheck = points[IdxC];
            if (!cCheck.HasValue) {
                return false;
            }

            a = aCheck.Value;
            b = bCheck.Value;
            c = cCheck.Value;

            return true;
        }

        /// <summary>
        /// A positive GetPointPosition of C against the line A→B counts as counter-clockwise. Zero
        /// (collinear points) and negative results give false.
        /// </summary>
        [Pure]
        public bool HasCcwWinding([NotNull] IReadOnlyList<Point2D> points)
        {
            GetPoints(points, out Point2D a, out Point2D b, out Point2D c);

            var line = new Line2D(a, b);
            var isCcw = line.GetPointPosition(c) > 0;
            return isCcw;
        }

        [Pure]
        public PlaneIndexedTriangle ToCcwWinding([NotNull] IReadOnlyList<Point2D> points)
        {
            if (HasCcwWinding(points)) {
                return this;
            }

            // Swapping B and C reverses the turn direction. A collinear triangle is swapped too,
            // because HasCcwWinding returns false for it.
            var ccw = new PlaneIndexedTriangle(idxA: IdxA, idxB: IdxC, idxC: IdxB);
            return ccw;
        }

        /// <summary>
        /// Replaces each element in place, so triangles must be a writable list.
        /// </summary>
        public static void ChangeToCcwWinding([NotNull]IList<PlaneIndexedTriangle> triangles, [NotNull] IReadOnlyList<Point2D> points)
        {
            for (var idx = 0; idx < triangles.Count; idx++) {
                triangles[idx] = triangles[idx].ToCcwWinding(points);
            }
        }

        /// <summary>
        /// Each index of a triangle receives the other two through AddIfNotExists. For triangles [0
        /// 1 2] and [0 2 3], point 0 is given 1 and 2, then 2 and 3. Indices must be below
        /// pointCount or the array access throws.
        /// </summary>
        [Pure, NotNull]
        public static List<int>[] GetIndexedNeighbors(int pointCount, [NotNull] IReadOnlyCollection<PlaneIndexedTriangle> triangles)
        {
            if (pointCount < 3) {
                throw new ArgumentOutOfRangeException(nameof(pointCount));
            }
            if (triangles == null) {
                throw new ArgumentNullException(nameof(triangles));
            }
            var neighbors = new List<int>[pointCount];
            for (var idx = 0; idx < pointCount; idx++) {
                neighbors[idx] = new List<int>(8);
            }

            foreach (var triangle in triangles) {

                neighbors[triangle.IdxA].AddIfNotExists(triangle.IdxB);
                neighbors[triangle.IdxA].AddIfNotExists(triangle.IdxC);

                neighbors[triangle.IdxB].AddIfNotExists(triangle.IdxA);
                neighbors[triangle.IdxB].AddIfNotExists(triangle.IdxC);

                neighbors[triangle.IdxC].AddIfNotExists(triangle.IdxA);
                neighbors[triangle.IdxC].AddIfNotExists(triangle.IdxB);
            }

            return neighbors;
        }

        /// <summary>
        /// The third constructor argument is -1 for every edge. Whether an edge shared by two
        /// triangles is stored once therefore depends only on how PlaneIndexedNonDirectedEdge
        /// compares its first two indices.
        /// </summary>
        [Pure]
        public static HashSet<PlaneIndexedNonDirectedEdge> GetIndexedEdges([NotNull] IReadOnlyCollection<PlaneIndexedTriangle> triangles)
        {
            if (triangles == null) {
                throw new ArgumentNullException(nameof(triangles));
            }

            var boundary = new HashSet<PlaneIndexedNonDirectedEdge>();
            foreach (var triangle in triangles) {
                boundary.Add(new PlaneIndexedNonDirectedEdge(triangle.IdxA, triangle.IdxB, -1));
                boundary.Add(new PlaneIndexedNonDirectedEdge(triangle.IdxB, triangle.IdxC, -1));
                boundary.Add(new PlaneIndexedNonDirectedEdge(triangle.IdxC, triangle.IdxA, -1));
            }

            return boundary;
        }

        [Pure]
        public static HashSet<PlaneIndexedNonDirectedEdge> GetBoundaryEdges([NotNull] IReadOnlyCollection<PlaneIndexedTriangle> triangles)
        {
            if (triangles == null) {
                throw new ArgumentNullException(nameof(triangles));
            }

            var uniqueEdges = new HashSet<PlaneIndexedNonDirectedEdge>();
            var boundaryEdges = new HashSet<PlaneIndexedNonDirectedEdge>();

            foreach (var triangle in triangles) {
                // Each edge carries the triangle's opposite vertex as its third argument.
                var edgeAb = new PlaneIndexedNonDirectedEdge(triangle.IdxA, triangle.IdxB, triangle.IdxC);
                var edgeBc = new PlaneIndexedNonDirectedEdge(triangle.IdxB, triangle.IdxC, triangle.IdxA);
                var edgeCa = new PlaneIndexedNonDirectedEdge(triangle.IdxC, triangle.IdxA, triangle.IdxB);
                var edges = new[] { edgeAb, edgeBc, edgeCa };

                // The first time uniqueEdges accepts an edge, it goes into boundaryEdges. A later
                // match removes it, and a third match finds nothing to remove. Only edges seen
                // exactly once remain, each as the instance from its single triangle.
                foreach (var edge in edges) {
                    if (uniqueEdges.Add(edge)) {
                        boundaryEdges.Add(edge);
                    }
                    else {
                        boundaryEdges.Remove(edge);
                    }
                }
            }

            return boundaryEdges;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static double GetPerimeter(double a, double b, double c) => a + b + c;

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static double GetArea(double a, double b, double c)
        {
            // p is half the perimeter: sides 3, 4, 5 give p = 6 and area √(6·3·2·1) = 6. Lengths
            // that break the triangle inequality make the product negative, and Math.Sqrt then
            // returns NaN.
            double p = GetPerimeter(a: a, b: b, c: c) * 0.5, area = Math.Sqrt(p * (p - a) * (p - b) * (p - c));
            return area;
        }

        [Pure]
        public static double GetHeight(double a, double b, double c, double baseLength)
        {
            var area = GetArea(a: a, b: b, c: c);
            // Follows from area = base·height/2: sides 3, 4, 5 on base 5 give 2·6/5 = 2.4.
            var height = 2 * area / baseLength;
            return height;
        }

        /// <summary>
        /// Takes half the absolute coordinate determinant, so the result does not depend on point
        /// order.
        /// </summary>
        [Pure]
        public static double GetArea(Point2D p1, Point2D p2, Point2D p3)
            => 0.5 * Math.Abs(p1.X * (p2.Y - p3.Y) + p2.X * (p3.Y - p1.Y) + p3.X * (p1.Y - p2.Y));

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static double GetCircumcircleRadius(double a, double b, double c)
        {
            var s = GetArea(a: a, b: b, c: c);
            // R = abc/(4·area): sides 3, 4, 5 give 60/24 = 2.5. A degenerate triangle has area 0,
            // and the division yields infinity.
            return a * b * c / (4 * s);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static double GetCircumcircleRadius(Point2D a, Point2D b, Point2D c)
        {
            var v1 = (Vector2D)(a - c);
            var v2 = (Vector2D)(b - c);
            // v1 and v2 run from C to A and B, so v1 − v2 is A − B and the three lengths are the
            // sides. The cross magnitude stands for twice the area, which makes this abc/(4·area)
            // again. For example, A = (3,0), B = (0,4), C = (0,0) gives 3·4·5/(2·12) = 2.5.
            var radius = v1.Length * v2.Length * (v1 - v2).Length / (2 * v1.CrossMagnitude(v2));
            return radius;
        }

        [Pure]
        public static Point2D GetCentroid(Point2D a, Point2D b, Point2D c)
            => new Point2D(x: (a.X + b.X + c.X) / 3.0, y: (a.Y + b.Y + c.Y) / 3.0);

        [Pure]
        public static Point3D GetCentroid(Point3D a, Point3D b, Point3D c)
        {
            var cX = (a.X + b.X + c.X) / 3.0;
            var cY = (a.Y + b.Y + c.Y) / 3.0;
            var cZ = (a.Z + b.Z + c.Z) / 3.0;
            return new Point3D(cX, cY, cZ);
        }

        //https://stackoverflow.com/questions/3350874/triangulate-how-to-get-the-best-possible-result-out-of-a-bunch-of-points
        [Pure]
        public static double GetAspectRatio(Point2D a, Point2D b, Point2D c)
        {
            var d1 = a.DistanceTo(b);
            var d2 = b.DistanceTo(c);
            var d3 = c.DistanceTo(a);

            // Returns the height over the longest side divided by that side. An equilateral
            // triangle gives about 0.866, sides 3, 4, 5 give 2.4/5 = 0.48, and flatter triangles
            // approach 0.
            var longestLength = Math.Max(d3, Math.Max(d1, d2));
            // The longest side is zero only when all three points coincide; returning 0 avoids
            // dividing by it.
            if (longestLength <= 0) {
                return 0;
            }

            var height = GetHeight(a: d1, b: d2, c: d3, baseLength: longestLength);
            return height / longestLength;
        }

//https://stackoverflow.com/questions/3350874/triangulate-how-to-get-the-best-possible-result-out-of-a-bunch-of-points
        [Pure]
        public static double GetAspectRatio(Point3D a, Point3D b, Point3D c)
        {
            // Same computation as the 2D overload, with distances measured in 3D.
            var d1 = a.DistanceTo(b);
            var d2 = b.DistanceTo(c);
            var d3 = c.DistanceTo(a);

            var longestLength = Math.Max(d3, Math.Max(d1, d2));
            if (longestLength <= 0) {
                return 0;
            }

            var height = GetHeight(a: d1, b: d2, c: d3, baseLength: longestLength);
            return height / longestLength;
        }

        /// <summary>
        /// Lazy iterator over A, B and C; AsIndexArray instead allocates a new array on each call.
        /// </summary>
        [Pure]
        public IEnumerable<int> AsEnumerableIndexes()
        {
            yield return IdxA;
            yield return IdxB;
            yield return IdxC;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public int[] AsIndexArray() => new[] { IdxA, IdxB, IdxC };

        /// <summary>
        /// Only 0, 1 and 2 are valid positions.
        /// </summary>
        public int this[int i] => i switch {
            0 => IdxA,
            1 => IdxB,
            2 => IdxC,
            _ => throw new ArgumentOutOfRangeException(nameof(i), i, null)
        };

        public override string ToString() => $"[{IdxA} {IdxB} {IdxC}]";
    }
}
