using System.Runtime.CompilerServices;
using GalriNor.Types.Geometry.Planes;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms;

public readonly partial struct RigidTransform3D
{
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public Point3D Map(Point3D pt) => (Point3D)(Mat3X3 * (Vector3D)pt + TVec3);

    /// <summary>
    /// Maps a direction: only the rotation acts, the translation is ignored.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public Vector3D Map(Vector3D vec) => Mat3X3 * vec;

    /// <summary>
    /// A rotation keeps angles, so the normal is rotated like any direction.
    /// </summary>
    [Pure]
    public ParametricPlane3D MapPlane(ParametricPlane3D plane)
        => plane.Is1Normalized
            ? ParametricPlane3D.Create1Normalized(Map(plane.P0), Map(plane.Normal))
            : new ParametricPlane3D(Map(plane.P0), Map(plane.Normal));

    /// <summary>
    /// The transformation that applies <paramref name="other"/> first and then this one.
    /// </summary>
    [Pure]
    public RigidTransform3D Compose(in RigidTransform3D other)
        => new(RotationMat3D.FromMat3D(Mat3X3 * other.Mat3X3, false), Mat3X3 * other.TVec3 + TVec3);
}
