/*
 * Exposes one row or one column of a SubGridAlias as a fixed-size list that reads and writes
 * straight into the grid's backing array. CreateRow and CreateColumn check the index and choose
 * the start offset, element count and step. A row steps by 1 across Width cells, and a column
 * steps by the grid's Stride across Height cells. Every access maps a segment index i to Offset +
 * i * Stride in the array from GetData, and enumeration goes through GridSegmentAliasEnumerator
 * with the same mapping. Members that would change the list's size throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// ReSharper disable StaticMemberInGenericType
namespace GalriNor.Types {
    public sealed class GridSegmentAlias<T> : IGridSegment<T>, IList<T>, IReadOnlyList<T> where T : struct {
        private readonly SubGridAlias<T> _subGrid;

        public int Offset { get; }
        public int Stride { get; }
        public int Count { get; }

        internal static GridSegmentAlias<T> CreateRow(SubGridAlias<T> grid, int yRow) {
            if (grid == null) throw new ArgumentNullException(nameof(grid));
            if (yRow < 0 || yRow >= grid.Height) throw new ArgumentOutOfRangeException(nameof(grid));
            return new GridSegmentAlias<T>(grid, grid.Width, stride: 1, offset: grid.GetOffset(0, yRow));
        }

        internal static GridSegmentAlias<T> CreateColumn(SubGridAlias<T> grid, int xColumn) {
            if (grid == null) throw new ArgumentNullException(nameof(grid));
            if (xColumn < 0 || xColumn >= grid.Width) throw new ArgumentOutOfRangeException(nameof(grid));
            return new GridSegmentAlias<T>(grid, grid.Height, stride: grid.Stride, offset: grid.GetOffset(xColumn, 0));
        }

        private GridSegmentAlias(SubGridAlias<T> subGrid, int count, int stride, int offset) {
            _subGrid = subGrid ?? throw new ArgumentNullException(nameof(subGrid));
            Count = count;
            Stride = stride;
            Offset = offset;
        }

        public T[] GetData() => _subGrid.GetData();

        public T this[int i] {
            // Index i is not checked against Count: with Offset 5 and Stride 10, i = 3 reads
            // data[35].
            get => GetData()[Offset + i * Stride];
            set => GetData()[Offset + i * Stride] = value;
        }

        public void SetAll(T value = default) {
            // Array.Clear zeroes one contiguous range, so it is used only for the default value on
            // a segment with stride 1. Every other case writes each element, stepping by Stride.
            if (value.Equals(default(T)) && Stride == 1) {
                Array.Clear(GetData(), Offset, Count);
            }
            else {
                var data = GetData();
                for (int i = 0, offset = Offset; i < Count; i++, offset += Stride) {
                    data[offset] = value;
                }
            }
        }

        int IList<T>.IndexOf(T item) => throw new NotSupportedException();
        void IList<T>.Insert(int index, T item) => throw new NotSupportedException("List is fixed sized.");
        void IList<T>.RemoveAt(int index) => throw new NotSupportedException("List is fixed sized.");

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => new GridSegmentAliasEnumerator<T>(this);

        IEnumerator IEnumerable.GetEnumerator() => new GridSegmentAliasEnumerator<T>(this);

        void ICollection<T>.Add(T item) => throw new NotSupportedException("List is fixed sized.");
        void ICollection<T>.Clear() => throw new NotSupportedException("List is fixed sized.");
        bool ICollection<T>.Contains(T item) => throw new NotSupportedException();
        void ICollection<T>.CopyTo(T[] array, int arrayIndex) {
            // Array.Copy moves one contiguous block, so strided segments such as columns are
            // refused.
            if (Stride != 1) throw new NotSupportedException("CopyTo() is only supported for stride = 0.");
            Array.Copy(GetData(), Offset, array, arrayIndex, Count);
        }

        bool ICollection<T>.Remove(T item) => throw new NotSupportedException("List is fixed sized.");
        bool ICollection<T>.IsReadOnly => true;

        public override string ToString() => $"GridSegment{typeof(T).Name}>: {Count} with stride {Stride}";
    }
}
