/*
 * Reads and writes a rectangular region of a Grid<T> in place, without copying its values. Each
 * local (x, y) maps to the flat index Offset + Stride * y + x in the source grid's backing array,
 * with Stride equal to the full source width. Nested aliases add their top-left corners together,
 * so every alias refers straight to the original grid. Bulk fills and copies to and from arrays or
 * raw memory walk the region one row at a time. When the region covers the whole grid, they hand
 * the work to the grid's own methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace GalriNor.Types;

/// <summary>
/// Alias to a rectangular part of an underlying grid-view.
/// </summary>
/// <typeparam name="T">Underlying value type.</typeparam>
public class SubGridAlias<T> : IGridView<T>, IGridDataView<T> where T : struct
{
    /// <inheritdoc />
    public Rectangle2I Roi { get; }

    /// <inheritdoc />
    public int Offset => _sourceGrid.GetOffset(Roi.X, Roi.Y);
    /// <inheritdoc />
    public Size2I FullSize => _sourceGrid.Size;
    /// <inheritdoc />
    public int Stride => _sourceGrid.Width;
    /// <inheritdoc />
    public int Width => Size.Width;
    /// <inheritdoc />
    public int Height => Size.Height;
    /// <inheritdoc />
    public Size2I Size => Roi.Size;

    /// <inheritdoc />
    [Obsolete("Use Area instead.")]
    public int Length => Area;

    /// <inheritdoc />
    public int Area => Roi.Area;

    //--------------------
    private static readonly int ItemByteSize = MarshalExtender.GetMarshalItemByteSize<T>();

    /// <summary>
    /// Grid whose storage this alias reads and writes; several aliases can share it, and writes
    /// through any of them show up in all.
    /// </summary>
    private readonly Grid<T> _sourceGrid;
    /// <summary>
    /// Backing array fetched once at construction; the indexer reads and writes it directly.
    /// </summary>
    private readonly T[] _data;

    /// <summary>
    /// True only when the region starts at the origin and has the source's full size, so it covers
    /// every cell of the grid.
    /// </summary>
    private bool IsFullAlias => Roi.TopLeft == Point2I.Zero && Roi.Size == FullSize;

    //--------------------

    internal SubGridAlias(Grid<T> sourceGrid, Rectangle2I roi)
    {
        _sourceGrid = sourceGrid ?? throw new ArgumentNullException(nameof(sourceGrid));
        _data = _sourceGrid.GetData();
        // Rejects a region that extends past the source grid, so row offsets computed later stay
        // within the backing array.
        if (!sourceGrid.Size.FullyContains(roi))
        {
            throw new ArgumentOutOfRangeException(nameof(roi), $"Roi {roi} must lie within the grid {sourceGrid}.");
        }

        Roi = roi;
    }

    /// <summary>
    /// Translates the child region by the parent's top-left corner; a parent at (2,3) with a child
    /// at (1,1) of size 2x2 gives a source region at (3,4).
    /// </summary>
    private SubGridAlias(SubGridAlias<T> subGrid, Rectangle2I roi)
        : this(subGrid._sourceGrid, new Rectangle2I(subGrid.Roi.TopLeft + roi.TopLeft, roi.Size))
    {
        // The chained constructor has already checked the region against the source; this also
        // keeps the child inside its parent.
        if (!subGrid.Size.FullyContains(roi))
        {
            throw new ArgumentOutOfRangeException(nameof(roi), $"Roi {roi} must lie within the grid {subGrid}.");
        }
    }

    /// <summary>
    /// Whole-grid alias, used by the implicit conversion from Grid&lt;T&gt;.
    /// </summary>
    private SubGridAlias(Grid<T> sourceGrid)
        : this(sourceGrid, new Rectangle2I(Point2I.Zero, sourceGrid.Size)) { }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public T[] GetData() => _sourceGrid.GetData();

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public int GetOffset(int x, int y) => Offset + Stride * y + x;

    /// <inheritdoc />
    public T this[int x, int y]
    {
        // Coordinates are not checked against the region; with source width 10, local (1,2) maps
        // to Offset + 21.
        get => _data[GetOffset(x, y)];
        set => _data[GetOffset(x, y)] = value;
    }

    /// <inheritdoc />
    public void SetAll(T value = default)
    {
        if (IsFullAlias)
        {
            _sourceGrid.SetAll(value);
            return;
        }

        var localData = GetData();
        // rowStart advances by the full source width, so each pass fills one region row of Width
        // contiguous items.
        for (int y = 0, rowStart = Offset; y < Height; y++, rowStart += Stride)
            for (int x = 0; x < Width; x++)
                localData[rowStart + x] = value;
    }

    /// <inheritdoc />
    public GridSegmentAlias<T> GetRowAlias(int yRow) => GridSegmentAlias<T>.CreateRow(this, yRow);

    /// <inheritdoc />
    public T[] GetRowCopy(int yRow, T[]? row = null)
    {
        if (row == null)
        {
            row = new T[Width];
        }

        // A region row is contiguous in the source array, so one copy moves it; a caller-supplied
        // row must hold at least Width items.
        Array.Copy(GetData(), GetOffset(0, yRow), row, 0, Width);
        return row;
    }

    /// <inheritdoc />
    public GridSegmentAlias<T> GetColumnAlias(int xColumn) => GridSegmentAlias<T>.CreateColumn(this, xColumn);

    /// <inheritdoc />
    public T[] GetColumnCopy(int xColumn, T[]? column = null)
    {
        if (column == null)
        {
            column = new T[Height];
        }

        var localData = GetData();
        // Starts at the column's cell in row 0 and steps down one source row (Stride items) at a
        // time.
        for (int y = 0, rowStart = GetOffset(xColumn, 0); y < Height; y++, rowStart += Stride)
            column[y] = localData[rowStart];

        return column;
    }

    /// <inheritdoc />
    public SubGridAlias<T> GetSubGridAlias(Rectangle2I roi) => new(this, roi);

    /// <inheritdoc />
    [Pure]
    public Grid<T> ToDeepCopy()
    {
        var gridCopy = GridFactory.CreateByType<T>(Width, Height, false);
        gridCopy.Name = this._sourceGrid.Name + "Copy";
        // The copy is Width by Height, so the compact row-major layout written by CopyToArray
        // matches it.
        CopyToArray(gridCopy.GetData());
        return gridCopy;
    }

    /// <inheritdoc />
    [Pure]
    public T[] ToArray()
    {
        var result = new T[Area];
        CopyToArray(result);
        return result;
    }

    /// <inheritdoc />
    public void CopyToArray(T[] destArray)
    {
        // Delegation happens before the null and length checks below, so the whole-grid case
        // relies on the grid's own checks.
        if (IsFullAlias)
        {
            _sourceGrid.CopyToArray(destArray);
            return;
        }

        if (destArray == null) throw new ArgumentNullException(nameof(destArray));
        if (destArray.Length < Area)
            throw new InvalidOperationException($"Destination array must have at least {Area} items.");

        var localData = GetData();
        // Packs rows tightly: with Width 3, destination rows start at 0, 3 and 6, while source
        // rows start Stride items apart.
        for (int y = 0, rowStart = Offset, rowDestStart = 0; y < Height; y++, rowStart += Stride, rowDestStart += Width)
            Array.Copy(localData, rowStart, destArray, rowDestStart, Width);
    }

    /// <inheritdoc />
    public void UpdateFromArray(T[] sourceArray)
    {
        if (IsFullAlias)
        {
            _sourceGrid.UpdateFromArray(sourceArray);
            return;
        }

        if (sourceArray == null) throw new ArgumentNullException(nameof(sourceArray));
        if (sourceArray.Length < Area)
            throw new InvalidOperationException($"Source array must have at least {Area} items.");

        var localData = GetData();
        // Inverse of CopyToArray: compact source rows at multiples of Width are scattered to rows
        // Stride apart.
        for (int y = 0, rowStart = Offset, rowSrcStart = 0; y < Height; y++, rowStart += Stride, rowSrcStart += Width)
            Array.Copy(sourceArray, rowSrcStart, localData, rowStart, Width);
    }

    /// <inheritdoc />
    public void CopyToIntPtr(IntPtr destPtr, int destByteStride)
    {
        if (IsFullAlias)
        {
            _sourceGrid.CopyToIntPtr(destPtr, destByteStride);
            return;
        }

        // A destination row must hold Width items of ItemByteSize bytes; for example, Width 5 with
        // 4-byte items needs at least 20. A larger stride leaves padding between rows.
        if (destByteStride < Width * ItemByteSize)
            throw new ArgumentOutOfRangeException(nameof(destByteStride), $"Stride is too short.");

        var localData = GetData();
        for (int y = 0, rowStart = Offset, rowDestStart = 0; y < Height; y++, rowStart += Stride, rowDestStart += destByteStride)
            localData.CopyToIntPtr(rowStart, destPtr + rowDestStart, Width);
    }

    /// <inheritdoc />
    public void UpdateFromIntPtr(IntPtr srcPtr, int srcByteStride)
    {
        if (IsFullAlias)
        {
            _sourceGrid.UpdateFromIntPtr(srcPtr, srcByteStride);
            return;
        }

        if (srcByteStride < Width * ItemByteSize)
            throw new ArgumentOutOfRangeException(nameof(srcByteStride), $"Stride is too short.");

        var localData = GetData();
        // Source rows are read destByteStride bytes apart; each fills Width items starting at the
        // region row's offset.
        for (int y = 0, rowStart = Offset, rowSrcStart = 0; y < Height; y++, rowStart += Stride, rowSrcStart += srcByteStride)
            MarshalExtender.UpdateFromIntPtr(srcPtr + rowSrcStart, localData, rowStart, Width);
    }

    /// <summary>
    /// Enumeration walks this alias's region through GridEnumerator.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => new GridEnumerator<T>(this);

    IEnumerator<GridKey<T>> IEnumerable<GridKey<T>>.GetEnumerator() => new GridEnumerator<T>(this);

    /// <inheritdoc />
    public override string ToString()
        => $"[{_sourceGrid.Name}] {nameof(SubGridAlias<T>)}<{typeof(T).Name}> {Roi.TopLeft} {Roi.Size}";

    /// <summary>
    /// Implicit cast from grid to its alias grid.
    /// </summary>
    /// <param name="grid">Grid.</param>
    public static implicit operator SubGridAlias<T>(Grid<T> grid) => new(grid);
}
