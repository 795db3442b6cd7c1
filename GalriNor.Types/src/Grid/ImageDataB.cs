/*
 * Plain byte image data that can be wrapped as a reference-counted ImageB.
 */
using System.Runtime.Serialization;
using global::GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Grid;

[DataContract(
    Name = nameof(ImageDataB),
    Namespace = "")]
public class ImageDataB : GridData<byte>
{
    public ImageDataB(Size2I size)
        : base(size)
    { }

    [Pure]
    public ImageB ToSharedGrid()
    {
        // The ImageB shares this array, so writes through either object are seen by both, and the
        // array is not returned to the pool.
        return new ImageB(Size, GetData()) { Name = $"{Name}SharedCopy" };
    }
}
