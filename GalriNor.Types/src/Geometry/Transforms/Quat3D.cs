using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms;

/// <summary>
/// Quaternion as rotation operator in 3D. 
/// </summary>
[Serializable]
[DataContract(Name = "Quaternion3D", Namespace = "")]
public readonly partial struct Quat3D : IApproxEquatable<Quat3D>
{
    /// <summary>
    /// Zero vector part and real part 1 encode a rotation by angle 0.
    /// </summary>
    public static readonly Quat3D Identity = new(Vector3D.Zero, 1.0); // No rotation.
    
    [DataMember(Name = nameof(V), IsRequired = true)]
    public readonly Vector3D V;
    
    [DataMember(Name = nameof(W), IsRequired = true)]
    public readonly double W; // Real part
    
    public double X => V.X;
    public double Y => V.Y;
    public double Z => V.Z;
    
    /// <summary>
    /// Length.
    /// </summary>
    public double SquaredLength => Dot(this);
    public double Length => Math.Sqrt(SquaredLength);
    
    /// <summary>
    /// Constructs the quaternion from its vector and scalar parts.
    /// </summary>
    /// <param name="vectorPart">Imaginary (vector) part.</param>
    /// <param name="scalarPart">Real part.</param>
    /// <remarks>
    /// See: 
    /// https://forum.unity.com/threads/calculate-unit-quaternion-from-vector3-axis-angle.1066826/
    /// </remarks>
    public Quat3D(Vector3D vectorPart, double scalarPart)
    {
        V = vectorPart;
        W = scalarPart;
    }
    
    /// <summary>
    /// Constructs the rotator from a given axis
    /// </summary>
    /// <param name="x">X component</param>
    /// <param name="y">Y component</param>
    /// <param name="z">Z component</param>
    /// <param name="w">Real part</param>
    public Quat3D(double x, double y, double z, double w)
        : this(new Vector3D(x, y, z), w)
    {
    }
    
    /// <remarks>
    /// See:
    /// http://www.euclideanspace.com/maths/geometry/rotations/conversions/angleToQuaternion/index.htm
    /// </remarks>
    [Pure]
    public static Quat3D FromAxisAngle(in AxisAngle v)
    {
        // A quaternion stores half the angle, so a rotation by pi gives sin(pi/2) = 1 and a scalar
        // part of 0.
        double sinHalf = Math.Sin(v.Angle * 0.5);
        double cosHalf = Math.Cos(v.Angle * 0.5);
        
        // The axis is expected to be unit length, otherwise the result is not a unit quaternion.
        var vectorPart  = v.Axis * sinHalf;
        double scalarPart = cosHalf;
        
        return new Quat3D(vectorPart, scalarPart);
    }

    /// <remarks>
    /// See: 
    /// http://www.euclideanspace.com/maths/geometry/rotations/conversions/quaternionToAngle/index.htm
    /// </remarks>
    [Pure]
    public AxisAngle ToAxisAngle()
    {
        // Normalizing first keeps W within [-1, 1] for Acos in most cases, and it makes the axis
        // divisor below meaningful.
        Quat3D q = Normalize();

        // |W| of 1 means no rotation, so any axis will do. Because 1 - W*W would be 0, this branch
        // also avoids dividing by zero.
        if (Math.Abs(q.W) >= 1.0)
        {
            return AxisAngle.Identity;
        }
        
        // The angle is 2*acos(W). For example, W = cos(pi/4) gives a rotation of pi/2.
        double scale = 2D * Math.Acos(q.W);
        // Dividing by sin(angle/2), which equals sqrt(1 - W*W), restores a unit axis.
        return AxisAngle.Create(q.V / Math.Sqrt(1.0 - q.W * q.W), scale);
    }

    /// <summary>
    /// Right Rodrigues vector representing a rotation by deformation of an artificial torque (see [1], [2]).
    /// </summary>
    /// <param name="v">3x1 in 3D rigid body optimization with x2 deg of freedom.</param>
    /// <remarks>
    /// <para>
    /// <a href="https://forum.unity.com/threads/calculate-unit-quaternion-from-vector3-axis-angle.1066826/"/>
    /// </para>
    /// <para>[1] https://temugeb.github.io/opencv/2021/03/02/rodrigues_rotation.html</para>
    /// <para>[2] https://en.wikipedia.org/wiki/Rodrigues%27_rotation_formula</para>
    /// </remarks>
    [Pure]
    public static Quat3D FromRodriguesVector(Vector3D v)
    {
        // The Rodrigues vector is split into a unit axis and its length as the angle before the
        // quaternion is built.
        AxisAngle unitV = AxisAngle.FromRodriguesVector(v);
        return FromAxisAngle(unitV);
    }
        
    [Pure]
    public Vector3D ToRodriguesVector()
    {
        return ToAxisAngle().ToRodriguesVector();
    }
    
    /// <remarks>
    /// <a href="https://d3cw3dd2w32x2b.cloudfront.net/wp-content/uploads/2015/01/matrix-to-quat.pdf"/>
    /// </remarks>
    [Pure]
    private static Quat3D FromRotationAxes(Vector3D xAxis, Vector3D yAxis, Vector3D zAxis)
    {
        var (m00, m01, m02) = xAxis.ToTuple();
        var (m10, m11, m12) = yAxis.ToTuple();
        var (m20, m21, m22) = zAxis.ToTuple();

        // Branches follow the sign of the diagonal so that t is always the largest of the four
        // candidate sums. This keeps the square root away from near-zero values and keeps
        // precision.
        if (m22 <= 0.0)
        {
            double diff11 = m11 - m00;
            double oneMinus22 = 1.0 - m22;
            if (diff11 <= 0.0)
            {
                // When m22 <= 0 and m00 >= m11, the X component dominates.
                double t = oneMinus22 - diff11;
                double s = 0.5 / Math.Sqrt(t);
                return new Quat3D(t * s, (m01 + m10) * s, (m02 + m20) * s, (m12 - m21) * s);
            }

            {
                // When m22 <= 0 and m11 > m00, the Y component dominates.
                double t = oneMinus22 + diff11;
                double s = 0.5 / Math.Sqrt(t);
                return new Quat3D((m01 + m10) * s, t * s, (m12 + m21) * s, (m20 - m02) * s);
            }
        }

        double sum11 = m11 + m00;
        double onePlus22 = 1.0 + m22;
        if (sum11 <= 0.0)
        {
            // When m22 > 0 and m00 + m11 <= 0, the Z component dominates.
            double t = onePlus22 - sum11;
            double s = 0.5 / Math.Sqrt(t);
            return new Quat3D((m02 + m20) * s, (m12 + m21) * s, t * s, (m01 - m10) * s);
        }

        {
            // The remaining case is a positive trace, where the W component dominates. For the
            // identity, t = 4, s = 0.25, and the result is (0,0,0,1).
            double t = onePlus22 + sum11;
            double s = 0.5 / Math.Sqrt(t);
            return new Quat3D((m12 - m21) * s, (m20 - m02) * s, (m01 - m10) * s, t * s);
        }
    }

    [Pure]
    public static Quat3D FromRotationMatrix(in RotationMat3D mat3)
    {
        // The columns are passed as the rows m0*, m1*, m2* of the formula. That sets which way the
        // rotation goes.
        return FromRotationAxes(mat3.Mat3.XCol, mat3.Mat3.YCol, mat3.Mat3.ZCol);
    }
   
    [Pure]
    public bool IsNormalized(double tolerance) => Math.Abs(SquaredLength - 1.0) <= tolerance;

    /// <summary>
    /// Dot product
    /// </summary>
    /// <param name="q"></param>
    /// <returns></returns>
    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public double Dot(in Quat3D q) => X * q.X + Y * q.Y + Z * q.Z + W * q.W;
    
    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Quat3D operator *(in Quat3D q, double s) => new (q.V * s, q.W * s);
    
    public bool AlmostEqual(Quat3D other, double eps)
    {
        // https://stackoverflow.com/a/20897037
        Quat3D nThis = Normalize();
        Quat3D nOther = other.Normalize();
        // q and -q are the same rotation, so the absolute value of the dot product is compared. A
        // value of 1 means identical.
        return Math.Abs(nThis.Dot(nOther)) >= 1.0 - eps;
    }
    
    public override string ToString() => $"[{V};W={W:0.###}]";
}
