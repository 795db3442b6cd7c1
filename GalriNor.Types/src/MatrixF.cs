using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace GalriNor.Types
{
    /// <summary>
    /// Stores floats but returns sums as double, which limits rounding loss over long rows or
    /// columns.
    /// </summary>
    [DataContract(Name = "MatrixF", Namespace = "")]
    public sealed class MatrixF : Grid<float>, IReferenceCountable<MatrixF>
    {
        /// <summary>
        ///     Creates with a new buffer.
        /// </summary>
        /// <param name="clearBuffer">Whether to zero-out the whole buffer after allocating.</param>
        public MatrixF(int width, int height, bool clearBuffer = false)
            : base(new Size2I(width, height), clearBuffer)
        {
        }

        /// <summary>
        ///     Creates with a new buffer.
        /// </summary>
        /// <param name="clearBuffer">Whether to zero-out the whole buffer after allocating.</param>
        public MatrixF(Size2I size, bool clearBuffer = false)
            : base(size, clearBuffer)
        {
        }

        public MatrixF() : base(Size2I.Zero)
        {
        }

        /// <summary>
        ///     Creates around an existing buffer.
        /// </summary>
        public MatrixF(Size2I size, [NotNull] float[] buffer)
            : base(size, buffer)
        {
        }

        /// <summary>
        /// Narrows the return type of the base reference-counting Retain so callers avoid a cast.
        /// </summary>
        public new MatrixF Retain() => (MatrixF)base.Retain();

        /// <summary>
        ///     Create by swapping a provided array.
        /// </summary>
        public static MatrixF CreateFromArray([NotNull] float[] sourceArray, int width, int height) =>
            (MatrixF)GridFactory.FromArray(sourceArray, width, height);

        /// <summary>
        ///     Creates a deep copy of this <see cref="MatrixF" />.
        /// </summary>
        public new MatrixF ToDeepCopy() => (MatrixF)base.ToDeepCopy();

        /// <summary>
        /// Sums `count` cells to the right of (xColumn0, yRow). Since the loop walks linear
        /// offsets, a range past the row end continues into the next row.
        /// </summary>
        [PublicAPI]
        [Pure]
        public override double SumRow(int yRow, int xColumn0, int count)
        {
            var data = GetData();
            var fromIt = GetOffset(xColumn0, yRow);
            var toIt = GetOffset(xColumn0 + count, yRow);

            double result = 0;
            for (var it = fromIt; it < toIt; it++)
            {
                // Each float is widened to double before it is added.
                result += data[it];
            }

            return result;
        }

        /// <summary>
        /// Sums `count` cells downward, stepping one row (Width elements) at a time. With count of
        /// zero or less, the result is 0.
        /// </summary>
        [PublicAPI]
        [Pure]
        public override double SumColumn(int xColumn, int yRow0, int count)
        {
            var data = GetData();
            var fromIt = GetOffset(xColumn, yRow0);
            var toIt = GetOffset(xColumn, yRow0 + count);

            double result = 0;
            for (var it = fromIt; it < toIt; it += Width)
            {
                result += data[it];
            }

            return result;
        }
    }
}
