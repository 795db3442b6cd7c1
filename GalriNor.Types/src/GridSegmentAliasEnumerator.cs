/*
 * Walks a grid segment by absolute array position, stepping by Stride from Offset until it reaches
 * Offset + Count * Stride. The data array is fetched once, at construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// ReSharper disable StaticMemberInGenericType
namespace GalriNor.Types {
    internal sealed class GridSegmentAliasEnumerator<T> : IEnumerator<T> where T : struct {
        private readonly T[] _data;
        private readonly int _offset;
        private readonly int _stride;
        private readonly int _endOffset;

        private int _index;

        public T Current => _data[_index];

        object IEnumerator.Current => _data[_index];

        internal GridSegmentAliasEnumerator(IGridSegment<T> segment) {
            _endOffset = segment.Offset + segment.Count * segment.Stride;
            _offset = segment.Offset;
            _stride = segment.Stride;
            _data = segment.GetData();
            Reset();
        }

        public void Reset() {
            // Starts one stride before Offset so that the first MoveNext lands on it. Offset 5,
            // Stride 10 and Count 3 visit 5, 15 and 25, then stop at 35.
            _index = _offset - _stride;
        }

        public bool MoveNext() {
            _index += _stride;
            return _index < _endOffset;
        }

        void IDisposable.Dispose() { }
    }
}
