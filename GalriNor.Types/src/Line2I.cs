/*
 * An immutable integer segment between two Point2I values, with value equality, translation by a
 * point, and a test of whether it runs more along X than along Y.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using GalriNor.Types.ApproximateEquality;

namespace GalriNor.Types {
    [Serializable, DataContract(Name = "Line2I", Namespace = "")]
    public readonly struct Line2I : IEquatable<Line2I> {
        public static readonly Line2I Zero = new Line2I(Point2I.Zero, Point2I.Zero);

        [DataMember(Name = "Pt0", IsRequired = true)]
        public readonly Point2I Pt0;
        [DataMember(Name = "Pt1", IsRequired = true)]
        public readonly Point2I Pt1;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Line2I(Point2I pt0, Point2I pt1) {
            this.Pt0 = pt0;
            this.Pt1 = pt1;
        }

        public bool IsMoreHorizontal {
            get {
                var vector = Pt1 - Pt0;
                // Ties, including a zero-length line, count as not horizontal.
                return Math.Abs(vector.X) > Math.Abs(vector.Y);
            }
        }

        /// <summary>
        /// Returns line which is line equal to this translated by a point provided with <paramref name="right"/> parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Line2I operator +(Line2I left, Point2I right) => new Line2I(left.Pt0 + right, left.Pt1 + right);

        /// <summary>
        /// Subtracts right from both end points, shifting the line the opposite way to the +
        /// operator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Line2I operator -(Line2I left, Point2I right) => new Line2I(left.Pt0 - right, left.Pt1 - right);

        public static bool operator ==(Line2I left, Line2I right) => left.Equals(right);

        public static bool operator !=(Line2I left, Line2I right) => !left.Equals(right);

        public override bool Equals(object obj) => obj is Line2I && Equals((Line2I) obj);

        /// <summary>
        /// Two lines are equal only when both ends match in order, so a line and its reverse are
        /// not equal.
        /// </summary>
        public bool Equals(Line2I other) {
            return Pt0.Equals(other.Pt0) && Pt1.Equals(other.Pt1);
        }

        public override int GetHashCode() {
            unchecked {
                // Multiplication binds tighter than XOR, so this computes (Pt0 hash * 397) ^ Pt1
                // hash. The unchecked block lets the product wrap instead of throwing, even in a
                // checked build.
                return Pt0.GetHashCode() * 397 ^ Pt1.GetHashCode();
            }
        }

        public override string ToString() => $"({Pt0}) -> ({Pt1})";
    }
}
