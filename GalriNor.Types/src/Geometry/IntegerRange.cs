/*
 * Holds a half-open integer interval [Start, End) as an immutable, serializable value, with
 * factories for a range covering a whole length and for a range of a given size centred on a
 * fractional position. Centered clips both ends into [0, totalLength], and equality compares both
 * ends exactly. The constructor does not order its arguments, so Length can be negative.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry
{
    [Serializable]
    [DataContract(Name = nameof(IntegerRange), Namespace = "")]
    public readonly struct IntegerRange : IEquatable<IntegerRange>
    {
        /// <summary>
        /// Default value [0;0), with Length 0, so Contains is false for every i.
        /// </summary>
        public static readonly IntegerRange Empty = new();

        [DataMember(Name = nameof(Start), IsRequired = true)]
        public readonly int Start;

        [DataMember(Name = nameof(End), IsRequired = true)]
        public readonly int End;

        /// <summary>
        /// Alias for <see cref="Start"/>. Callable only on instances (not on class).
        /// </summary>
        public int I0 => Start;

        /// <summary>
        /// Alias for <see cref="End"/>. Callable only on instances (not on class).
        /// </summary>
        public int I1 => End;

        public IntegerRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        [Pure]
        public static IntegerRange All(int size)
        {
            return new(0, size);
        }

        /// <summary>
        /// Returns at most size items around pos, and fewer near either edge because both ends are
        /// clamped into [0, totalLength].
        /// </summary>
        [Pure]
        public static IntegerRange Centered(float pos, int totalLength, int size)
        {
            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            // Backs off half of (size − 1) so that pos lands in the middle item. For example, size
            // 3 and pos 5 give 5 − 1 = 4, so the range is [4;7).
            int start = (pos - (size - 1) / 2f).FastRoundDown();
            int end = start + size;

            // Clamping start and end separately trims the range rather than shifting it. For
            // example, pos 0 and size 5 give −2..3, which becomes [0;3) with Length 3.
            if (start < 0) start = 0;
            if (start > totalLength) start = totalLength;
            if (end < 0) end = 0;
            if (end > totalLength) end = totalLength;

            return new(start, end);
        }

        /// <summary>
        /// Returns the length of this range.
        /// </summary>
        public int Length => End - Start;

        /// <summary>
        /// Tests whether the specified value belongs to this range.
        /// </summary>
        /// <param name="i">Value to test.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public bool Contains(int i)
            => Start <= i && i < End;

        #region "INEQUALITY"

        public bool Equals(IntegerRange other)
        {
            return Start == other.Start && End == other.End;
        }

        public override bool Equals(object obj)
        {
            return obj is IntegerRange other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Mixes Start into the high bits with the 397 factor so that ranges differing only in
            // one end usually get different hashes.
            return (Start * 397) ^ End;
        }

        public static bool operator ==(IntegerRange left, IntegerRange right)
            => left.Equals(right);

        public static bool operator !=(IntegerRange left, IntegerRange right)
            => !left.Equals(right);

#endregion

        /// <summary>
        /// Prints half-open notation, so the range from 3 to 7 appears as "[3;7)".
        /// </summary>
        public override string ToString() => $"[{Start};{End})";
    }
}
