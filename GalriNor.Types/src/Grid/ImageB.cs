/*
 * A byte image on the reference-counted grid base, with typed wrappers for creation, retention and
 * deep copy, plus row and column sums.
 */
using System.Runtime.Serialization;
using global::GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Grid;

/// <summary>
/// Wrapper around the <see cref="Grid{byte}"/> to have an alias type to <see cref="byte"/> arrays that are used in many ways.
/// </summary>
[DataContract(
    Name = nameof(ImageB),
    Namespace = "")]
public sealed class ImageB : Grid<byte>, IReferenceCountable<ImageB>
{
    public ImageB(int width, int height, bool clearBuffer = false)
        : base(new Size2I(width, height), clearBuffer)
    { }

    public ImageB(Size2I size, bool clearBuffer = false)
        : base(size, clearBuffer)
    { }

    public ImageB()
        : base(Size2I.Zero, false)
    { }

    /// <summary>
    /// The buffer is used as given rather than rented, so disposal does not return it to the array
    /// pool.
    /// </summary>
    public ImageB(Size2I size, byte[] buffer)
        : base(size, buffer)
    { }

    public new ImageB Retain()
    {
        return (ImageB)base.Retain();
    }

    public static ImageB CreateFromArray(byte[] sourceArray, int width, int height)
    {
        return (ImageB)GridFactory.FromArray(sourceArray, width, height);
    }

    public new ImageB ToDeepCopy() => (ImageB) base.ToDeepCopy();

    [Pure]
    public override double SumRow(int yRow, int xColumn0, int count)
    {
        var data = GetData();
        // Example: width 10, yRow 1, xColumn0 2 and count 3 give i0 12 and iEnd 15, so indices 12,
        // 13 and 14 are summed.
        int i0 = GetOffset(xColumn0, yRow), iEnd = GetOffset(xColumn0 + count, yRow);
        double sum = 0d;
        for (int i = i0; i < iEnd; ++i)
            sum += data[i];
        return sum;
    }

    [Pure]
    public override double SumColumn(int xColumn, int yRow0, int count)
    {
        var data = GetData();
        int w = Width;
        // Both ends lie in column xColumn, so stepping by the width stays in that column; with
        // width 10, xColumn 3, yRow0 2 and count 2, indices 23 and 33 are summed and the loop
        // stops at 43.
        int i0 = GetOffset(xColumn, yRow0), iEnd = GetOffset(xColumn, yRow0 + count);
        double sum = 0d;
        for (int i = i0; i < iEnd; i += w)
            sum += data[i];
        return sum;
    }
}
