/*
 * Represents an immutable 2D point or vector of doubles, with arithmetic against Point2D, Point2I
 * and Vector2D, rounding to integer points, distances, random jitter and generation, sorting along
 * the wider axis, and a point-in-polygon test. The polygon test walks the vertex sequence once and
 * classifies each edge with a cross product. A bounding-box check treats a point on an edge as
 * outside, and the remaining edges add to a winding number whose non-zero total means inside.
 * Equals is exact per coordinate, while AlmostEqual tolerates a Euclidean distance up to epsilon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry
{
    /// <summary>
    /// Real 2D point or vector.
    /// </summary>
    /// <remarks>
    /// JSON version is <c>{"X":-1.2,"Y":3.4}</c>.
    /// </remarks>
    [Serializable]
    [DataContract(Name = nameof(Point2D), Namespace = "")]
    public readonly struct Point2D : IPoint<Point2D>, IApproxEquatable<Point2D>
    {
        public static readonly Point2D Zero = new();
        /// <summary>
        /// double.Equals treats NaN as equal to NaN, so two NaN points compare equal under both
        /// Equals and ==.
        /// </summary>
        public static readonly Point2D NaN = new(double.NaN, double.NaN);

        [DataMember(Name = nameof(X), IsRequired = true)]
        public readonly double X;

        [DataMember(Name = nameof(Y), IsRequired = true)]
        public readonly double Y;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public Point3D ToPoint3D(double z = 0.0)
            => new(X, Y, z);

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public Point2I RoundTowardsZero()
            => new(X.FastRoundTowardsZero(), Y.FastRoundTowardsZero());

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public Point2I RoundAwayFromZero()
            => new(X.FastRoundAwayFromZero(), Y.FastRoundAwayFromZero());

        /// <summary>
        /// Square root of SquaredDistanceTo. For example, (4,6) and (1,2) differ by (3,4), so the
        /// squared distance is 25 and the distance is 5.
        /// </summary>
        [Pure]
        public double DistanceTo(Point2D pt)
            => Math.Sqrt(SquaredDistanceTo(pt));

        [Pure]
        public double SquaredDistanceTo(Point2D pt)
            => SquaredDistanceBetween(this, pt);

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static double SquaredDistanceBetween(Point2D pt0, Point2D pt1)
        {
            // Converts the difference to Vector2D to use its SquaredLength, which avoids a square
            // root for callers that only compare distances.
            var diff = (Vector2D)(pt0 - pt1);
            return diff.SquaredLength;
        }

        /// <summary>
        /// Shifts each coordinate by its own offset (2r − 1)·uniformJitter, where r is a separate
        /// draw from StaticRandomTs. A draw in [0,1) gives an offset in [−uniformJitter,
        /// uniformJitter).
        /// </summary>
        [Pure]
        public Point2D ToRandomizedPoint(double uniformJitter)
        {
            return new(
                       X + ((2 * StaticRandomTs.NextDouble() - 1) * uniformJitter),
                       Y + ((2 * StaticRandomTs.NextDouble() - 1) * uniformJitter)
                      );
        }

        #region "ARITHMETIC"

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator *(Point2D pt, double factor)
            => new(pt.X * factor, pt.Y * factor);

        /// <summary>
        /// Multiplies by the reciprocal, so a factor of 0 gives infinite or NaN coordinates instead
        /// of an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator /(Point2D pt, double factor)
            => pt * (1.0 / factor);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator +(Point2D left, Point2D right)
            => new(left.X + right.X, left.Y + right.Y);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator +(Point2D left, Point2I right)
            => new(left.X + right.X, left.Y + right.Y);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator +(Point2D left, Vector2D right)
            => new(left.X + right.X, left.Y + right.Y);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator -(Point2D left, Point2D right)
            => new(left.X - right.X, left.Y - right.Y);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator -(Point2D left, Point2I right)
            => new(left.X - right.X, left.Y - right.Y);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator -(Point2D left, Vector2D right)
            => new(left.X - right.X, left.Y - right.Y);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D operator -(Point2D pt)
            => new(-pt.X, -pt.Y);

        #endregion

        #region "CONVERSIONS"

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator Point2D(Point2I pt)
            => new(pt.X, pt.Y);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator Point2D(Vector2D vec)
            => new(vec.X, vec.Y);

        #endregion

        #region "INEQUALITY"

        /// <summary>
        /// Exact comparison with no tolerance; use AlmostEqual for values produced by arithmetic.
        /// </summary>
        public bool Equals(Point2D other)
        {
            return X.Equals(other.X) && Y.Equals(other.Y);
        }

        public override bool Equals(object obj)
        {
            return obj is Point2D other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the 397 multiply wrap instead of throwing in a checked build
                // context.
                return (X.GetHashCode() * 397) ^ Y.GetHashCode();
            }
        }

        public static bool operator ==(Point2D left, Point2D right)
            => left.Equals(right);

        public static bool operator !=(Point2D left, Point2D right)
            => !left.Equals(right);

        #endregion

        /// <summary>
        /// Rounds to at most three decimals and uses ';' as the separator. For example, (1.23456,
        /// −2) prints as "1.235;-2".
        /// </summary>
        public override string ToString() => $"{X:0.###};{Y:0.###}";

        [Pure]
        public Point2D RoundToNiceNumberWithin(double maxDiffX, double maxDiffY)
        {
            double x = X.RoundToNiceNumberWithin(maxDiffX);
            double y = Y.RoundToNiceNumberWithin(maxDiffY);
            return new(x, y);
        }

        #region "TO-NA"

        /// <summary>
        /// Compares squared values so no square root is needed. The tolerance is a circle of radius
        /// epsilon, not a per-axis bound.
        /// </summary>
        [Pure]
        public bool AlmostEqual(Point2D other, double epsilon = MathUtilities.Eps1EM6)
        {
            return SquaredDistanceTo(other) <= epsilon * epsilon;
        }

        [Pure]
        public static Point2D[] CreateRandomPoints(Random rnd, int length, double maxCoordDist = 100)
        {
            // (NextDouble − 0.5)·2·maxCoordDist spreads each coordinate over [−maxCoordDist,
            // maxCoordDist). With the default of 100 this is [−100, 100), and a length of 0 gives
            // an empty array.
            double maxCoordRange = 2 * maxCoordDist;

            var tPts = new Point2D[length];

            for (int i = 0; i < length; ++i)
            {
                tPts[i] = new(
                              (rnd.NextDouble() - 0.5) * maxCoordRange,
                              (rnd.NextDouble() - 0.5) * maxCoordRange
                             );
            }

            return tPts;
        }

        [Pure]
        public static IEnumerable<T> GetSortedAlongMajorDimension<T>(IReadOnlyCollection<T> items,
                                                                     Func<T, Point2D> getPointFunc)
        {
            // getPointFunc is evaluated once per item in each of these four passes and again
            // during sorting. An empty collection makes Min throw InvalidOperationException.
            double minX = items.Min(item => getPointFunc(item).X);
            double maxX = items.Max(item => getPointFunc(item).X);
            double minY = items.Min(item => getPointFunc(item).Y);
            double maxY = items.Max(item => getPointFunc(item).Y);

            double deltaX = Math.Abs(maxX - minX);
            double deltaY = Math.Abs(maxY - minY);

            // Sorts by the axis with the larger spread, and a tie sorts by Y. For example, x
            // spanning 0..10 and y spanning 0..3 gives an ordering by X. OrderBy is lazy, so the
            // sort runs only when the result is enumerated.
            if (deltaX > deltaY)
                return items.OrderBy(item => getPointFunc(item).X);
            else
                return items.OrderBy(item => getPointFunc(item).Y);
        }

        /// <summary>
        /// https://stackoverflow.com/questions/8721406/how-to-determine-if-a-point-is-inside-a-2d-convex-polygon
        /// </summary>
        public bool IntersectWithPolygon(IEnumerable<Point2D> polygon)
        {
            // The polygon is enumerated only once. Consecutive vertices form edges, and the first
            // vertex is kept to close the ring after the loop.
            int vertexCount = 0;
            int windingNumber = 0;

            Point2D? firstVertex = null;
            Point2D? lastVertex = null;

            foreach (var curVertex in polygon)
            {
                firstVertex ??= curVertex;

                if (lastVertex != null)
                {
                    double curSign = IsLeftOfLine(lastVertex.Value, curVertex);
                    // A zero cross product within the edge's bounds means this point lies on the
                    // edge itself, and the method then returns false.
                    if (curSign == 0 && IsWithinBounds(lastVertex.Value, curVertex))
                        return false;

                    // Update winding number.
                    windingNumber += GetWindingNumber(lastVertex.Value, curVertex);
                }

                lastVertex = curVertex;

                vertexCount++;
            }

            // Minimum polygon has 3 vertices.
            if (vertexCount < 3)
                return false;

            // Check closing segment.
            Point2D a = firstVertex!.Value;
            Point2D b = lastVertex!.Value; // Closing edge from (N - 1) to 0.

            // The cross-product sign may flip with the edge direction, but a zero result and the
            // bounding-box test do not depend on direction. So (first, last) detects a point on
            // the closing edge just as well as (last, first).
            double sign = IsLeftOfLine(a, b);
            if (sign == 0 && IsWithinBounds(a, b))
                return false;

            // Update winding number.
            windingNumber += GetWindingNumber(lastVertex.Value, a);

            // Finish.
            return windingNumber != 0;
        }

        /// <summary>
        /// Returns +1 for an edge crossing this point's Y upwards with the point strictly to its
        /// left, −1 for a downward crossing with the point strictly to its right, and otherwise 0.
        /// For example, take the unit square (0,0),(1,0),(1,1),(0,1) and the point (0.5,0.5). Only
        /// the edge (1,0)→(1,1) counts, giving +1 and so inside. The same square listed clockwise
        /// gives −1, which is also inside.
        /// </summary>
        private int GetWindingNumber(Point2D a, Point2D b)
        {
            // if start below this point then
            if (a.Y <= Y)
            {
                // if crossing upwards and the end is above this point then
                // the line is crossing upwards over this point
                if (b.Y > Y && IsLeftOfLine(a, b) > 0)
                {
                    return 1;
                }
            }
            else
            {
                // if crossing downwards and the end is below this point then
                // the line is crossing downwards below this point
                if (b.Y <= Y && IsLeftOfLine(a, b) < 0)
                {
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Inclusive bounding box of the edge. Together with a zero cross product it places the
        /// point on the segment itself rather than on the line extended beyond it.
        /// </summary>
        private bool IsWithinBounds(Point2D a, Point2D b)
            => X >= Math.Min(a.X, b.X) && X <= Math.Max(a.X, b.X)
               && Y >= Math.Min(a.Y, b.Y) && Y <= Math.Max(a.Y, b.Y);

        /// <summary>
        /// 2D cross product (b − a) × (this − a). It is positive when this point is left of a→b,
        /// negative when right, and zero when collinear. For example, a (0,0), b (1,0) and point
        /// (0,1) give 1·1 − 0 = 1.
        /// </summary>
        private double IsLeftOfLine(Point2D a, Point2D b)
        {
            return ((b.X - a.X) * (Y - a.Y)) - ((b.Y - a.Y) * (X - a.X));
        }

        #endregion
    }
}
