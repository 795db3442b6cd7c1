/*
 * Provides a double-valued grid on Grid<double> with typed wrappers for Retain, deep copy and
 * construction from an array, plus row and column sums over the flat buffer. The parameterless
 * constructor creates a zero-size grid.
 */
using System.Runtime.Serialization;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Grid
{
    [DataContract(Name = nameof(MatrixD), Namespace = "")]
    public sealed class MatrixD : Grid<double>, IReferenceCountable<MatrixD>
    {
        public MatrixD(int width, int height, bool clearBuffer = false) : base(new(width, height), clearBuffer) { }
        public MatrixD(Geometry.Size2I size, bool clearBuffer = false) : base(size, clearBuffer) { }
        // Default constructor needed for automatic deserializers (e.g. XmlSerializer).
        public MatrixD() : base(Geometry.Size2I.Zero, false) { }
        public MatrixD(Geometry.Size2I size, double[] buffer) : base(size, buffer) { }

        /// <inheritdoc />
        /// <returns>Self.</returns>
        public new MatrixD Retain()
            => (MatrixD)base.Retain();

        /// <summary>
        /// The cast throws InvalidCastException if GridFactory.FromArray returns a Grid of any
        /// other subtype.
        /// </summary>
        public static MatrixD CreateFromArray(double[] sourceArray, int width, int height)
            => (MatrixD)GridFactory.FromArray(sourceArray, width, height);

        /// <inheritdoc />
        public new MatrixD ToDeepCopy()
            => (MatrixD)base.ToDeepCopy();

        /// <summary>
        /// Sums count contiguous values starting at (xColumn0, yRow), and a count of 0 gives 0. For
        /// example, xColumn0 1 and count 2 add the values at x 1 and 2.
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
        /// Steps Width items per row to walk down one column, and returns 0 for a count of 0.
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
