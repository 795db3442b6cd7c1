using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms;

/// <summary>
/// Rotation + Translation. 
/// </summary>
[Serializable]
[DataContract(Name = nameof(RigidTransform3D), Namespace = "")]
public readonly partial struct RigidTransform3D : ITransform3D, IApproxEquatable<RigidTransform3D>
{
    public static readonly RigidTransform3D Identity = new (RotationMat3D.Identity, Vector3D.Zero);
    
    /// <summary>
    /// Rotation matrix. normalized
    /// 3x3
    /// </summary>
    [DataMember(Name = nameof(RMat3), IsRequired = true)]
    public readonly RotationMat3D RMat3;

    /// <summary>
    /// Translation 3D. 
    /// 3x1
    /// </summary>
    [DataMember(Name = nameof(TVec3), IsRequired = true)]
    public readonly Vector3D TVec3;

    /// <summary>
    /// The rotation part of this instance. = RMat3.Mat3.
    /// Mat3x3.
    /// </summary>
    public Mat3D Mat3X3 => RMat3.Mat3;
    /// <summary>
    /// Validity covers the rotation matrix and the translation, not the orthonormality of the
    /// matrix.
    /// </summary>
    public bool IsValid => Mat3X3.IsValid && TVec3.IsValid;
        
    /// <summary>
    /// Defines a rigid transform.
    /// </summary>
    /// <param name="rMat">rotation matrix.</param>
    /// <param name="tVec">translation vector.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RigidTransform3D(in RotationMat3D rMat, Vector3D tVec)
    {
        RMat3 = rMat;
        TVec3 = tVec;
    }
        
    [Pure]
    public static RigidTransform3D FromRVecTVec(Vector3D rVec3, Vector3D tVec3)
    {
        var rMat= RotationMat3D.FromRodriguesVector(rVec3);
        return new RigidTransform3D(rMat, tVec3);
    }

    [Pure]
    public RigidPose3D ToRigidPose() => RigidPose3D.FromRMatTVec(RMat3, TVec3);

    [Pure]
    public static RigidTransform3D FromAffine3D(in AffineTransform3D trf, bool checkOrthogonality)
    {
        // When checkOrthogonality is false, the linear part is taken as is, so a matrix with scale
        // or shear becomes a non-rigid "RigidTransform3D".
        var asOrthoNormal = RotationMat3D.FromMat3D(trf.Mat3, checkOrthogonality);
        return new RigidTransform3D(asOrthoNormal, trf.TVec3);
    }

    /// <summary>
    /// Translation along vector.
    /// </summary>
    /// <param name="tx"></param>
    /// <param name="ty"></param>
    /// <param name="tz"></param>
    /// <returns></returns>
    [Pure]
    public static RigidTransform3D Translation(double tx, double ty, double tz)
    {
        return new RigidTransform3D(RotationMat3D.Identity, tVec: new Vector3D(tx, ty, tz));
    }
    
    [Pure]
    public static RigidTransform3D Translation(Vector3D tVec) => Translation(tVec.X, tVec.Y, tVec.Z);

    /// <summary>
    /// Positive direction rotation axes.
    /// </summary>
    /// <param name="axis">rotation axis. default: Z axis.</param>
    /// <param name="rotRad">The rotation scale. </param>
    /// <returns>A rotation matrix along a coordinate axis.</returns>
    [Pure]
    public static RigidTransform3D RotationRad(Axis3D axis, double rotRad)
    {
        var rotZ = RotationMat3D.RotationRad(axis, rotRad);
        return new RigidTransform3D(rotZ, tVec: Vector3D.Zero);
    }
    
    [Pure]
    public static RigidTransform3D RotationDeg(Axis3D axis, double rotDeg) => 
        RotationRad(axis, MathUtilities.DegToRad(rotDeg));
    
    /// <summary>
    /// Applies a scaling to the translation component. 
    /// </summary>
    /// <param name="tVecScale"></param>
    /// <returns></returns>
    [Pure]
    public RigidTransform3D WithScaledTVec(double tVecScale) =>
        new (RMat3, tVec: TVec3 * tVecScale);

    /// <summary>
    /// Converts to an AffineTransform3D. 
    /// </summary>
    /// <returns>AffineTransform3D</returns>
    [Pure]
    public AffineTransform3D ToAffine3D() => AffineTransform3D.FromRigid3D(this);
        
    [Pure]
    public RigidTransform3D Invert()
    {
        // Rotation inversion relies on RMat3 being orthonormal, because it is a transpose.
        var invRMat = RMat3.Invert();
        
        // Inverse translation. 
        // https://math.stackexchange.com/q/3672514 
        {
            // Each component of -R^T t is minus the dot product of t with a column of R. The
            // columns must be unit length and orthogonal for this to be the true inverse.
            double invTx = -TVec3.Dot(Mat3X3.XCol); // dot product with normed vectors.
            double invTy = -TVec3.Dot(Mat3X3.YCol);
            double invTz = -TVec3.Dot(Mat3X3.ZCol);
            return new RigidTransform3D(invRMat, new Vector3D(invTx, invTy, invTz));
        }
    }
        
    /// <summary>
    /// Applies first other's transform, then this.
    /// </summary>
    /// <param name="left"></param>
    /// <param name="right"></param>
    /// <returns></returns>
    public static RigidTransform3D operator *(in RigidTransform3D left, in RigidTransform3D right)
    {
        // Composition order is set by Compose: the right operand is applied first, then the left.
        return left.Compose(right);
    }
        
    /// <summary>
    /// Gets the camera angles. Camera tilt angle in x and y directions.
    /// </summary>
    /// <param name="fromXDeg">Camera angle in x directionr.</param>
    /// <param name="fromYDeg">Camera angle in y direction.</param>
    [Pure]
    public void ComputeAngles(out double fromXDeg, out double fromYDeg)
    {
        // The angles come only from the direction of the rotated Z axis. Translation is ignored.
        Vector3D vtZ = Mat3X3.ZCol;
            
        double unitZDotUnitY = vtZ.Dot(Vector3D.UnitY);
        // For a unit ZCol, acos(z.y) - pi/2 is the tilt off the XZ plane. z.y = 0 gives 0 degrees.
        fromXDeg = MathUtilities.RadToDeg(Math.Acos(unitZDotUnitY) - Math.PI / 2.0);

        double unitZDotUnitX = vtZ.Dot(Vector3D.UnitX);
        // The sign is flipped for the Y angle. For example, z.x = -0.5 gives +30 degrees.
        fromYDeg = -MathUtilities.RadToDeg(Math.Acos(unitZDotUnitX) - Math.PI / 2.0);
    }

    [Pure]
    public bool AlmostEqual(RigidTransform3D other, double epsilon = MathUtilities.Eps1EM6)
    {
        // The matrices are compared entry by entry, so this tests closeness of values and not
        // equivalent rotations.
        return Mat3X3.AlmostEqual(other.Mat3X3, epsilon) &&
               TVec3.AlmostEqual(other.TVec3, epsilon);
    }
        
    public override string ToString() => "RigidTransform3D: " + ToAffine3D();
}
