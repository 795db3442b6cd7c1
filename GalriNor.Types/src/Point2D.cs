/*
 * Holds an immutable double-precision 2D point with data-contract serialization, arithmetic
 * operators against other point and vector types, distance measures, random generation and a
 * point-in-polygon test. Distances are built on the squared-distance helper, and the root is taken
 * only where a real length is returned; approximate equality compares squared values to avoid the
 * root. The polygon test walks the edges once, summing a winding number from crossing tests that
 * share one cross-product helper with the on-edge check. A companion static class converts whole
 * lists to 3D or jitters them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Utilities;

namespace GalriNor.Types
{
    /// <summary>
    /// Represents a two-dimensional point.
    /// </summary>
    [Serializable, DataContract(Name = "Point2D", Namespace = "")]
    public readonly struct Point2D : IApproxEquatable<Point2D>
    {
        /// <summary>
        /// Left at its default value, so it is (0, 0).
        /// </summary>
        public static readonly Point2D Zero;

        /// <summary>
        /// IsRequired makes data-contract deserialization fail when X is absent from the data.
        /// </summary>
        [DataMember(Name = "X", IsRequired = true)]
        public readonly double X;
        [DataMember(Name = "Y", IsRequired = true)]
        public readonly double Y;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Point2D(double x, double y)
        { 
            X = x;
            Y = y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public Point3D ToPoint3D()
        {
            // Z is fixed at 0, so the point lies in the XY plane.
            return new Point3D(X, Y, 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public Point2I RoundTowardsZero()
        {
            return new Point2I(X.FastRoundTowardsZero(), Y.FastRoundTowardsZero());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public Point2I RoundAwayFromZero()
        {
            return new Point2I(X.FastRoundAwayFromZero(), Y.FastRoundAwayFromZero());
        }

        [Pure]
        public double DistanceTo(Point2D pt)
        {
            // Takes the root of the squared distance: (0,0) to (3,4) gives sqrt(25) = 5.
            return Math.Sqrt(SquaredDistanceTo(pt));
        }

        [Pure]
        public double SquaredDistanceTo(Point2D pt)
        {
            return SquaredDistanceBetween(this, pt);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public static double SquaredDistanceBetween(Point2D pt0, Point2D pt1)
        {
            double dx = pt1.X - pt0.X;
            double dy = pt1.Y - pt0.Y;
            return dx * dx + dy * dy;
        }

        [Pure]
        public Point2D ToRandomizedPoint(double uniformJitter)
        {
            // Each axis moves by (2r − 1)·uniformJitter with its own draw r. A draw of 0.75 with a
            // jitter of 2 moves that axis by 1.
            return new Point2D(X + ((2 * StaticRandomTs.NextDouble() - 1) * uniformJitter),
                Y + ((2 * StaticRandomTs.NextDouble() - 1) * uniformJitter));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator *(Point2D pt, double factor)
        {
            return new Point2D(pt.X * factor, pt.Y * factor);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator +(Point2D left, Point2D right)
        {
            return new Point2D(left.X + right.X, left.Y + right.Y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator +(Point2D left, Point2I right)
        {
            return new Point2D(left.X + right.X, left.Y + right.Y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator +(Point2D left, Vector2D right)
        {
            return new Point2D(left.X + right.X, left.Y + right.Y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator -(Point2D left, Point2D right)
        {
            return new Point2D(left.X - right.X, left.Y - right.Y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator -(Point2D left, Point2I right)
        {
            return new Point2D(left.X - right.X, left.Y - right.Y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator -(Point2D left, Vector2D right)
        {
            return new Point2D(left.X - right.X, left.Y - right.Y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator -(Point2D pt)
        {
            return new Point2D(-pt.X, -pt.Y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator Point2D(Point2I pt)
        {
            return new Point2D(pt.X, pt.Y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator Point2D(Vector2D vec)
        {
            return new Point2D(vec.X, vec.Y);
        }

        public override string ToString()
        {
            // Prints at most three decimals with ';' between the axes, formatted with the current
            // culture; for example, (1.23456, 2) prints 1.235;2.
            return String.Format("{0:0.###};{1:0.###}", X, Y);
        }

        [Pure]
        public bool AlmostEqual(Point2D other, double epsilon = 1e-6)
        {
            // Comparing the squared distance against epsilon² avoids a square root. With the
            // default 1e-6, the points must lie within 1e-6 of each other.
            return SquaredDistanceTo(other) <= epsilon * epsilon;
        }

        /// <summary>
        /// Creates random points within a 2d-plane and with respect to max. coordinate distance.
        /// </summary>
        /// <param name="rnd">Random number generator</param>
        /// <param name="length">Number of points.</param>
        /// <param name="maxCoordDist">Max. coordinate distance.</param>
        [Pure]
        public static Point2D[] CreateRandomPoints(Random rnd, int length, double maxCoordDist = 100)
        {
            double wd = 2 * maxCoordDist;

            var result = new Point2D[length];
            for (var i = 0; i < length; i++)
            {
                // With Random.NextDouble in [0, 1), (r − 0.5)·2·maxCoordDist falls in
                // [−maxCoordDist, maxCoordDist). For example, r = 0.75 with the default 100 gives
                // 50.
                result[i] = new Point2D((rnd.NextDouble() - 0.5) * wd, (rnd.NextDouble() - 0.5) * wd);
            }

            return result;
        }

        /// <summary>
        /// Calculates the square root of the average of the squared distances between the points.
        /// </summary>
        [Pure]
        public static double ComputeRmse(IEnumerable<Point2D> pts0, IEnumerable<Point2D> pts1)
        {
            // When both inputs are lists, the indexed overload handles them and checks the counts
            // before any work.
            if (pts0 is IReadOnlyList<Point2D> ptsA && pts1 is IReadOnlyList<Point2D> ptsB)
            {
                return ComputeRmse(ptsA, ptsB);
            }

            using var e0 = pts0.GetEnumerator();
            using var e1 = pts1.GetEnumerator();

            double sumDist = 0;
            double n = 0;
            while (e0.MoveNext())
            {
                // The loop is driven by pts0, and running out of pts1 first throws.
                if (!e1.MoveNext()) throw new ArgumentOutOfRangeException(nameof(pts1), "Number of points must be the same.");

                var p0 = e0.Current;
                var p1 = e1.Current;
                sumDist += p0.SquaredDistanceTo(p1);
                n++;
            }

            // Square root of the mean squared distance: distances 3 and 4 give sqrt((9 + 16)/2) ≈
            // 3.54. Empty input gives 0/0, which is NaN.
            return Math.Sqrt(sumDist / n);
        }

        /// <summary>
        /// Calculates the square root of the average of the squared distances between the points.
        /// </summary>
        [Pure]
        public static double ComputeRmse(IReadOnlyList<Point2D> pts0, IReadOnlyList<Point2D> pts1)
        {
            // The counts are compared before any distance is taken.
            if (pts0.Count != pts1.Count) throw new ArgumentOutOfRangeException(nameof(pts1), "Number of points must be the same.");

            int n = pts0.Count;
            double sumDist = 0;
            for (int i = 0; i < n; i++)
            {
                sumDist += pts0[i].SquaredDistanceTo(pts1[i]);
            }

            // With no points, n is 0 and the result is NaN.
            return Math.Sqrt(sumDist / n);
        }

        [Pure]
        public static IEnumerable<T> GetSortedAlongMajorDimension<T>(IReadOnlyCollection<T> items, Func<T, Point2D> getPointFunc)
        {
            // Min and Max throw on an empty collection. getPointFunc is called once per item in
            // each of the four scans and again by the sort.
            var minX = items.Min(item => getPointFunc(item).X);
            var maxX = items.Max(item => getPointFunc(item).X);
            var minY = items.Min(item => getPointFunc(item).Y);
            var maxY = items.Max(item => getPointFunc(item).Y);
            // When the spreads are equal, the items are sorted by Y. For example, X from 0 to 10
            // and Y from 0 to 4 give dx = 10 > 4, so X decides. OrderBy is deferred, so sorting
            // happens only when the result is enumerated.
            var dx = maxX - minX;
            var dy = maxY - minY;

            // Sort points along longest dimension
            return Math.Abs(dx) > Math.Abs(dy) ? items.OrderBy(item => getPointFunc(item).X) : items.OrderBy(item => getPointFunc(item).Y);
        }

        /// <summary>
        /// Winding-number test: the point is inside when the signed crossings of the edges sum to a
        /// nonzero value, so regions a self-overlapping polygon wraps more than once also count as
        /// inside. Input with fewer than three vertices gives false.
        /// </summary>
        public bool IntersectWithPolygon(IEnumerable<Point2D> polygon)
        {
            int vertxCount = 0;
            int windingNumber = 0;
            Point2D? firstPt = null, prevPt = null;
            foreach (var pt in polygon)
            {
                // The first vertex is remembered so the closing edge, from the last vertex back to
                // it, can be tested after the loop.
                firstPt ??= pt;
                if (prevPt != null)
                {
                    // A point exactly on an edge counts as outside.
                    if (IsOnSegment(prevPt.Value, pt)) return false;
                    windingNumber += GetWindingNumber(prevPt.Value, pt);
                }

                prevPt = pt;
                vertxCount++;
            }

            // Edges of shorter input were already tested in the loop, but two vertices cannot
            // enclose anything.
            if (vertxCount < 3) return false;

            if (firstPt != null)
            {
                // Closes the ring. If the caller repeated the first vertex at the end, this edge
                // has zero length and adds nothing to the winding number.
                if (IsOnSegment(firstPt.Value, prevPt.Value)) return false;
                windingNumber += GetWindingNumber(prevPt.Value, firstPt.Value);
            }

            return windingNumber != 0;
        }

        /// <summary>
        /// Returns +1 for an edge that crosses the point's horizontal line upward with the point
        /// strictly left of it, −1 for a downward crossing with the point strictly right, and 0
        /// otherwise. Using ≤ on one end and &gt; on the other makes a vertex lying on the line
        /// count for only one of its two edges.
        /// </summary>
        private int GetWindingNumber(Point2D a, Point2D b)
        {
            // start y <= P.y
            if (a.Y <= Y)
            {          
                // an upward crossing
                if (b.Y > Y)
                {
                    // P left of edge
                    if (IsLeftOfLine(a, b) > 0) return 1;
                }
            }
            // start y > P.y (no test needed)
            else
            {
                // a downward crossing
                if (b.Y <= Y)
                {
                    // P right of edge
                    if (IsLeftOfLine(a, b) < 0) return -1;
                    
                }
            }

            return 0;
        }

        private bool IsOnSegment(Point2D a, Point2D b)
        {
            // Tests exact collinearity, through a zero cross product, and then the bounding box of
            // a and b. There is no tolerance, so a point off the edge only by rounding error is
            // not on it.
            return IsLeftOfLine(a, b) == 0
                && X >= Math.Min(a.X, b.X) && X <= Math.Max(a.X, b.X)
                && Y >= Math.Min(a.Y, b.Y) && Y <= Math.Max(a.Y, b.Y);
        }

        private double IsLeftOfLine(Point2D a, Point2D b)
        {
            // Cross product of a→b with a→this point: positive when the point is left of the
            // directed line, negative when right, zero when collinear. For a=(0,0), b=(0,1) and
            // the point (−1, 0.5), the result is 0·0.5 − 1·(−1) = 1, so the point is left.
            return (b.X - a.X) * (Y - a.Y) - (b.Y - a.Y) * (X - a.X);
        }
    }

    /// <summary>
    /// This class provides extension methods for Point2D collections.
    /// </summary>
    public static class Point2DExtensions
    {
        /// <summary>
        /// Converts two dimensional points to three dimensional points by
        /// taking {x, y} from the two dimensional points and setting z to 0.
        /// </summary>
        [Pure]
        public static Point3D[] ToPoints3D(this IReadOnlyList<Point2D> pts2D)
        {
            var result = new Point3D[pts2D.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = pts2D[i].ToPoint3D();
            }
            return result;
        }

        /// <summary>
        /// Converts two dimensional points to three dimensional points by
        /// taking {x, y} from the two dimensional points and setting z to 0.
        /// Missing points stay missing.
        /// </summary>
        [Pure]
        public static Point3D?[] ToPoints3D(this IReadOnlyList<Point2D?> pts2D)
        {
            var result = new Point3D?[pts2D.Count];
            for (int i = 0; i < result.Length; i++)
            {
                var pt = pts2D[i];
                // A null entry stays null through the null-conditional call.
                result[i] = pt?.ToPoint3D();
            }
            return result;
        }

        /// <summary>
        /// Creates a list of randomized points from the given list of points.
        /// </summary>
        /// <param name="pts2D">Source points.</param>
        /// <param name="uniformJitter">The max. distance from the source points.</param>
        [Pure]
        public static Point2D[] ToRandomizedPoints(this IReadOnlyList<Point2D> pts2D, double uniformJitter)
        {
            // Zero or negative jitter throws before anything is allocated.
            if (uniformJitter <= 0) throw new ArgumentOutOfRangeException(nameof(uniformJitter), "Value must be positive.");
            
            var result = new Point2D[pts2D.Count];
            var nrg = new UniformRandomNumberGeneratorTs(-uniformJitter, uniformJitter);
            for (int i = 0; i < result.Length; i++)
            {
                // Each axis gets its own draw from a generator bounded by ±uniformJitter. The
                // generator is created anew on each call.
                result[i] = pts2D[i] + new Point2D(nrg.NextDouble(), nrg.NextDouble());
            }

            return result;
        }
    }
}
