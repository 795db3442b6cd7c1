/*
 * Checks the grid types. It covers indexing, row and column sums, sub-grids and row or column
 * segments that alias the parent's memory, and normalizing float and double matrices to bytes. It
 * also covers reference counting with Retain and Dispose, and the size checks on construction.
 */
using System;
using System.Linq;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using Xunit;

namespace GalriNor.Types.Tests;

public class GridTests
{
    [Fact]
    public void ImageB_CreatesSubGridsAndSumsRowsAndColumns()
    {
        // 4x3 image with pixel (x, y) = 10 * y + x.
        using var image = ImageB.CreateFromArray(Enumerable.Range(0, 12).Select(i => (byte)(10 * (i / 4) + i % 4)).ToArray(), 4, 3);
        // The indexer takes x before y: (1, 2) holds 10 · 2 + 1 = 21.
        Assert.Equal(21, image[1, 2]);
        // Row 1 across columns 0 to 2.
        Assert.Equal(10 + 11 + 12, image.SumRow(1, 0, 3));
        Assert.Equal(2 + 12 + 22, image.SumColumn(2, 0, 3));

        // Rectangle2I(x, y, width, height) selects pixels 11, 12, 21 and 22.
        var sub = image.GetSubGridAlias(new Rectangle2I(1, 1, 2, 2));
        Assert.Equal(new byte[] { 11, 12, 21, 22 }, sub.ToArray());
        Assert.Equal(new byte[] { 12, 22 }, sub.GetColumnCopy(1));
        // The alias writes through to the parent. (2, 2), once 22, becomes 0, while (0, 1) lies
        // outside the sub-grid and keeps 10.
        sub.SetAll(0);
        Assert.Equal(10, image[0, 1]);
        Assert.Equal(0, image[2, 2]);
        // The deep copy has its own 2×2 buffer rather than a view.
        using var copy = (ImageB)sub.ToDeepCopy();
        Assert.Equal(new Size2I(2, 2), copy.Size);
    }

    [Fact]
    public void Matrices_NormalizeToImageB()
    {
        using var mf = MatrixF.CreateFromArray(new float[] { 10, 15, 20, 10 }, 2, 2);
        // Min 10 and max 20 map to 0 and 255. 15 gives 0.5 · 255 = 127.5, stored as 127.
        using var img = mf.ToNormalizedImageB(out var min, out var max);
        Assert.Equal((10d, 20d), (min, max));
        Assert.Equal(new byte[] { 0, 127, 255, 0 }, img.ToArray());
        // Width 3 and height 2 with a cleared buffer, so only (2, 1) is non-zero.
        using var md = new MatrixD(3, 2, clearBuffer: true);
        md[2, 1] = 4.5;
        Assert.Equal(4.5, md.SumRow(1, 0, 3));
        // A constant all-zero region must normalize to zeros.
        using var flat = md.GetSubGridAlias(new Rectangle2I(0, 0, 2, 2)).ToNormalizedImageB(out _, out _);
        Assert.All(flat.ToArray(), v => Assert.Equal(0, v));
        Assert.Throws<InvalidOperationException>(() => img.ToNormalizedImageB(out _, out _));
    }

    [Fact]
    public void Grids_AreReferenceCountedAndDisposedByTheirLists()
    {
        var image = new ImageB(2, 2, true);
        // Retain adds a reference, so the next Dispose only releases it and the image stays alive.
        image.Retain();
        image.Dispose();
        Assert.False(image.IsDisposed);
        // Disposing the list releases the last reference to its image.
        using (var list = new RetainableList<ImageB>(new[] { image }))
            Assert.Single(list);
        Assert.True(image.IsDisposed);
        Assert.Throws<ObjectDisposedException>(() => image.GetData());
        // A 3×3 image needs 9 bytes, but 4 are given.
        Assert.Throws<ArgumentOutOfRangeException>(() => new ImageB(new Size2I(3, 3), new byte[4]));
    }

    [Fact]
    public void GridSegments_AliasRowsAndColumns()
    {
        using var image = ImageB.CreateFromArray(new byte[] { 1, 2, 3, 4, 5, 6 }, 3, 2);
        var column = image.GetColumnAlias(1);
        // Column 1 of the 3×2 image holds 2 and 5.
        Assert.Equal(new byte[] { 2, 5 }, new[] { column[0], column[1] });
        column[1] = 9;
        Assert.Equal(9, image[1, 1]);
        // SetAll with no argument clears the row to 0.
        image.GetRowAlias(1).SetAll();
        Assert.Equal(new byte[] { 1, 2, 3, 0, 0, 0 }, image.ToArray());
        // The image has rows 0 and 1 only.
        Assert.Throws<ArgumentOutOfRangeException>(() => image.GetRowAlias(2));
    }
}
