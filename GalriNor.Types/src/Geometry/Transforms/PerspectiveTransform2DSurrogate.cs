/*
 * Stands in for PerspectiveTransform2D during data-contract serialization, holding the transform
 * as one flat nine-element array taken row by row from its terms and rebuilt through FromRowSpan9.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms;

[DataContract(Name = nameof(PerspectiveTransform2D), Namespace = "")]
internal class PerspectiveTransform2DSurrogate
{
    [DataMember(Name = "Matrix3x3", IsRequired = true)]
    public double[]? Matrix9 { get; set; }
    
    public PerspectiveTransform2DSurrogate(in PerspectiveTransform2D m)
    {
        Matrix9 = [ m.Sx, m.Sxy, m.Tx, m.Syx, m.Sy, m.Ty, m.Px, m.Py, m.W ];
    }
    
    [Pure]
    public PerspectiveTransform2D ToPerspectiveTransform2D()
    {
        // A missing array is reported as a failed deserialization, and any length other than nine
        // is rejected before the array reaches FromRowSpan9.
        if (Matrix9 == null)
        {
            throw new InvalidOperationException("Failed to deserialize.");
        }
        if (Matrix9.Length != 9)
        {
            throw new ArgumentOutOfRangeException(nameof(Matrix9), "Invalid number of items.");
        }
        return PerspectiveTransform2D.FromRowSpan9(Matrix9);
    }
}
