/*
 * Plain float matrix data that can be wrapped as a reference-counted MatrixF.
 */
using System.Runtime.Serialization;
using global::GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Grid;

[DataContract(
    Name = nameof(MatrixDataF),
    Namespace = "")]
public class MatrixDataF : GridData<float>
{
    public MatrixDataF(Size2I size)
        : base(size)
    { }

    [Pure]
    public MatrixF ToSharedGrid()
    {
        // The MatrixF shares this array, so writes through either object are seen by both, and the
        // array is not returned to the pool.
        return new MatrixF(Size, GetData()) { Name = $"{Name}SharedCopy" };
    }
}
