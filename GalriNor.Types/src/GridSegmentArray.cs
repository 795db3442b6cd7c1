/*
 * Presents a whole array as a grid segment with offset 0 and stride 1. It keeps the given array
 * rather than a copy, so writes through the indexer or SetAll change that array. The implicit
 * operator wraps any T[] the same way.
 */
using System;

// ReSharper disable StaticMemberInGenericType
namespace GalriNor.Types {
    public class GridSegmentArray<T> : IGridSegment<T> where T : struct {
        private readonly T[] _array;
        public int Offset { get; }
        public int Count => _array.Length;
        public int Stride { get; } = 1;

        internal GridSegmentArray(T[] array) {
            _array = array ?? throw new ArgumentNullException(nameof(array));
        }

        public T[] GetData() => _array;

        public T this[int i] {
            get => _array[i];
            set => _array[i] = value;
        }

        public void SetAll(T value = default) {
            // The default value is cleared with one Array.Clear call, and any other value is
            // written element by element.
            if (value.Equals(default(T))) {
                Array.Clear(_array, index: 0, length: _array.Length);
            }
            else {
                for (int i = 0; i < _array.Length; i++) {
                    _array[i] = value;
                }
            }
        }

        public static implicit operator GridSegmentArray<T>(T[] array) => new GridSegmentArray<T>(array);
    }
}
