using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types {
    [Serializable, DataContract(Name = "IntegerRange", Namespace = "")]
    public readonly struct IntegerRange : IEquatable<IntegerRange> {
        public static readonly IntegerRange Empty = new IntegerRange(0, 0);
        [DataMember(Name = "Start", IsRequired = true)] public readonly int Start;
        [DataMember(Name = "End", IsRequired = true)] public readonly int End;

        public int I0 => Start;
        public int I1 => End;

        public IntegerRange(int start, int end) {
            Start = start;
            End = end;
        }

        [Pure]
        public static IntegerRange All(int size) => new IntegerRange(0, size);

        /// <param name="pos">Point around which range is centered, in grid pixel coordinates.</param>
        /// <param name="totalLength">Total length of the grid, used to trim range if outside bounds.</param>
        /// <param name="size">Size of the resulting range. If range is outside of totalLength bound - the range will be trimmed.</param>
        [Pure] public static IntegerRange Centered(float pos, int totalLength, int size) {
            if (size <= 0) throw new ArgumentOutOfRangeException(nameof(size));
            // Centers the range on pos. For example pos 10, size 4 gives start floor(8.5) = 8 and
            // end 12.
            int start = MathUtilities.FastRoundDown(pos - (size - 1) / 2f);
            int end = start + size;

            // trim to boundaries of the grid
            if (start < 0) start = 0;
            // Both ends are clamped separately into [0;totalLength], so the result can be shorter
            // than size or empty.
            if (start > totalLength) start = totalLength;

            if (end < 0) end = 0;
            if (end > totalLength) end = totalLength;

            return new IntegerRange(start, end);
        }

        public int Length => End - Start;

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(int i) => Start <= i && i < End;

        public bool Equals(IntegerRange other) {
            return Start == other.Start && End == other.End;
        }

        public override bool Equals(object obj) {
            return obj is IntegerRange && Equals((IntegerRange) obj);
        }

        public override int GetHashCode() {
            unchecked {
                // Uses a multiply-xor hash; unchecked lets the multiplication overflow and wrap
                // around.
                return (Start * 397) ^ End;
            }
        }

        public static bool operator ==(IntegerRange left, IntegerRange right) => left.Equals(right);

        public static bool operator !=(IntegerRange left, IntegerRange right) => !left.Equals(right);

        public override string ToString() => $"[{Start};{End})";
    }
}
