/*
 * Immutable integer grid point with value equality, integer squared distance and two orderings:
 * ColumnMajorComparer sorts by X then Y, and RowMajorComparer sorts by Y then X. The arithmetic
 * lives in SquaredDistanceBetween, which both instance distance methods reuse, and only DistanceTo
 * takes a square root.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry;

/// <summary>
/// Represents a point in the 2-Dimensional integer space.
/// </summary>
[Serializable]
[DataContract(Name = nameof(Point2I), Namespace = "")]
public readonly struct Point2I : IEquatable<Point2I>
{
    /// <summary>
    /// Left unassigned, so it holds the default (0, 0).
    /// </summary>
    public static readonly Point2I Zero;
    public static readonly IComparer<Point2I> ColumnMajorComparer = new XyPointComparer();
    public static readonly IComparer<Point2I> RowMajorComparer = new YxPointComparer();

    /// <summary>
    /// The X coordinate of the point.
    /// </summary>
    [DataMember(Name = nameof(X), IsRequired = true)]
    public readonly int X;

    /// <summary>
    /// The Y coordinate of the point.
    /// </summary>
    [DataMember(Name = nameof(Y), IsRequired = true)]
    public readonly int Y;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Point2I(int x, int y)
    {
        X = x;
        Y = y;
    }

    [Pure]
    public double DistanceTo(Point2I pt) => Math.Sqrt(SquaredDistanceTo(pt));

    [Pure]
    public int SquaredDistanceTo(Point2I pt) => SquaredDistanceBetween(this, pt);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static int SquaredDistanceBetween(Point2I pt0, Point2I pt1)
    {
        var dX = pt1.X - pt0.X;
        var dY = pt1.Y - pt0.Y;
        // Stays in integer arithmetic. For (0,0) to (3,4) this gives 9 + 16 = 25, and DistanceTo
        // then returns 5.
        return (dX * dX) + (dY * dY);
    }

    [Pure]
    public Point2D ToPoint2D() => new(X, Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point2I operator +(Point2I left, Point2I right) => new(left.X + right.X, left.Y + right.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point2I operator -(Point2I left, Point2I right) => new(left.X - right.X, left.Y - right.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point2I operator -(Point2I pt) => new(-pt.X, -pt.Y);

    public static bool operator ==(Point2I left, Point2I right) => left.Equals(right);

    public static bool operator !=(Point2I left, Point2I right) => !left.Equals(right);

    /// <summary>
    /// The pattern match rejects null and boxed values of other types before the coordinates are
    /// compared.
    /// </summary>
    public override bool Equals(object obj) => obj is Point2I i && Equals(i);

    public bool Equals(Point2I other) => X == other.X && Y == other.Y;

    public override int GetHashCode()
    {
        unchecked
        {
            return (X * 397) ^ Y;
        }
    }

    /// <summary>
    /// A semicolon separates the coordinates, for example "3;-4".
    /// </summary>
    public override string ToString() => $"{X};{Y}";

    private sealed class XyPointComparer : IComparer<Point2I>
    {
        [Pure]
        public int Compare(Point2I pt0, Point2I pt1)
        {
            // Ties on X are broken by Y. For (1,5) against (2,0), the X difference of -1 puts
            // (1,5) first, while the row-major comparer below puts (2,0) first because its Y is
            // smaller.
            if (pt0.X == pt1.X)
                return pt0.Y - pt1.Y;

            return pt0.X - pt1.X;
        }
    }

    private sealed class YxPointComparer : IComparer<Point2I>
    {
        [Pure]
        public int Compare(Point2I pt0, Point2I pt1)
        {
            if (pt0.Y == pt1.Y)
                return pt0.X - pt1.X;

            return pt0.Y - pt1.Y;
        }
    }
}
