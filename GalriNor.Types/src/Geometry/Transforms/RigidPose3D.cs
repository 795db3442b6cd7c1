/*
 * Stores a rigid pose as a rotation vector, whose direction is the axis and whose length is the
 * angle, plus a translation, and maps points as R·p + t. Each operation rebuilds the rotation as
 * an AxisAngle from RVec3 on every call instead of keeping a matrix. Conversion to
 * RigidTransform3D goes through a rotation matrix built from the same vector.
 */
using System;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms;

/// <summary>
/// Contains the base values for transformation of a rigid body in 3D space.
/// Immutable.
/// </summary>
[Serializable]
[DataContract(Name = nameof(RigidPose3D), Namespace = "")]    
public readonly struct RigidPose3D : IApproxEquatable<RigidPose3D>
{
    public static readonly RigidPose3D Identity = new RigidPose3D(Vector3D.Zero, Vector3D.Zero);
        
    /// <summary>
    /// Relative rotation vector,
    /// axis is directioon of vector, angle is magnitude of vector.
    /// 3x1
    /// </summary>
    [DataMember(Name = "RVec", IsRequired = true)]
    public readonly Vector3D RVec3;
        
    /// <summary>
    /// Translation 3D. 
    /// 3x1
    /// </summary>
    [DataMember(Name = "TVec", IsRequired = true)]
    public readonly Vector3D TVec3;

    public RigidPose3D(Vector3D rVec3, Vector3D tVec3)
    {
        RVec3 = rVec3;
        TVec3 = tVec3;
    }
        
    [Pure]
    public static RigidPose3D FromRMatTVec(in RotationMat3D rMat3, Vector3D tVec3) => new RigidPose3D(rMat3.ToRodriguesVector(), tVec3);

    [Pure]
    public RigidTransform3D ToRigidTransform3D() => RigidTransform3D.FromRVecTVec(RVec3, TVec3);
        
    [Pure]
    public RigidPose3D Invert()
    {
        AxisAngle rvec = AxisAngle.FromRodriguesVector(RVec3);
        AxisAngle invRot = rvec.Invert();
        // For p' = R·p + t the inverse is p = R⁻¹·p' − R⁻¹·t, so the new translation is the old
        // one rotated by the inverse rotation and negated.
        Vector3D invTVec = -invRot.MapVector(TVec3);
        return new RigidPose3D(invRot.ToRodriguesVector(), invTVec);
    }
        
    [Pure]
    public Point3D Map(Point3D pt)
    {
        AxisAngle rvec = AxisAngle.FromRodriguesVector(RVec3);
        // The rotation is applied before the translation is added, the same order that Invert
        // undoes.
        return (Point3D)(rvec.MapVector((Vector3D)pt) + TVec3);
    }
        
    [Pure]
    public bool AlmostEqual(RigidPose3D other, double epsilon = MathUtilities.Eps1EM6)
    {
        // Rotations are compared as AxisAngle values through AxisAngle's own comparison, not
        // component by component on the raw RVec3 vectors.
        AxisAngle v1 = AxisAngle.FromRodriguesVector(RVec3);
        AxisAngle v2 = AxisAngle.FromRodriguesVector(other.RVec3);
        return v1.AlmostEqual(v2, epsilon) && TVec3.AlmostEqual(other.TVec3, epsilon);
    }
        
    public override string ToString() => $"{AxisAngle.FromRodriguesVector(RVec3)} TVec={TVec3}";
}
