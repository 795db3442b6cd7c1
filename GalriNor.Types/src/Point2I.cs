/*
 * Holds an immutable integer 2D point with value equality, hashing, basic arithmetic, distances,
 * and two sort orders exposed as shared comparer instances. The equality operators and
 * Equals(object) all route to the typed Equals, so they agree with each other and with the hash.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace GalriNor.Types
{
    /// <summary>
    /// Describes a two-dimensional integer point surface (discrete surface).
    /// </summary>
    [Serializable, DataContract(Name = "Point2I", Namespace = "")]
    public readonly struct Point2I : IEquatable<Point2I>
    {
        /// <summary>
        /// Left at its default value, so it is (0, 0).
        /// </summary>
        public static readonly Point2I Zero;

        [DataMember(Name = "X", IsRequired = true)]
        public readonly int X;
        [DataMember(Name = "Y", IsRequired = true)]
        public readonly int Y;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Point2I(int x, int y)
        {
            X = x;
            Y = y;
        }

        [Pure]
        public double DistanceTo(Point2I pt)
        {
            return Math.Sqrt(SquaredDistanceTo(pt));
        }

        [Pure]
        public int SquaredDistanceTo(Point2I pt)
        {
            return SquaredDistanceBetween(this, pt);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public static int SquaredDistanceBetween(Point2I pt0, Point2I pt1)
        {
            int dx = pt1.X - pt0.X;
            int dy = pt1.Y - pt0.Y;
            // Stays in int arithmetic: (0,0) to (3,4) gives 25, and DistanceTo takes the root as a
            // double.
            return dx * dx + dy * dy;
        }

        [Pure]
        public Point2D ToPoint2D()
        {
            return new Point2D(X, Y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2I operator +(Point2I left, Point2I right)
        {
            return new Point2I(left.X + right.X, left.Y + right.Y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2I operator -(Point2I left, Point2I right)
        {
            return new Point2I(left.X - right.X, left.Y - right.Y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2I operator -(Point2I pt)
        {
            return new Point2I(-pt.X, -pt.Y);
        }

        public static bool operator ==(Point2I left, Point2I right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Point2I left, Point2I right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Orders by X, then by Y. Comparing (1,5) with (1,2), the X values are equal, so 5 − 2 = 3
        /// places (1,5) after (1,2).
        /// </summary>
        public static readonly IComparer<Point2I> ColumnMajorComparer = new XyPointComparer();

        private sealed class XyPointComparer : IComparer<Point2I>
        {
            [Pure]
            public int Compare(Point2I pt0, Point2I pt1)
            {
                return pt0.X == pt1.X ? pt0.Y - pt1.Y : pt0.X - pt1.X;
            }

        }

        /// <summary>
        /// Orders by Y, then by X, the reverse priority of ColumnMajorComparer.
        /// </summary>
        public static readonly IComparer<Point2I> RowMajorComparer = new YxPointComparer();

        private sealed class YxPointComparer : IComparer<Point2I>
        {
            [Pure]
            public int Compare(Point2I pt0, Point2I pt1)
            {
                return pt0.Y == pt1.Y ? pt0.X - pt1.X : pt0.Y - pt1.Y;
            }

        }

        public override bool Equals(object obj)
        {
            // Any object that is not a boxed Point2I, including null, is unequal.
            if (obj is Point2I pt) return Equals(pt);
            return false;
        }

        public bool Equals(Point2I other)
        {
            return X == other.X && Y == other.Y;
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than ^, so this is (X·397) XOR Y; for example, (1, 2)
            // gives 397 ^ 2 = 399.
            return X * 397 ^ Y;
        }

        public override string ToString()
        {
            // Uses ';' between the axes, matching Point2D's format but without decimals.
            return $"{X};{Y}";
        }
    }
}
