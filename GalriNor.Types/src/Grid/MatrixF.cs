/*
 * Provides a float-valued grid on Grid<float> with typed wrappers for Retain, deep copy and
 * construction from an array. Its row and column sums accumulate in double. The parameterless
 * constructor creates a zero-size grid.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace GalriNor.Types.Grid
{
    /// <summary>
    /// Image with <c>float</c> pixels (32 bit grayscale).
    /// </summary>
    [DataContract(Name = nameof(MatrixF), Namespace = "")]
    public sealed class MatrixF : Grid<float>, IReferenceCountable<MatrixF>
    {
        public MatrixF(int width, int height, bool clearBuffer = false) : base(new(width, height), clearBuffer) { }

        public MatrixF(Geometry.Size2I size, bool clearBuffer = false) : base(size, clearBuffer) { }

        // Default constructor needed for automatic deserializers (e.g. XmlSerializer).
        public MatrixF() : base(Geometry.Size2I.Zero, false) { }

        public MatrixF(Geometry.Size2I size, float[] buffer) : base(size, buffer) { }

        /// <inheritdoc />
        /// <returns>Self.</returns>
        public new MatrixF Retain()
            => (MatrixF)base.Retain();

        /// <summary>
        /// The cast throws InvalidCastException if GridFactory.FromArray returns a Grid of any
        /// other subtype.
        /// </summary>
        public static MatrixF CreateFromArray(float[] sourceArray, int width, int height)
            => (MatrixF)GridFactory.FromArray(sourceArray, width, height);

        /// <inheritdoc />
        public new MatrixF ToDeepCopy()
            => (MatrixF)base.ToDeepCopy();

        /// <summary>
        /// Sums count contiguous floats starting at (xColumn0, yRow) into a double, which limits
        /// the rounding loss of long sums compared with adding in float. A count of 0 gives 0.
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
        /// Walks down one column by stepping Width items per row, accumulating in double. A count
        /// of 0 gives 0.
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
