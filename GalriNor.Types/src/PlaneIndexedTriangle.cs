/*
 * Describes a triangle as three indexes into a shared point list, and gathers static helpers that
 * work on such triangles or on raw side lengths and corner points. Instance methods look the
 * corners up in a list the caller passes in, either plain or nullable, and the winding methods use
 * those corners to decide whether B and C are swapped. The static mesh helpers walk a triangle
 * collection to build per-point neighbor lists, the set of all edges, or the edges met only once.
 * The measure helpers chain: perimeter feeds Heron's area, which feeds height and circumradius,
 * and height feeds aspect ratio.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using GalriNor.Types.Utilities;

namespace GalriNor.Types
{
    /// <summary>
    /// Represents three indexes of points which form an triangle.
    /// </summary>
    public readonly struct PlaneIndexedTriangle
    {
        /// <summary>
        /// Index of the first corner. All three indexes point into whatever list the caller passes
        /// to the lookup methods, and nothing here checks them against that list's length.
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

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public bool IsValid<T>(IReadOnlyList<T?> points)  where T : struct
        {
            // An index outside the list throws from the list's indexer; it is not reported as
            // invalid.
            return points[IdxA] != null && points[IdxB] != null && points[IdxC] != null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public void GetPoints<T>(IReadOnlyList<T> points, out T a, out T b, out T c) where T : struct
        {
            a = points[IdxA];
            b = points[IdxB];
            c = points[IdxC];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public bool GetValidPoints<T>(IReadOnlyList<T?> points, ref T a, ref T b, ref T c) where T : struct
        {
            // Each corner is checked before the next one is read, so the first missing point
            // returns false and a, b and c keep the values the caller passed in.
            T? a0 = points[IdxA];
            if (a0 == null) return false;
            T? b0 = points[IdxB];
            if (b0 == null) return false;
            T? c0 = points[IdxC];
            if (c0 == null) return false;

            // The outputs are assigned only after all three corners are known to exist, so a false
            // result never leaves a partial set.
            a = a0.Value;
            b = b0.Value;
            c = c0.Value;
            return true;
        }

        [Pure]
        public bool HasCcwWinding(IReadOnlyList<Point2D> points)
        {
            this.GetPoints(points, out var a, out var b, out var c);
            // Counter-clockwise means c lies on the positive side of the line from a to b. A zero
            // result, where all three corners are collinear, counts as not counter-clockwise.
            return new Line2D(a, b).GetPointPosition(c) > 0;
        }

        [Pure]
        public PlaneIndexedTriangle ToCcwWinding(IReadOnlyList<Point2D> points)
        {
            // Swapping B and C reverses the orientation and keeps A first. A collinear triangle is
            // also swapped, because HasCcwWinding returns false for it.
            return HasCcwWinding(points) ? this : new PlaneIndexedTriangle(IdxA, IdxC, IdxB);
        }

        public static void ChangeToCcwWinding(IList<PlaneIndexedTriangle> triangles, IReadOnlyList<Point2D> points)
        {
            for (int i = 0; i<triangles.Count; i++)
            {
                // The struct is readonly, so each entry is replaced with a new value rather than
                // changed in place.
                triangles[i] = triangles[i].ToCcwWinding(points);
            }
        }

        [Pure]
        public static List<int>[] GetIndexedNeighbors(int pointCount, IReadOnlyCollection<PlaneIndexedTriangle> triangles)
        {
            // A pointCount below 3 throws. Any triangle index at or above pointCount throws
            // IndexOutOfRangeException from the array lookup below.
            if (pointCount < 3) throw new ArgumentOutOfRangeException(nameof(pointCount));
            if (triangles == null) throw new ArgumentNullException(nameof(triangles));

            var indexedNeighbors = new List<int>[pointCount];
            for (int i = 0; i < indexedNeighbors.Length; i++)
            {
                indexedNeighbors[i] = new List<int>(8);
            }

            foreach (var triangle in triangles)
            {
                // Each corner receives the other two corners, so after the loop a point's list
                // holds every point it shares a triangle with.
                indexedNeighbors[triangle.IdxA].AddIfNotExists(triangle.IdxB);
                indexedNeighbors[triangle.IdxA].AddIfNotExists(triangle.IdxC);
                indexedNeighbors[triangle.IdxB].AddIfNotExists(triangle.IdxA);
                indexedNeighbors[triangle.IdxB].AddIfNotExists(triangle.IdxC);
                indexedNeighbors[triangle.IdxC].AddIfNotExists(triangle.IdxA);
                indexedNeighbors[triangle.IdxC].AddIfNotExists(triangle.IdxB);
            }

            return indexedNeighbors;
        }

        [Pure]
        public static HashSet<PlaneIndexedNonDirectedEdge> GetIndexedEdges(IReadOnlyCollection<PlaneIndexedTriangle> triangles)
        {
            if (triangles == null) throw new ArgumentNullException(nameof(triangles));

            var indexedEdges = new HashSet<PlaneIndexedNonDirectedEdge>();
            foreach (var triangle in triangles)
            {                
                // The third constructor argument is -1 here, whereas GetBoundaryEdges passes the
                // opposite corner. Repeats collapse according to PlaneIndexedNonDirectedEdge's own
                // equality.
                indexedEdges.Add(new PlaneIndexedNonDirectedEdge(triangle.IdxA, triangle.IdxB, -1));
                indexedEdges.Add(new PlaneIndexedNonDirectedEdge(triangle.IdxB, triangle.IdxC, -1));
                indexedEdges.Add(new PlaneIndexedNonDirectedEdge(triangle.IdxC, triangle.IdxA, -1));
            }

            return indexedEdges;
        }

        [Pure]
        public static HashSet<PlaneIndexedNonDirectedEdge> GetBoundaryEdges(IReadOnlyCollection<PlaneIndexedTriangle> triangles)
        {
            if (triangles == null) throw new ArgumentNullException(nameof(triangles));

            var edgesAdded = new HashSet<PlaneIndexedNonDirectedEdge>();
            var edgesFiltered = new HashSet<PlaneIndexedNonDirectedEdge>();

            foreach (var triangle in triangles)
            {
                // Each edge carries the triangle's remaining corner as its third index; for
                // example, edge A–B carries C.
                var edgeABC = new PlaneIndexedNonDirectedEdge(triangle.IdxA, triangle.IdxB, triangle.IdxC);
                var edgeBCA = new PlaneIndexedNonDirectedEdge(triangle.IdxB, triangle.IdxC, triangle.IdxA);
                var edgeCAB = new PlaneIndexedNonDirectedEdge(triangle.IdxC, triangle.IdxA, triangle.IdxB);

                foreach (var edge in new PlaneIndexedNonDirectedEdge[] { edgeABC, edgeBCA, edgeCAB })
                {
                    // The first sighting of an edge adds it to the result, and any later sighting
                    // removes it. An edge shared by two triangles therefore drops out, and only
                    // edges met exactly once remain.
                    if (edgesAdded.Add(edge)) edgesFiltered.Add(edge);
                    else edgesFiltered.Remove(edge);
                }
            }

            return edgesFiltered;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public static double GetPerimeter(double a, double b, double c)
        {
            return a + b + c;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public static double GetArea(double a, double b, double c)
        {
            // Heron's formula, with p as half the perimeter. Sides 3, 4 and 5 give p = 6 and
            // sqrt(6·3·2·1) = 6.
            double p = GetPerimeter(a, b, c) * 0.5;
            return Math.Sqrt(p * (p - a) * (p - b) * (p - c));
        }

        [Pure]
        public static double GetHeight(double a, double b, double c, double baseLength)
        {
            double area = GetArea(a, b, c);
            // Height onto the given base, from area = base·height/2. Sides 3, 4 and 5 with base 5
            // give 2·6/5 = 2.4. A zero baseLength divides by zero.
            return 2 * area / baseLength;
        }

        [Pure]
        public static double GetArea(in Point2D p1, in Point2D p2, in Point2D p3)
        {
            // Shoelace formula with an absolute value, so the order of the corners does not
            // matter. Corners (0,0), (4,0) and (0,3) give 0.5·|0 + 12 + 0| = 6.
            return 0.5 * Math.Abs(p1.X * (p2.Y - p3.Y) + p2.X * (p3.Y - p1.Y) + p3.X * (p1.Y - p2.Y));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public static double GetCircumcircleRadius(double a, double b, double c)
        {
            double area = GetArea(a, b, c);
            // Uses R = abc / (4·area). Sides 3, 4 and 5 give 60 / 24 = 2.5. Collinear sides give
            // zero area, so the division is by zero.
            return a * b * c / (4 * area);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public static double GetCircumcircleRadius(in Point2D a, in Point2D b, in Point2D c)
        {
            // u, v and u − v (which equals a − b) are the three side vectors. The denominator
            // 2·CrossMagnitude(u, v) plays the role of 4·area, since the cross product's magnitude
            // is twice the triangle's area.
            var u = (Vector2D)(a - c);
            var v = (Vector2D)(b - c);
            return u.Length * v.Length * (u - v).Length / (2 * u.CrossMagnitude(v));
        }

        [Pure]
        public static Point2D GetCentroid(in Point2D a, in Point2D b, in Point2D c)
        {
            return new Point2D((a.X + b.X + c.X) / 3.0, (a.Y + b.Y + c.Y) / 3.0);
        }

        [Pure]
        public static Point3D GetCentroid(in Point3D a, in Point3D b, in Point3D c)
        {
            double x = (a.X + b.X + c.X) / 3.0;
            double y = (a.Y + b.Y + c.Y) / 3.0;
            double z = (a.Z + b.Z + c.Z) / 3.0;
            return new Point3D(x, y, z);
        }

        [Pure]
        public static double GetAspectRatio(Point2D a, Point2D b, Point2D c)
        {
            double lenAb = a.DistanceTo(b);
            double lenBc = b.DistanceTo(c);
            double lenCa = c.DistanceTo(a);
            // The height is taken onto the longest side, which is the shortest of the three
            // heights. An equilateral triangle of side 1 gives about 0.866 / 1 ≈ 0.866; a 3-4-5
            // triangle gives 2.4 / 5 = 0.48.
            double maxSide = Math.Max(lenCa, Math.Max(lenAb, lenBc));
            // All corners coinciding makes every side zero. That case returns 0 instead of
            // computing 0 / 0.
            if (maxSide <= 0) return 0;
            double hmin = GetHeight(lenAb, lenBc, lenCa, maxSide);
            return hmin / maxSide;
        }

        [Pure]
        public static double GetAspectRatio(in Point3D a, in Point3D b, in Point3D c)
        {
            // Same steps as the two-dimensional overload, using three-dimensional distances.
            double lenAb = a.DistanceTo(b);
            double lenBc = b.DistanceTo(c);
            double lenCa = c.DistanceTo(a);
            double maxSide = Math.Max(lenCa, Math.Max(lenAb, lenBc));
            if (maxSide <= 0) return 0;
            double hmin = GetHeight(lenAb, lenBc, lenCa, maxSide);
            return hmin / maxSide;
        }

        /// <summary>
        /// Enumerates the indexes forming this instance:
        /// {idxA, idxB, idxC}
        /// </summary>
        /// <returns>Enumerable collection of indexes forming this instance.</returns>
        [Pure]
        public IEnumerable<int> AsEnumerableIndexes()
        {
            // Yields A, B and C in that order, the same order the indexer uses for 0, 1 and 2.
            yield return IdxA;
            yield return IdxB;
            yield return IdxC;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public int[] AsIndexArray()
        {
            return new[] { IdxA, IdxB, IdxC };
        }

        public int this[int i]
        {
            get
            {
                switch (i)
                {
                    case 0: return IdxA;
                    case 1: return IdxB;
                    case 2: return IdxC;
                    // Only 0, 1 and 2 are valid. Any other value throws, and the exception carries
                    // the rejected index.
                    default: throw new ArgumentOutOfRangeException(nameof(i), i, null);
                }
            }
        }

        public override string ToString()
        {
            return String.Format("[{0} {1} {2}]", IdxA, IdxB, IdxC);
        }
    }
}
