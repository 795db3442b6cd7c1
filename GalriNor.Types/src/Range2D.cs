using System;
using System.Runtime.Serialization;

namespace GalriNor.Types
{
    /// <summary>2D range (in the mathematical sense) with a start and end element.</summary>
    [Serializable]
    [DataContract(Name = "Range2D", Namespace = "")]
    public readonly struct Range2D
    {
        /// <summary>Empty <see cref="Range2D"/>.</summary>
        public static readonly Range2D Empty = new Range2D(0, 0);

        /// <summary>Start of the range.</summary>
        [DataMember(Name = "Start", IsRequired = true)]
        public readonly double Start;

        /// <summary>End of the range.</summary>
        [DataMember(Name = "End", IsRequired = true)]
        public readonly double End;

        /// <summary>The length (=span) of the range.</summary>
        public double Span => End - Start;

        /// <summary>Returns the center of the range.</summary>
        public double Mid => Start + 0.5 * Span;

        /// <summary>Initialize a new instance of the <see cref="Range2D"/> struct.</summary>
        /// <param name="start">The start of the range.</param>
        /// <param name="end">The end of the range.</param>
        public Range2D(double start, double end)
        {
            // No ordering check is made here; an inverted range can be built and is reported by
            // IsValid.
            Start = start;
            End = end;
        }

        /// <summary>True is this <see cref="Range2D"/> is valid, ie. <see cref="Start"/> &lt;= <see cref="End"/>.</summary>
        public bool IsValid => Start <= End;

        /// <summary>True is this <see cref="Range2D"/> is empty, ie. <see cref="Start"/> == <see cref="End"/>.</summary>
        public bool IsEmpty => Start == End;

        /// <summary>Returns if the given value, <paramref name="v"/> is within the range of this object, inclusive borders.</summary>
        /// <param name="v">The value to check.</param>
        /// <returns>If <paramref name="v"/> in range of this object, inclusive borders.</returns>
        public bool Contains(double v)
        {
            // Both borders are inclusive; for an inverted range (Start > End) this is always
            // false.
            return Start <= v && v <= End;
        }

        /// <summary>Returns a new <see cref="Range2D"/> with average values of <paramref name="r0"/> and <paramref name="r1"/>.</summary>
        /// <param name="r0">One <see cref="Range2D"/> object.</param>
        /// <param name="r1">The other <see cref="Range2D"/> object.</param>
        /// <returns>New <see cref="Range2D"/>.</returns>
        public static Range2D GetAverage(Range2D r0, Range2D r1)
        {
            // Both inputs are not validated, so an inverted range can come out. Example: [0;2] and
            // [2;4] give [1;3].
            return new Range2D((r0.Start + r1.Start) * 0.5, (r0.End + r1.End) * 0.5);
        }

        /// <summary>Returns a new <see cref="Range2D"/> that is the extension of <paramref name="r0"/> with <paramref name="r1"/>.</summary>
        /// <param name="r0">One <see cref="Range2D"/> object.</param>
        /// <param name="r1">The other <see cref="Range2D"/> object.</param>
        /// <returns>The extension.</returns>
        public static Range2D GetExtended(Range2D r0, Range2D r1)
        {
            // Validity is checked before merging because Min/Max of inverted ranges would not
            // produce a meaningful hull.
            if (!r0.IsValid) { throw new ArgumentException("Range must be valid, ie. Start <= End.", nameof(r0)); }

            if (!r1.IsValid) { throw new ArgumentException("Range must be valid, ie. Start <= End.", nameof(r1)); }

            // Returns the hull, which also covers any gap between the two ranges. Example: [0;1]
            // and [3;4] give [0;4].
            var start = Math.Min(r0.Start, r1.Start);
            var end   = Math.Max(r0.End,   r1.End);
            return new Range2D(start, end);
        }

        /// <summary>Returns a string of the format "[{Start};{End}]".</summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            // Output is culture-dependent, like the other ToString methods here.
            return $"[{Start:0.###};{End:0.###}]";
        }
    }
}
