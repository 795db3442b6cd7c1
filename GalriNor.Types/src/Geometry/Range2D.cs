using System.Runtime.Serialization;

namespace GalriNor.Types.Geometry;

[Serializable]
[DataContract(Name = nameof(Range2D), Namespace = "")]
public readonly struct Range2D
{
    public static readonly Range2D Empty;

    /// <summary>
    /// The range start-value.
    /// </summary>
    [DataMember(Name = nameof(Start), IsRequired = true)]
    public readonly double Start;

    /// <summary>
    /// The range end-value.
    /// </summary>
    [DataMember(Name = nameof(End), IsRequired = true)]
    public readonly double End;

    /// <summary>
    /// The range span, ie., the result of the calculation: <code>End - Start</code>.
    /// </summary>
    public double Span => End - Start;

    /// <summary>
    /// The middle point of the range, ie., the result of the calculation: <code>Start + 0.5 * Span</code>. It is
    /// algebraically equal to: <code>0.5 * (Start + End)</code>.
    /// </summary>
    public double Mid => Start + (0.5 * Span);

    public Range2D(double start, double end)
    {
        Start = start;
        End = end;
    }

    /// <summary>
    /// Return <code>true</code> if this range is valid, ie. the start value is less or equal to the end value.
    /// </summary>
    public bool IsValid => Start <= End;

    /// <summary>
    /// Return <code>true</code> if this range is empty, ie. the start value is equal to the end value.
    /// </summary>
    public bool IsEmpty => Start == End;

    /// <summary>
    /// Return <code>true</code> if the given value lies between the start and end values, inclusively.
    /// </summary>
    public bool Contains(double v) => Start <= v && v <= End;

    public static Range2D GetAverage(Range2D r0, Range2D r1)
    {
        // Averages each endpoint separately, with no validity check; two valid inputs always give
        // a valid result.
        return new Range2D((r0.Start + r1.Start) * 0.5, (r0.End + r1.End) * 0.5);
    }

    public static Range2D GetExtended(Range2D r0, Range2D r1)
    {
        // Both ranges must be valid, because min/max on an inverted range would produce a hull
        // that does not contain it.
        if (!r0.IsValid)
            throw new ArgumentException("Range must be valid, ie. Start <= End.", nameof(r0));

        if (!r1.IsValid)
            throw new ArgumentException("Range must be valid, ie. Start <= End.", nameof(r1));

        // The result covers both inputs along with any gap between them, e.g. [0;1] and [3;4] give
        // [0;4].
        var newStart = Math.Min(r0.Start, r1.Start);
        var newEnd = Math.Max(r0.End, r1.End);

        return new Range2D(newStart, newEnd);
    }

    public override string ToString() => $"[{Start:0.###};{End:0.###}]";
}
