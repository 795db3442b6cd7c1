/*
 * Wraps a Mat3D whose columns are the images of the X, Y and Z axes, and has a private
 * constructor, so every instance comes from a factory: from a quaternion, an axis-angle or
 * rotation vector, an axis rotation, or a plain matrix. Conversion back goes matrix to Quat3D to
 * AxisAngle to rotation vector. Invert only gives the inverse when the wrapped matrix is
 * orthonormal; FromMat3D checks this only when asked.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms;

/// <summary>
/// A 3x3 rotation (orthonormal transform) matrix.
/// </summary>
/// <remarks>
/// <a href="https://en.wikipedia.org/wiki/Euler_angles"/>
/// </remarks>
[Serializable]
[DataContract(Name = nameof(RotationMat3D), Namespace = "")]
public readonly struct RotationMat3D
{
    public static readonly RotationMat3D Identity = new (Mat3D.Identity);

    /// <summary>
    /// Underlying 3x3 rotation (orthonormal transform) matrix.
    /// </summary>
    [DataMember(Name = nameof(Mat3), IsRequired = true)]
    public readonly Mat3D Mat3;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private RotationMat3D(in Mat3D rMat) => Mat3 = rMat;

    [Pure]
    public RotationMat3D FromQuat3D(in Quat3D rotation2)
    {
        // The quaternion-to-matrix formula assumes unit length, so normalizing first keeps the
        // result orthonormal for a scaled input.
        var rotation = rotation2.Normalize();
        
        // Each xx2, yy2 and zz2 is twice a component, so the products below hold the doubled
        // terms: xWrotated2 is 2x², xYrotated2 is 2xy, and wZrotation is 2wz. For the identity
        // quaternion (0,0,0,1) every product is zero, which leaves ones on the diagonal and zeros
        // elsewhere.
        double xx2 = rotation.X + rotation.X;
        double yy2 = rotation.Y + rotation.Y;
        double zz2 = rotation.Z + rotation.Z;
        double xWrotated2 = rotation.X * xx2;
        double xYrotated2 = rotation.X * yy2;
        double xZrotated2 =rotation. X * zz2;
        double yScaled2 = rotation.Y * yy2;
        double yZrotated2 = rotation.Y * zz2;
        double zScaled2 = rotation.Z * zz2;
        double wXrotation = rotation.W * xx2;
        double wYrotation = rotation.W * yy2;
        double wZrotation = rotation.W * zz2;

        // Each vector is one column; the first is (1−2(y²+z²), 2(xy+wz), 2(xz−wy)), the image of
        // the X axis.
        var mat3 = new Mat3D(new Vector3D(1.0 - (yScaled2 + zScaled2), xYrotated2 + wZrotation, xZrotated2 - wYrotation),
            new Vector3D(xYrotated2 - wZrotation, 1.0 - (xWrotated2 + zScaled2), yZrotated2 + wXrotation),
            new Vector3D(xZrotated2 + wYrotation, yZrotated2 - wXrotation, 1.0 - (xWrotated2 + yScaled2)));
        return new RotationMat3D(mat3);
    }
        
        
    [Pure]
    public static RotationMat3D FromRodriguesVector(Vector3D rVec3)
    {
        AxisAngle unitR = AxisAngle.FromRodriguesVector(rVec3);
        return FromAxisAngle(unitR);
    }
        
    [Pure]
    public static RotationMat3D FromAxisAngle(in AxisAngle v)
    {
        // https://docs.unity3d.com/ScriptReference/Quaternion.AngleAxis.html
            
        // Rodrigues' rotation formula.
        // https://en.wikipedia.org/wiki/Rodrigues%27_rotation_formula
        double sinAngle = Math.Sin(v.Angle);
        double cosAngle = Math.Cos(v.Angle);

        // The first tuple holds axis·sin(angle), and the third holds the squared axis components.
        var (axisCosAngleX, axisCosAngleY, axisCosAngleZ) = (v.Axis * sinAngle).ToTuple();
        var (axisX, axisY, axisZ) = v.Axis.ToTuple();
        var (axisXSq, axisYSq, axisZSq) = (v.Axis * v.Axis).ToTuple();
            
        double oneMinusCosScaled = 1 - cosAngle;
        // yzOMCScaled holds x·z·(1−cos) and xzOMCScaled holds y·z·(1−cos); the matrix below uses
        // them in exactly that sense. Example: a 90° turn about (0,0,1) gives cos 0 and sin 1, so
        // the columns are (0,1,0), (−1,0,0) and (0,0,1), and X maps onto Y.
        double xyOMCScaled = axisX * axisY * oneMinusCosScaled;
        double yzOMCScaled = axisX * axisZ * oneMinusCosScaled;
        double xzOMCScaled = axisY * axisZ * oneMinusCosScaled;
        // https://en.wikipedia.org/wiki/Rotation_matrix#Conversion_from_rotation_matrix_to_quaternion
        var mat3 = new Mat3D(xCol: new Vector3D(axisXSq * oneMinusCosScaled + cosAngle, xyOMCScaled + axisCosAngleZ, yzOMCScaled - axisCosAngleY),
            yCol: new Vector3D(xyOMCScaled - axisCosAngleZ, axisYSq * oneMinusCosScaled + cosAngle, xzOMCScaled + axisCosAngleX),
            zCol: new Vector3D(yzOMCScaled + axisCosAngleY, xzOMCScaled - axisCosAngleX, axisZSq * oneMinusCosScaled + cosAngle));
        return new RotationMat3D(mat3);
    }

    /// <summary>
    /// Converts this rotation matrix to a quaternion.
    /// </summary>
    /// <returns>Quaternion corresponding to this rotation.</returns>
    /// <remarks>
    /// <a href="http://www.codeguru.com/cpp/misc/misc/math/article.php/c10123"/>
    /// </remarks>
    [Pure]
    public Quat3D ToQuat3D() => Quat3D.FromRotationMatrix(this);
        
    [Pure]
    public AxisAngle ToAxisAngle() => ToQuat3D().ToAxisAngle();

    [Pure]
    public Vector3D ToRodriguesVector() => ToAxisAngle().ToRodriguesVector();
        
    [Pure]
    public static RotationMat3D FromMat3D(in Mat3D mat3, bool checkOrthogonality)
    {
        // The check uses a fixed tolerance of 1e-9. Without it any matrix is wrapped as is, and
        // then Invert no longer yields the inverse rotation.
        if (checkOrthogonality && !mat3.IsProperRotation(1E-09))
        {
            throw new ArgumentException("Matrix does not represent a proper rotation.", nameof(mat3));
        }
        return new RotationMat3D(mat3);
    }
        
    /// <summary>
    /// Positive direction rotation axes.
    /// </summary>
    /// <param name="axis">rotation axis.</param>
    /// <param name="rotRad">The rotation scale. </param>
    /// <returns>A rotation matrix along a coordinate axis.</returns>
    [Pure]
    public static RotationMat3D RotationRad(Axis3D axis, double rotRad)
    {
        Mat3D rotation = Mat3D.RotationRad(axis, rotRad);
        return new RotationMat3D(rotation);
    }

    [Pure]
    public RotationMat3D Transpose()
    {
        // For an orthonormal matrix the transpose equals the inverse, which is why Invert returns
        // this transpose.
        var invMat = Mat3.Transpose();
        return new RotationMat3D(invMat);
    }
    
    /// <summary>
    /// Inverts the rotation.
    /// </summary>
    /// <returns></returns>
    [Pure]
    public RotationMat3D Invert()
    {
        // https://math.stackexchange.com/q/420062 
        // Transpose of pure rotation matrix is the inverse trf.
        return Transpose();
    }

    public override string ToString() => "RotationMat3D: " + Mat3.ToString();
}
