/*
 * A byte image built on Grid<byte>. The constructors size it or adopt a given buffer, and Retain
 * and ToDeepCopy return the base results cast back to ImageB. SumRow and SumColumn add pixel
 * values into a double.
 */
using System;
using System.Runtime.Serialization;
using GalriNor.Types.Exceptions;
using JetBrains.Annotations;
using GalriNor.Types.Utilities;

namespace GalriNor.Types {
    [DataContract(Name = "ImageB", Namespace = "")]
    public sealed class ImageB : Grid<byte>, IReferenceCountable<ImageB>, IDisposable {
        public ImageB(int width, int height, bool clearBuffer = false) : base(new Size2I(width, height), clearBuffer) { }
        public ImageB(Size2I size, bool clearBuffer = false) : base(size, clearBuffer) { }
        public ImageB() : base(Size2I.Zero, clearBuffer: false) { }

        /// <summary>
        /// Creates <see cref="ImageB"/> with provided buffer. Doesn't allocate memory for new buffer.
        /// The buffer buffer is owned by the constructed instance of <see cref="ImageB"/>.
        /// </summary>
        public ImageB(Size2I size, byte[] buffer) : base(size, buffer) { }
        public new ImageB Retain() => (ImageB)base.Retain();

        public static ImageB CreateFromArray(byte[] sourceArray, int width, int height)
            => (ImageB)GridFactory.FromArray(sourceArray, width, height);

        public new ImageB ToDeepCopy() => (ImageB)base.ToDeepCopy();

        [Pure]
        public override double SumRow(int yRow, int xColumn0, int count) {
            var data = GetData();
            // A row is contiguous, so the sum runs over array positions from the offset of
            // xColumn0 up to, but not including, the offset of xColumn0 + count. For example,
            // xColumn0 = 2 and count = 3 add columns 2, 3 and 4.
            int offset0 = GetOffset(xColumn0, yRow);
            int offset1 = GetOffset(xColumn0 + count, yRow);

            double sum = 0;
            for (int x = offset0; x < offset1; x++) {
                sum += data[x];
            }

            return sum;
        }

        [Pure]
        public override double SumColumn(int xColumn, int yRow0, int count) {
            var data = GetData();
            int offset0 = GetOffset(xColumn, yRow0);
            int offset1 = GetOffset(xColumn, yRow0 + count);

            double sum = 0;
            // Moves down one row per step by adding Width to the array position, and stops before
            // row yRow0 + count.
            for (int yOffset = offset0; yOffset < offset1; yOffset += Width) {
                sum += data[yOffset];
            }

            return sum;
        }
    }
}
