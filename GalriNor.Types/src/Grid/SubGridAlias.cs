/*
 * Provides a rectangular region-of-interest view into a Grid<T> that shares the source grid's
 * array instead of copying it. Every access maps ROI coordinates to the source buffer as Offset +
 * Stride·y + x, where Stride is the full source width. Fill, copy and pointer-transfer operations
 * run row by row over the ROI, and they hand off to the source grid's own whole-buffer methods
 * when the ROI covers the entire grid. Nested views add their offsets onto the same source grid,
 * and any Grid<T> converts implicitly into a full-size view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Grid
{
    public class SubGridAlias<T> : IGridView<T>, IEnumerable<GridKey<T>>
        where T : struct
    {
        /// <summary>
        /// Element size in bytes from Marshal.SizeOf, used only to check byte strides in the
        /// pointer transfers.
        /// </summary>
        private static readonly int ItemByteSize = MarshalExtender.GetMarshalItemByteSize<T>();

        private readonly Grid<T> _sourceGrid;
        /// <summary>
        /// The array is captured at construction; the indexer reads and writes through it, while
        /// the other members call GetData each time.
        /// </summary>
        private readonly T[] _data;

        public Rectangle2I Roi { get; }

        /// <summary>
        /// Source-buffer index of the ROI's top-left pixel.
        /// </summary>
        public int Offset => _sourceGrid.GetOffset(Roi.X, Roi.Y);

        public Size2I FullSize => _sourceGrid.Size;

        /// <summary>
        /// A ROI row is a slice of a full source row, so moving down one row always skips the whole
        /// source width.
        /// </summary>
        public int Stride => _sourceGrid.Width;

        public int Width => Size.Width;

        public int Height => Size.Height;

        public Size2I Size => Roi.Size;

        [Obsolete("Use " + nameof(Area) + " instead.")]
        public int Length => Area;

        public int Area => Roi.Area;

        /// <summary>
        /// True only when the ROI starts at (0,0) and matches the source size. Only then can the
        /// whole-buffer methods of the source stand in for the row loops.
        /// </summary>
        private bool IsFullAlias
            => Equals(Roi.TopLeft, Point2I.Zero) && Equals(Roi.Size, FullSize);

        #region "CONSTRUCTORS"

        internal SubGridAlias(Grid<T> sourceGrid, Rectangle2I roi)
        {
            _sourceGrid = sourceGrid ?? throw new ArgumentNullException(nameof(sourceGrid));
            _data = _sourceGrid.GetData();

            // Rejects any ROI that reaches outside the source grid, so the row loops below never
            // leave the source rows.
            if (!sourceGrid.Size.FullyContains(roi))
                throw new ArgumentOutOfRangeException(nameof(roi), $"Roi {roi} must lie within the grid {sourceGrid}.");

            Roi = roi;
        }

        /// <summary>
        /// The child ROI is given relative to the parent and turned into source coordinates before
        /// the chained constructor checks it against the source. The body then also requires it to
        /// fit inside the parent. For example, a parent at (10,5) with a child at (2,3) of size 4×4
        /// gives a source ROI at (12,8).
        /// </summary>
        private SubGridAlias(SubGridAlias<T> subGrid, Rectangle2I roi)
            : this(subGrid._sourceGrid, new(subGrid.Roi.TopLeft + roi.TopLeft, roi.Size))
        {
            if (!subGrid.Size.FullyContains(roi))
            {
                throw new ArgumentOutOfRangeException(nameof(roi), $"Roi {roi} must lie within the grid {subGrid}.");
            }
        }

        private SubGridAlias(Grid<T> sourceGrid)
            : this(sourceGrid, new(Point2I.Zero, sourceGrid.Size))
        { }

        #endregion

        #region "DATA ACCESS"

        /// <summary>
        /// Gets the underlying 1D array which stores the data.
        /// <para><b>IMPORTANT</b> element at (xPos, yPos) position is
        /// <code><c>array[Grid.GetOffset(xPos, yPos)]</c></code>
        /// You may be tempted to simply do <code><c>array[yPos * width + xPos]</c></code>
        /// but that will NOT work for a region of interest (ROI).</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public T[] GetData()
            => _sourceGrid.GetData();

        /// <summary>
        /// For example, Offset 23 and Stride 10 map (1,2) to 23 + 20 + 1 = 44. x and y are not
        /// checked against the ROI's width and height.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public int GetOffset(int x, int y)
            => Offset + Stride * y + x;

        #endregion

        #region "GETTERS AND SETTERS"

        public T this[int x, int y]
        {
            get => _data[GetOffset(x, y)];
            set => _data[GetOffset(x, y)] = value;
        }

        /// <summary>
        /// Without a full alias, each row writes Width items and then advances by Stride, leaving
        /// source pixels outside the ROI untouched.
        /// </summary>
        public void SetAll(T value = default)
        {
            if (IsFullAlias)
            {
                _sourceGrid.SetAll(value);
            }
            else
            {
                var data = GetData();
                int start = Offset;

                for (int y = 0; y < Height; ++y)
                {
                    for (int x = 0; x < Width; ++x)
                        data[start + x] = value;
                    start += Stride;
                }
            }
        }

        public GridSegmentAlias<T> GetRowAlias(int yRow)
            => GridSegmentAlias<T>.CreateRow(this, yRow);

        /// <summary>
        /// Returns an allocating copy of the row.
        /// </summary>
        public T[] GetRowCopy(int yRow, T[] row = null)
        {
            // A supplied row array is reused and must hold at least Width items, or Array.Copy
            // throws. Row pixels are contiguous, so one copy suffices.
            if (row == null) row = new T[Width];
            Array.Copy(GetData(), GetOffset(0, yRow), row, 0, Width);
            return row;
        }

        public GridSegmentAlias<T> GetColumnAlias(int xColumn)
            => GridSegmentAlias<T>.CreateColumn(this, xColumn);

        /// <summary>
        /// Returns an allocating copy of the column.
        /// </summary>
        public T[] GetColumnCopy(int xColumn, T[] column = null)
        {
            if (column == null) column = new T[Height];
            var col = GetData();
            int height = Height;
            int stride = Stride;

            // Column pixels are Stride apart, so they are gathered one by one into the packed
            // output.
            for (int i = 0, start = GetOffset(xColumn, 0); i < height; ++i, start += stride)
                column[i] = col[start];
            return column;
        }

        /// <summary>
        /// Creates a new ROI that lies within this region of interest.
        /// </summary>
        public SubGridAlias<T> GetSubGridAlias(Rectangle2I roi)
            => new(this, roi);

        #endregion

        #region "COPIES"

        /// <inheritdoc />
        [Pure]
        public Grid<T> ToDeepCopy()
        {
            // The copy has the ROI's size, so it is packed with no stride gaps, and it takes the
            // source grid's name with "Copy" appended.
            var copy = GridFactory.CreateByType<T>(Width, Height);
            copy.Name = _sourceGrid.Name + "Copy";

            CopyToArray(copy.GetData());
            return copy;
        }

        /// <summary>
        /// Creates and returns a <c>T[]</c> copy of the given grid's ROI.
        /// </summary>
        [Pure]
        public T[] ToArray()
        {
            // Packs the ROI row-major into Area items, with row y starting at index y·Width.
            var array = new T[Area];
            CopyToArray(array);
            return array;
        }

        /// <summary>
        /// Copies this grid's ROI to the given array in a row-by-row manner.
        /// </summary>
        public void CopyToArray(T[] destArray)
        {
            if (IsFullAlias)
            {
                _sourceGrid.CopyToArray(destArray);
            }
            else
            {
                if (destArray == null) throw new ArgumentNullException(nameof(destArray));
                if (destArray.Length < Area)
                    throw new InvalidOperationException($"Destination array must have at least {Area} items.");

                var sourceArray = GetData();

                // Source rows start Stride apart and destination rows Width apart. For example, a
                // 3-wide ROI in a 10-wide grid copies source offsets 0, 10 and 20 to destination
                // indices 0, 3 and 6.
                for (int y = 0, start = Offset, to = 0; y < Height; ++y, start += Stride, to += Width)
                    Array.Copy(sourceArray, start, destArray, to, Width);
            }
        }

        /// <summary>
        /// Copies the input array to this grid's ROI in a row-by-row manner.
        /// </summary>
        public void UpdateFromArray(T[] sourceArray)
        {
            if (IsFullAlias)
            {
                _sourceGrid.UpdateFromArray(sourceArray);
            }
            else
            {
                if (sourceArray == null) throw new ArgumentNullException(nameof(sourceArray));
                if (sourceArray.Length < Area)
                    throw new InvalidOperationException($"Source array must have at least {Area} items.");

                var destArray = GetData();

                // Inverse of CopyToArray: packed rows from sourceArray at multiples of Width go to
                // source rows Stride apart.
                for (int y = 0, start = Offset, from = 0; y < Height; ++y, start += Stride, from += Width)
                    Array.Copy(sourceArray, from, destArray, start, Width);
            }
        }

        /// <summary>
        /// Copies the content of this grid to the destination <paramref name="destPtr"/>.
        /// </summary>
        /// <param name="destPtr">Destination pointer.</param>
        /// <param name="destByteStride">Stride in bytes.</param>
        public void CopyToIntPtr(IntPtr destPtr, int destByteStride)
        {
            if (IsFullAlias)
            {
                _sourceGrid.CopyToIntPtr(destPtr, destByteStride);
            }
            else
            {
                // Each destination row must fit Width elements in bytes. For example, a float ROI
                // 100 wide needs a stride of at least 400.
                if (destByteStride < Width * ItemByteSize) throw new ArgumentOutOfRangeException(nameof(destByteStride), "Stride is too short.");

                var sourceArray = GetData();

                // The source index advances in elements by Stride, while the pointer advances in
                // bytes by destByteStride. MarshalExtender accepts only byte, float and double
                // elements.
                for (int y = 0, start = Offset, to = 0; y < Height; ++y, start += Stride, to += destByteStride)
                    MarshalExtender.CopyToIntPtr(sourceArray, start, destPtr + to, Width);
            }
        }

        /// <summary>
        /// Copies the memory chunk of the given <paramref name="srcPtr"/> into this grid.
        /// </summary>
        /// <param name="srcPtr">Source pointer.</param>
        /// <param name="srcByteStride">Stride in bytes.</param>
        public void UpdateFromIntPtr(IntPtr srcPtr, int srcByteStride)
        {
            if (IsFullAlias)
            {
                _sourceGrid.UpdateFromIntPtr(srcPtr, srcByteStride);
            }
            else
            {
                // Each source row of Width elements must fit within srcByteStride bytes.
                if (srcByteStride < Width * ItemByteSize) throw new ArgumentOutOfRangeException(nameof(srcByteStride), "Stride is too short.");

                var destArray = GetData();

                // Reads Width elements from each pointer row, stepping srcByteStride bytes, into
                // the source grid rows Stride elements apart.
                for (int y = 0, start = Offset, from = 0; y < Height; ++y, start += Stride, from += srcByteStride)
                    MarshalExtender.UpdateFromIntPtr(srcPtr + from, destArray, start, Width);
            }
        }

        #endregion

        /// <summary>
        /// Both enumerators iterate this view through GridEnumerator.
        /// </summary>
        IEnumerator<GridKey<T>> IEnumerable<GridKey<T>>.GetEnumerator()
        {
            return new GridEnumerator<T>(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new GridEnumerator<T>(this);
        }

        /// <summary>
        /// Prints the source grid's name, the element type and the ROI's top-left corner and size.
        /// </summary>
        public override string ToString()
        {
            return $"[{_sourceGrid.Name}] SubGridAlias<{typeof(T).Name}> {Roi.TopLeft} {Roi.Size}";
        }

        /// <summary>
        /// Creates ROI that points into another grid's data.
        /// </summary>
        public static implicit operator SubGridAlias<T>(Grid<T> grid)
            => new(grid);
    }
}
