/*
 * Provides a 16-bit grayscale grid on Grid<ushort>. It adds typed wrappers for Retain, deep copy
 * and array construction, a saturating copy into an 8-bit ImageB of equal size, and row and column
 * sums over the flat buffer located through GetOffset. Copying to and from unmanaged pointers is
 * not supported and throws NotSupportedException.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace GalriNor.Types.Grid
{
    /// <summary>
    /// Image with <c>ushort</c> pixels (16 bit grayscale).
    /// </summary>
    [DataContract(Name = nameof(ImageU16), Namespace = "")]
    [PublicAPI]
    public sealed class ImageU16 : Grid<ushort>, IReferenceCountable<ImageU16>
    {
        public ImageU16(int width, int height, bool clearBuffer = false) : base(new(width, height), clearBuffer) { }
        public ImageU16(Geometry.Size2I size, bool clearBuffer = false) : base(size, clearBuffer) { }
        public ImageU16(Geometry.Size2I size, ushort[] buffer) : base(size, buffer) { }

        /// <inheritdoc />
        /// <returns>Self.</returns>
        public ImageU16 Retain()
            => (ImageU16)base.Retain();

        /// <summary>
        /// The cast throws InvalidCastException if GridFactory.FromArray returns a Grid of any
        /// other subtype.
        /// </summary>
        public static ImageU16 CreateFromArray(ushort[] sourceArray, int width, int height)
            => (ImageU16)GridFactory.FromArray(sourceArray, width, height);

        /// <inheritdoc />
        public new ImageU16 ToDeepCopy()
            => (ImageU16)base.ToDeepCopy();

        /// <summary>
        /// Copies the pixels into the 8-bit <paramref name="destination"/> of the same size; values
        /// above 255 saturate to 255.
        /// </summary>
        public void CopyToImage(ImageB destination)
        {
            if (destination == null) throw new ArgumentNullException(nameof(destination));
            if (destination.Size != Size) throw new ArgumentException("Image sizes differ.", nameof(destination));
            ushort[] src = GetData();
            byte[] dst = destination.GetData();
            // Saturates rather than truncating, so 300 becomes 255 and 200 stays 200. Indexing up
            // to Area in both buffers depends on the size check above.
            for (int i = 0; i < Area; ++i)
                dst[i] = (byte)Math.Min(src[i], byte.MaxValue);
        }

        // CORE LOGIC //////////////////////////////////////////////////////////////////////////////////////////////////

        public override void CopyToIntPtr(IntPtr destPtr, int destByteStride)
            => throw new NotSupportedException($"{nameof(ImageU16)} does not support {nameof(CopyToIntPtr)}().");

        /// <summary>
        /// Rejected in the same way as CopyToIntPtr; callers need another route to move 16-bit data
        /// through pointers.
        /// </summary>
        public override void UpdateFromIntPtr(IntPtr srcPtr, int srcByteStride)
            => throw new NotSupportedException($"{nameof(ImageU16)} does not support {nameof(UpdateFromIntPtr)}().");

        /// <summary>
        /// Adds count contiguous pixels starting at (xColumn0, yRow). For example, xColumn0 2 and
        /// count 3 sum the pixels at x 2, 3 and 4. A count of 0 makes start equal end and returns
        /// 0.
        /// </summary>
        [Pure]
        public override double SumRow(int yRow, int xColumn0, int count)
        {
            var data = GetData();
            int start = GetOffset(xColumn0, yRow);
            int end = GetOffset(xColumn0 + count, yRow);
            double sum = 0.0;

            for (int i = start; i < end; ++i)
                sum += data[i];
            return sum;
        }

        /// <summary>
        /// Walks down one column by stepping Width items per row. A count of 0 gives 0, and the
        /// double accumulator keeps large totals of ushort values exact.
        /// </summary>
        [Pure]
        public override double SumColumn(int xColumn, int yRow0, int count)
        {
            var data = GetData();
            int start = GetOffset(xColumn, yRow0);
            int end = GetOffset(xColumn, yRow0 + count);
            double sum = 0.0;

            for (int i = start; i < end; i += Width)
                sum += data[i];
            return sum;
        }
    }
}
