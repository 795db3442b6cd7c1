/*
 * Plain double matrix data that can be wrapped as a reference-counted MatrixD.
 */
using System.Runtime.Serialization;
using global::GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Grid;

[DataContract(
    Name = nameof(MatrixDataD),
    Namespace = "")]
public class MatrixDataD : GridData<double>
{
    public MatrixDataD(Size2I size)
        : base(size)
    { }
    [Pure]
    public MatrixD ToSharedGrid()
    {
        // The MatrixD shares this array, so writes through either object are seen by both, and the
        // array is not returned to the pool.
        return new MatrixD(Size, GetData()) { Name = $"{Name}SharedCopy" };
    }
}
