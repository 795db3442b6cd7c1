using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms;

public readonly partial struct Quat3D
{
    /// <summary>
    /// The unit quaternion of the same direction; throws for a zero quaternion.
    /// </summary>
    [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Quat3D Normalize()
    {
        var length = Length;
        if (length == 0.0)
            throw new InvalidOperationException("Zero quaternion cannot be normalized.");
        return this * (1.0 / length);
    }
}
