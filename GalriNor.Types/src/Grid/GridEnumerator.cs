/*
 * Walks a grid alias row by row and yields a GridKey for each cell, carrying its linear index, its
 * x/y position and access to its value. GridEnumerable hands out a fresh GridEnumerator for each
 * enumeration. The enumerator steps a linear index through the backing array and skips Stride
 * minus Width items at each row end. ToLongString prints double grids as three-decimal values,
 * breaking the line after the last key of each row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Grid;

public readonly struct GridKey<T> where T : struct
{
    private readonly IGridView<T> _gridView;

    public int Index { get; }
    public int X { get; }
    public int Y { get; }

    public Point2I Position => new Point2I(X, Y);

    /// <summary>
    /// Reads through the grid view when asked rather than holding a captured value, so a write to
    /// that cell after the key was made is seen here.
    /// </summary>
    public T Value => _gridView[Position.X, Position.Y];

    public bool IsLastOnRow => X == _gridView.Width - 1;

    internal GridKey(IGridView<T> gridView, int index, int x, int y)
    {
        _gridView = gridView;
        Index = index;
        X = x;
        Y = y;
    }
}

internal  sealed class GridEnumerator<T> : IEnumerator<GridKey<T>> where T : struct
{
    private readonly SubGridAlias<T> _grid;
    private int _index;
    private int _x;
    private int _y;

    public GridKey<T> Current => new GridKey<T>(_grid, _index, _x, _y);

    object IEnumerator.Current => Current;

    internal GridEnumerator(SubGridAlias<T> grid)
    {
        _grid = grid ?? throw new ArgumentNullException(nameof(grid));

        Reset();
    }

    public void Reset()
    {
        if (_grid.Area > 0)
        {
            // Index and x start one step before the first cell, so the first MoveNext lands on (0,
            // 0) at index Offset.
            _index = _grid.Offset - 1;
            _x = -1; // to start correctly
            _y = 0;
        }
        else
        {
            _x = int.MaxValue - 1; // to quit fast
            _y = int.MaxValue - 1; // to quit fast
        }
    }

    public bool MoveNext()
    {
        ++_index;
        if (++_x < _grid.Width)
            return true;

        // Example: width 3, stride 5, offset 0 gives indices 0, 1, 2; at x = 3 the index moves
        // from 3 to 5 and the key reports (0, 1).
        _index += _grid.Stride - _grid.Width;// to be at the next row
        _x = 0;
        ++_y;

        return _y < _grid.Height;
    }

    void IDisposable.Dispose()
    {
    }
}

public class GridEnumerable<T> : IEnumerable<GridKey<T>> where T : struct
{
    private readonly SubGridAlias<T> _grid;

    public GridEnumerable(SubGridAlias<T> grid)
    {
        _grid = grid;
    }

    public IEnumerator<GridKey<T>> GetEnumerator()
    {
        return new GridEnumerator<T>(_grid);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

public static class GridKeyEnumerableExtensions
{
    [Pure]
    public static string ToLongString(this IEnumerable<GridKey<double>> keys)
    {
        var sb = new System.Text.StringBuilder();
        foreach (var key in keys)
        {
            var formattedValue = $"{key.Value:F3} ";
            if (key.IsLastOnRow)
                sb.AppendLine(formattedValue);
            else
                sb.Append(formattedValue);
        }
        return sb.ToString();
    }
}
