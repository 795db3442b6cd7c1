using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace GalriNor.Types
{
    /// <summary>
    /// Grid of doubles whose row and column sums also accumulate in double.
    /// </summary>
    [DataContract(Name = "MatrixD", Namespace = "")]
    public sealed class MatrixD : Grid<double>, IReferenceCountable<MatrixD>
    {
        /// <summary>
        ///     Creates with a new buffer.
        /// </summary>
        /// <param name="clearBuffer">Whether to zero-out the whole buffer after allocating.</param>
        public MatrixD(int width, int height, bool clearBuffer = false)
            : base(new Size2I(width, height), clearBuffer)
        {
        }

        /// <summary>
        ///     Creates with a new buffer.
        /// </summary>
        /// <param name="clearBuffer">Whether to zero-out the whole buffer after allocating.</param>
        public MatrixD(Size2I size, bool clearBuffer = false)
            : base(size, clearBuffer)
        {
        }

        public MatrixD() : base(Size2I.Zero)
        {
        }

        /// <summary>
        ///     Creates around an existing buffer.
        /// </summary>
        public MatrixD(Size2I size, [NotNull] double[] buffer)
            : base(size, buffer)
        {
        }

        /// <summary>
        /// Narrows the return type of the base reference-counting Retain so callers avoid a cast.
        /// </summary>
        public new MatrixD Retain() => (MatrixD)base.Retain();

        /// <summary>
        ///     Create by swapping a provided array.
        /// </summary>
        public static MatrixD CreateFromArray([NotNull] double[] sourceArray, int width, int height) =>
            (MatrixD)GridFactory.FromArray(sourceArray, width, height);

        /// <summary>
        ///     Creates a deep copy of this <see cref="MatrixD" />.
        /// </summary>
        public new MatrixD ToDeepCopy() => (MatrixD)base.ToDeepCopy();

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
            // The exclusive end offset. With count of zero or less, the loop does not run and the
            // result is 0.
            var toIt = GetOffset(xColumn0 + count, yRow);

            double result = 0;
            for (var it = fromIt; it < toIt; it++)
            {
                result += data[it];
            }

            return result;
        }

        /// <summary>
        /// Sums `count` cells downward from (xColumn0, yRow0), with the exclusive end `count` rows
        /// below.
        /// </summary>
        [PublicAPI]
        [Pure]
        public override double SumColumn(int xColumn, int yRow0, int count)
        {
            var data = GetData();
            var fromIt = GetOffset(xColumn, yRow0);
            var toIt = GetOffset(xColumn, yRow0 + count);

            double result = 0;
            // Stepping by Width moves one row down. Example: Width 4, start offset 1, count 3
            // visits offsets 1, 5 and 9.
            for (var it = fromIt; it < toIt; it += Width)
            {
                result += data[it];
            }

            return result;
        }
    }
}
