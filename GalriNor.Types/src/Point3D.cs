using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using JetBrains.Annotations;

namespace GalriNor.Types
{
    /// <summary>Point in 3D space.</summary>
    [Serializable]
    [DataContract(Name = "Point3D", Namespace = "")]
    public readonly struct Point3D : IApproxEquatable<Point3D>
    {
        /// <summary>Zero, origin.</summary>
        public static readonly Point3D Zero = default(Point3D);

        /// <summary>X coordinate.</summary>
        [DataMember(Name = "X", IsRequired = true)]
        public readonly double X;

        /// <summary>Y coordinate.</summary>
        [DataMember(Name = "Y", IsRequired = true)]
        public readonly double Y;

        /// <summary>Z coordinate = inverse depth.</summary>
        [DataMember(Name = "Z", IsRequired = false)]
        public readonly double Z;

        /// <summary>Initialize a new instance of the <see cref="Point3D"/> struct.</summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="z">Z coordinate.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Point3D(double x, double y, double z)
        {
            // Z is optional in the data contract, so a deserialized point without Z keeps 0 here;
            // all three fields are set because a readonly struct constructor must assign every
            // field.
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>Initialize a new instance of the <see cref="Point3D"/> struct.</summary>
        /// <param name="pt2D">X, Y coordinates.</param>
        /// <param name="z">Z coordinate.</param>
        public Point3D(in Point2D pt2D, double z = 0.0)
        {
            // Z defaults to 0.0, matching the default for a point deserialized without a Z member.
            X = pt2D.X;
            Y = pt2D.Y;
            Z = z;
        }

        /// <summary>The Euclidean distance between <em>this</em> and <paramref name="pt"/>.</summary>
        /// <param name="pt">The other <see cref="Point3D"/>.</param>
        /// <returns>Euclidean distance.</returns>
        [Pure]
        public double DistanceTo(Point3D pt)
        {
            // The square root is taken only here; comparisons should use SquaredDistanceTo to
            // avoid it.
            return Math.Sqrt(SquaredDistanceTo(pt));
        }

        /// <summary>The squared Euclidean distance between <em>this</em> and <paramref name="pt"/>.</summary>
        /// <param name="pt">The other <see cref="Point3D"/>.</param>
        /// <returns>Squared Euclidean distance.</returns>
        [Pure]
        public double SquaredDistanceTo(Point3D pt)
        {
            return SquaredDistanceBetween(this, pt);
        }

        /// <summary>Squared distance between two points.</summary>
        /// <param name="pt0">The one point <see cref="Point3D"/>.</param>
        /// <param name="pt1">The other point <see cref="Point3D"/>.</param>
        /// <returns>Squared Distance.</returns>
        [Pure]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double SquaredDistanceBetween(Point3D pt0, Point3D pt1)
        {
            // Order of subtraction does not matter because each difference is squared.
            var xDiff = pt1.X - pt0.X;
            var yDiff = pt1.Y - pt0.Y;
            var zDiff = pt1.Z - pt0.Z;
            // Example: (0,0,0) to (1,2,2) gives 1 + 4 + 4 = 9, so DistanceTo returns 3. Very large
            // coordinates can overflow to infinity before the square root.
            return (xDiff * xDiff) + (yDiff * yDiff) + (zDiff * zDiff);
        }

        /// <summary>Returns a new <see cref="Point2D"/>with X and Y value.</summary>
        /// <returns>New <see cref="Point2D"/> with same X and Y value.</returns>
        [Pure]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Point2D ToPoint2DNoZ()
        {
            // Z is dropped, not projected; no division by Z takes place.
            return new Point2D(X, Y);
        }

        /// <summary>Multiplies this <see cref="Point3D"/> with a scalar.</summary>
        /// <param name="pt">This <see cref="Point3D"/>.</param>
        /// <param name="factor">The factor to multiply this <see cref="Point3D"/> with.</param>
        /// <returns>New <see cref="Point3D"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point3D operator *(Point3D pt, double factor)
        {
            // Scales all three coordinates, including Z, so GetMean relies on this to divide by
            // the count.
            return new Point3D(pt.X * factor, pt.Y * factor, pt.Z * factor);
        }

        /// <summary>Adds two <see cref="Point3D"/>.</summary>
        /// <param name="left">Left <see cref="Point3D"/>.</param>
        /// <param name="right">Right <see cref="Point3D"/>.</param>
        /// <returns>New <see cref="Point3D"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point3D operator +(Point3D left, Point3D right)
        {
            return new Point3D(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        /// <summary>Adds a <see cref="Point3D"/> and a <see cref="Vector3D"/>.</summary>
        /// <param name="left">Left <see cref="Point3D"/>.</param>
        /// <param name="right">Right <see cref="Vector3D"/>.</param>
        /// <returns>New <see cref="Point3D"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point3D operator +(Point3D left, Vector3D right)
        {
            return new Point3D(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        /// <summary>Subtracts another <see cref="Point3D"/> from <paramref name="left"/>.</summary>
        /// <param name="left">Left <see cref="Point3D"/>.</param>
        /// <param name="right">Right <see cref="Point3D"/>.</param>
        /// <returns>New <see cref="Vector3D"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3D operator -(Point3D left, Point3D right)
        {
            // Point minus point yields a Vector3D, while point minus vector yields a Point3D.
            return new Vector3D(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        /// <summary>Subtracts a <see cref="Vector3D"/> from <paramref name="left"/>.</summary>
        /// <param name="left">Left <see cref="Point3D"/>.</param>
        /// <param name="right">Right <see cref="Vector3D"/>.</param>
        /// <returns>New <see cref="Point3D"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point3D operator -(Point3D left, Vector3D right)
        {
            return new Point3D(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        /// <summary>Returns the negative counterpart of <paramref name="pt"/>.</summary>
        /// <param name="pt">The <see cref="Point3D"/>.</param>
        /// <returns>New <see cref="Point3D"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point3D operator -(Point3D pt)
        {
            return new Point3D(-pt.X, -pt.Y, -pt.Z);
        }

        /// <summary>Converts a vector to a point.</summary>
        /// <param name="vec">The <see cref="Vector3D"/>.</param>
        /// <returns>New <see cref="Point3D"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator Point3D(Vector3D vec)
        {
            return new Point3D(vec.X, vec.Y, vec.Z);
        }

        /// <summary>Returns a string of the format "{X};{Y};{Z}".</summary>
        /// <returns>The string with X, Y and Z values, seperated by ';'.</returns>
        public override string ToString()
        {
            // Uses the current culture, so the decimal separator may be a comma, which can clash
            // with the ';' separator.
            return $"{X:0.###};{Y:0.###};{Z:0.###}";
        }

        /// <summary>
        /// This approximate equality depends on the actual distance in <see cref="Point3D"/> space. Thus, for large coordinates,
        /// a higher <paramref name="epsilon"/> is needed.
        /// </summary>
        /// <param name="other">The other <see cref="Point3D"/>.</param>
        /// <param name="epsilon">The required maximum distance between points.</param>
        /// <returns>True if distance between <em>this</em> and <paramref name="other"/> is less than <paramref name="epsilon"/>.</returns>
        [Pure]
        public bool AlmostEqual(Point3D other, double epsilon = 1E-6)
        {
            // Compares squared values to avoid a square root; the test is inclusive, so a distance
            // exactly equal to epsilon counts as equal. Example: epsilon 1E-6 allows a squared
            // distance up to 1E-12.
            return SquaredDistanceTo(other) <= epsilon * epsilon;
        }

        /// <summary>Create an array with (pseudo-) random points.</summary>
        /// <param name="rnd">The (pseudo-) random number generator.</param>
        /// <param name="length">The array length.</param>
        /// <param name="maxCoordDist">Maximum distance in each coordinate direction (X, Y, Z) from zero.</param>
        /// <returns>New array with <see cref="Point3D"/> items.</returns>
        [Pure]
        public static Point3D[] CreateRandomPoints(Random rnd, int length, double maxCoordDist = 100)
        {
            // Each coordinate is mapped from [0, 1) to [-maxCoordDist, maxCoordDist). Example:
            // with 100, NextDouble 0.75 gives (0.75 - 0.5) * 200 = 50.
            var diamCoordDist = 2 * maxCoordDist;
            // A negative length throws when the array is created; zero yields an empty array.
            var ptsRnd = new Point3D[length];
            for (var i = 0; i < length; i++)
                ptsRnd[i] = new Point3D(
                    (rnd.NextDouble() - 0.5) * diamCoordDist,
                    (rnd.NextDouble() - 0.5) * diamCoordDist,
                    (rnd.NextDouble() - 0.5) * diamCoordDist);
            return ptsRnd;
        }
    }

    /// <summary>Extensions for <see cref="Point3D"/>.</summary>
    public static class Point3DExtensions
    {
        /// <summary>
        /// Convert all <see cref="Point3D"/> to a <see cref="Point2D"/>. All Z values will be dropped.
        /// </summary>
        /// <param name="pts3D">The <see cref="Point3D"/> items.</param>
        /// <returns>New array with <see cref="Point2D"/> items. Length is that of <paramref name="pts3D"/>.</returns>
        [Pure]
        public static Point2D[] ToPoints2DNoZ(this IReadOnlyList<Point3D> pts3D)
        {
            // The output has the same length and order as the input.
            var pts2D = new Point2D[pts3D.Count];
            for (var i = 0; i < pts2D.Length; i++) pts2D[i] = pts3D[i].ToPoint2DNoZ();
            return pts2D;
        }

        /// <summary>
        /// Convert all <see cref="Point3D"/> to a <see cref="Point2D"/>.
        /// All Z values will be dropped.<br />
        /// Each point may be null, such that no mapping/transformation exists for this point.
        /// </summary>
        /// <param name="pts3D">The <see cref="Point3D"/> items.</param>
        /// <returns>
        /// New array with <see cref="Nullable{Point2D}"/> items. Length is that of <paramref name="pts3D"/>.
        /// A value may be null, if the corresponding value in <paramref name="pts3D"/> was null.
        /// </returns>
        [Pure]
        public static Point2D?[] ToPoints2DNoZ(this IReadOnlyList<Point3D?> pts3D)
        {
            var pts2D = new Point2D?[pts3D.Count];
            for (var i = 0; i < pts2D.Length; i++)
                pts2D[i] = pts3D[i]?.ToPoint2DNoZ();
            return pts2D;
        }

        /// <summary>Mean <see cref="Point3D"/> of <paramref name="pts"/>.</summary>
        /// <param name="pts">Collection with <see cref="Point3D"/>.</param>
        /// <returns>Mean <see cref="Point3D"/>.</returns>
        [Pure]
        public static Point3D GetMean(this IReadOnlyList<Point3D> pts)
        {
            var count = pts.Count;
            // An empty list would divide by zero, so it is rejected up front instead of yielding
            // NaN coordinates.
            if (count == 0) { throw new ArgumentOutOfRangeException(nameof(pts)); }

            var mean = default(Point3D);
            for (var i = 0; i < count; i++)
                mean += pts[i];

            // Multiplies by the reciprocal because only a scalar multiply operator exists.
            // Example: sum (3,6,9) over 3 points gives (1,2,3).
            return mean * (1.0 / count);
        }
    }
}
