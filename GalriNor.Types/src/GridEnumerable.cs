/*
 * Enumerates the cells of a sub-grid view row by row as GridKey values. Each value carries its x
 * and y within the view and its index into the underlying array. GridEnumerator keeps that index
 * in step with x and y by jumping over the part of each parent row that lies outside the view.
 */
namespace GalriNor.Types {
  using System;
  using System.Collections;
  using System.Collections.Generic;

  public readonly struct GridKey<T> where T : struct {
    private readonly IGridView<T> _gridView;

    public int Index { get; }

    public int X { get; }

    public int Y { get; }

    public Point2I Position => new Point2I(this.X, this.Y);

    /// <summary>
    /// Reads through the view each time Value is accessed, so it reflects writes made to the grid
    /// after enumeration.
    /// </summary>
    public T Value => this._gridView[this.Position.X, this.Position.Y];

    internal GridKey(IGridView<T> gridView, int index, int x, int y) {
      this._gridView = gridView;

      this.Index = index;
      this.X = x;
      this.Y = y;
    }
  }

  public class GridEnumerable<T> : IEnumerable<GridKey<T>> where T : struct {
    private readonly SubGridAlias<T> _grid;

    public GridEnumerable(SubGridAlias<T> grid) {
      this._grid = grid;
    }

    public IEnumerator<GridKey<T>> GetEnumerator() {
      return new GridEnumerator<T>(this._grid);
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return this.GetEnumerator();
    }
  }

  /// <summary>
  ///   Enumerator for grids or grid sub regions.
  /// </summary>
  internal sealed class GridEnumerator<T> : IEnumerator<GridKey<T>> where T : struct {
    private readonly SubGridAlias<T> _grid;

    private int _index;

    private int _x;

    private int _y;

    public GridKey<T> Current => new GridKey<T>(this._grid, this._index, this._x, this._y);

    object IEnumerator.Current => this.Current;

    /// <summary>
    ///   Creates new enumerator for grids or grid sub regions.
    /// </summary>
    /// <param name="grid">Grid or grid sub region.</param>
    internal GridEnumerator(SubGridAlias<T> grid) {
      this._grid = grid ?? throw new ArgumentNullException(nameof(grid));
      Reset();
    }

    /// <summary>
    /// Starts one step before the first cell so the first MoveNext lands on it. For an empty view,
    /// x and y are parked near int.MaxValue so that MoveNext returns false.
    /// </summary>
    public void Reset() {
      if (this._grid.Area > 0) {
        this._index = this._grid.Offset - 1;
        this._x = -1;
        this._y = 0;
      } else {
        this._x = int.MaxValue - 1;
        this._y = int.MaxValue - 1;
      }
    }

    /// <summary>
    /// Trace with view width 2, height 2, stride 5 and offset 6: indexes 6 and 7 for row 0, then 8
    /// plus 3 gives 11 for row 1, then 12. The next row jump makes y equal 2, and enumeration ends.
    /// </summary>
    public bool MoveNext() {
      ++this._index;
      ++this._x;

      if (this._x < this._grid.Width) {
        return true;
      }

      this._index += this._grid.Stride - this._grid.Width;
      this._x = 0;
      ++this._y;

      return this._y < this._grid.Height;
    }

    void IDisposable.Dispose() {
    }
  }
}
