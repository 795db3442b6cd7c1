/*
 * Immutable 3D point of doubles whose operators keep affine rules: subtracting two points yields a
 * Vector3D, and adding or subtracting a vector yields a point. Distances come from the
 * SquaredLength of the difference vector. Exact equality compares components with double.Equals,
 * and AlmostEqual offers a tolerance-based match. CreateRandomPoints fills an array with points in
 * a cube around the origin.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry;

/// <summary>
/// Represents a point in 3-Dimensional Euclidian space.
/// </summary>
[Serializable]
[DataContract(Name = nameof(Point3D), Namespace = "")]
public readonly struct Point3D : IPoint<Point3D>
{
    /// <summary>
    /// Sentinel with NaN in every component. Because Equals uses double.Equals, NaN matches NaN
    /// here, so comparing against this field with == returns true.
    /// </summary>
    public static readonly Point3D NaN = new(double.NaN, double.NaN, double.NaN);
    public static readonly Point3D Zero;

    /// <summary>
    /// The X coordinate of the point.
    /// </summary>
    [DataMember(Name = nameof(X), IsRequired = true)]
    public readonly double X;

    /// <summary>
    /// The Y coordinate of the point.
    /// </summary>
    [DataMember(Name = nameof(Y), IsRequired = true)]
    public readonly double Y;

    /// <summary>
    /// The Z coordinate of the point.
    /// </summary>
    [DataMember(Name = nameof(Z), IsRequired = false)]
    public readonly double Z;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Point3D(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    /// <summary>
    /// z defaults to 0.0, so a 2D point lands on the XY plane unless a height is given.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Point3D(Point2D pt2D, double z = 0.0)
    {
        X = pt2D.X;
        Y = pt2D.Y;
        Z = z;
    }

    [Pure]
    public double DistanceTo(Point3D pt) => Math.Sqrt(SquaredDistanceTo(pt));

    [Pure]
    public double SquaredDistanceTo(Point3D pt) => SquaredDistanceBetween(this, pt);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static double SquaredDistanceBetween(Point3D pt0, Point3D pt1) => (pt0 - pt1).SquaredLength;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public Point2D ToPoint2DNoZ() => new(X, Y);

    #region Operators

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point3D operator *(Point3D pt, double factor) => new(pt.X * factor, pt.Y * factor, pt.Z * factor);

    /// <summary>
    /// Divides by multiplying with the reciprocal. A factor of 0 therefore yields infinite or NaN
    /// components rather than an exception.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point3D operator /(Point3D pt, double factor) => pt * (1.0 / factor);

    /// <summary>
    /// Adding two points is allowed as a plain component-wise sum, and GetMean relies on it when
    /// accumulating.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point3D operator +(Point3D left, Point3D right) => new(left.X + right.X, left.Y + right.Y, left.Z + right.Z);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point3D operator +(Point3D left, Vector3D right) => new(left.X + right.X, left.Y + right.Y, left.Z + right.Z);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3D operator -(Point3D left, Point3D right)
        => new(left.X - right.X, left.Y - right.Y, left.Z - right.Z);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point3D operator -(Point3D left, Vector3D right)
        => new(left.X - right.X, left.Y - right.Y, left.Z - right.Z);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point3D operator -(Point3D pt) => new(-pt.X, -pt.Y, -pt.Z);

    /// <summary>
    /// The explicit cast copies a vector's components into a point, treating a displacement from
    /// the origin as a position.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator Point3D(Vector3D vec) => new(vec.X, vec.Y, vec.Z);

    #endregion

    /// <summary>
    /// Prints at most three decimals per component, for example 1.23456 as 1.235.
    /// </summary>
    public override string ToString() => $"{X:0.###};{Y:0.###};{Z:0.###}";

    /// <summary>
    /// Compares the squared distance with epsilon squared, which avoids a square root. With epsilon
    /// 0.001, points match when their squared distance is at most 0.000001, which means they are at
    /// most 0.001 apart.
    /// </summary>
    [Pure]
    public bool AlmostEqual(Point3D other, double epsilon = MathUtilities.Eps1EM6)
        => SquaredDistanceTo(other) <= epsilon * epsilon;

    [Pure]
    public bool Equals(Point3D other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);

    [Pure]
    public override bool Equals(object obj) => obj is Point3D other && Equals(other);

    [Pure]
    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = X.GetHashCode();
            hashCode = (hashCode * 397) ^ Y.GetHashCode();
            hashCode = (hashCode * 397) ^ Z.GetHashCode();
            return hashCode;
        }
    }

    public static bool operator ==(Point3D left, Point3D right) => left.Equals(right);

    public static bool operator !=(Point3D left, Point3D right) => !left.Equals(right);

    [Pure]
    public static Point3D[] CreateRandomPoints(Random rnd, int length, double maxCoordDist = 100.0)
    {
        // NextDouble lies in [0, 1). Subtracting 0.5 and scaling by twice maxCoordDist puts each
        // coordinate in [-maxCoordDist, maxCoordDist), so with the default of 100 each coordinate
        // falls in [-100, 100).
        var maxCoord = 2.0 * maxCoordDist;
        var pts = new Point3D[length];

        for (var i = 0; i < length; i++)
            pts[i] = new Point3D((rnd.NextDouble() - 0.5) * maxCoord, (rnd.NextDouble() - 0.5) * maxCoord,
                                (rnd.NextDouble() - 0.5) * maxCoord);

        return pts;
    }
}
