/*
 * Provides one-dimensional, fixed-size views over grid storage. GridSegmentAlias addresses Count
 * items that start at Offset and are spaced Stride apart in the array of a SubGridAlias, so a row
 * is a contiguous run and a column steps by the grid's stride. Its enumerator walks those same
 * positions. GridSegmentArray presents a whole plain array as a segment with offset 0 and stride
 * 1. List operations that would change the size throw NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace GalriNor.Types.Grid;

public sealed class GridSegmentAlias<T> : IGridSegment<T>, IList<T>, IReadOnlyList<T> where T : struct
{
    private readonly SubGridAlias<T> _subGrid;

    public int Offset { get; }
    public int Stride { get; }
    public int Count { get; }

    internal static GridSegmentAlias<T> CreateRow(SubGridAlias<T> grid, int yRow)
    {
        if (grid == null)
            throw new ArgumentNullException(nameof(grid));
        if (yRow < 0 || yRow >= grid.Height)
            throw new ArgumentOutOfRangeException(nameof(grid));

        // A row holds Width items with stride 1, starting at the offset of its first cell; a yRow
        // outside 0..Height-1 throws.
        return new GridSegmentAlias<T>(grid, grid.Width, 1, grid.GetOffset(0, yRow));
    }

    internal static GridSegmentAlias<T> CreateColumn(SubGridAlias<T> grid, int xColumn)
    {
        if (grid == null)
            throw new ArgumentNullException(nameof(grid));
        if (xColumn < 0 || xColumn >= grid.Width)
            throw new ArgumentOutOfRangeException(nameof(grid));

        // A column holds Height items and steps by the grid's Stride, so each step crosses one row
        // of the backing array.
        return new GridSegmentAlias<T>(grid, grid.Height, grid.Stride, grid.GetOffset(xColumn, 0));
    }

    private GridSegmentAlias(SubGridAlias<T> subGrid, int count, int stride, int offset)
    {
        _subGrid = subGrid ?? throw new ArgumentNullException(nameof(subGrid));

        Count = count;
        Stride = stride;
        Offset = offset;
    }

    /// <summary>
    /// Fetched from the grid on every call instead of being stored, so the view follows whatever
    /// array the grid returns at that moment.
    /// </summary>
    public T[] GetData() => _subGrid.GetData();

    public T this[int i]
    {
        // Example: with Offset 4 and Stride 10, item 2 is array index 24.
        get => GetData()[Offset + (Stride * i)];
        set => GetData()[Offset + (Stride * i)] = value;
    }

    #region Implementation of array-like interface

    public void SetAll(T value = default)
    {
        // Array.Clear only covers a contiguous block, so the fast path needs a default value and
        // stride 1.
        if (value.Equals(default(T)) && Stride == 1)
            Array.Clear(GetData(), Offset, Count);
        else
        {
            T[] data = GetData(); // [thread safety]
            for (int i = 0, dataOffset = Offset; i < Count; ++i, dataOffset += Stride)
                data[dataOffset] = value;
        }
    }

    int IList<T>.IndexOf(T item)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Always throws NotSupportedException (list is fixed sized).
    /// </summary>
    void IList<T>.Insert(int index, T item)
    {
        throw new NotSupportedException("List is fixed sized.");
    }

    /// <summary>
    /// Always throws NotSupportedException (list is fixed sized).
    /// </summary>
    void IList<T>.RemoveAt(int index)
    {
        throw new NotSupportedException("List is fixed sized.");
    }

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        return new GridSegmentAliasEnumerator<T>(this);
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return new GridSegmentAliasEnumerator<T>(this);
    }

    /// <summary>
    /// Always throws NotSupportedException (list is fixed sized).
    /// </summary>
    void ICollection<T>.Add(T item)
    {
        throw new NotSupportedException("List is fixed sized.");
    }

    /// <summary>
    /// Always throws NotSupportedException (list is fixed sized).
    /// </summary>
    void ICollection<T>.Clear()
    {
        throw new NotSupportedException("List is fixed sized.");
    }

    bool ICollection<T>.Contains(T item)
    {
        throw new NotSupportedException();
    }

    void ICollection<T>.CopyTo(T[] array, int arrayIndex)
    {
        // A single Array.Copy block is only correct for contiguous items.
        if (Stride != 1)
            throw new NotSupportedException("CopyTo() is only supported for stride = 0.");

        Array.Copy(GetData(), Offset, array, arrayIndex, Count);
    }

    /// <summary>
    /// Always throws NotSupportedException (list is fixed sized).
    /// </summary>
    bool ICollection<T>.Remove(T item)
    {
        throw new NotSupportedException("List is fixed sized.");
    }

    bool ICollection<T>.IsReadOnly => true;

    #endregion

    public override string ToString()
        => $"GridSegment{typeof(T).Name}>: {Count} with stride {Stride}";
}

internal sealed class GridSegmentAliasEnumerator<T> : IEnumerator<T> where T : struct
{
    private readonly T[] _data;
    private readonly int _offset;
    private readonly int _stride;
    private readonly int _endOffset;
    private int _index;

    public T Current => _data[_index];

    object System.Collections.IEnumerator.Current => _data[_index];

    internal GridSegmentAliasEnumerator(IGridSegment<T> segment)
    {
        // The end sits one stride past the last item. Example: Offset 5, Stride 4 and Count 3 give
        // an end of 17, so MoveNext visits 5, 9 and 13 and stops at 17.
        _endOffset = segment.Offset + (segment.Count * segment.Stride);
        _offset = segment.Offset;
        _stride = segment.Stride;
        // The array is taken once here, so this enumerator keeps reading it even if the grid later
        // hands out a different array.
        _data = segment.GetData();

        Reset();
    }

    public void Reset()
    {
        // Starts one stride before Offset, so the first MoveNext lands on Offset.
        _index = _offset - _stride;
    }

    public bool MoveNext()
    {
        _index += _stride;
        return _index < _endOffset;
    }

    void IDisposable.Dispose()
    {
    }
}

public class GridSegmentArray<T> : IGridSegment<T> where T : struct
{
    private readonly T[] _array;

    /// <summary>
    /// Never assigned, so Offset is always 0.
    /// </summary>
    public int Offset { get; }
    public int Count => _array.Length;
    public int Stride { get; } = 1;

    internal GridSegmentArray(T[] array)
    {
        _array = array ?? throw new ArgumentNullException(nameof(array));
    }

    public T[] GetData() => _array;

    public T this[int i]
    {
        get => _array[i];
        set => _array[i] = value;
    }

    /// <summary>
    /// Uses Array.Clear for the default value and otherwise writes each item in turn.
    /// </summary>
    public void SetAll(T value = default)
    {
        if (value.Equals(default(T)))
            Array.Clear(_array, 0, _array.Length);
        else
            for (int i = 0; i < _array.Length; ++i)
                _array[i] = value;
    }

    /// <summary>
    /// Lets a T[] be passed wherever a GridSegmentArray is expected; a null array throws
    /// ArgumentNullException.
    /// </summary>
    public static implicit operator GridSegmentArray<T>(T[] array)
    {
        return new GridSegmentArray<T>(array);
    }
}
