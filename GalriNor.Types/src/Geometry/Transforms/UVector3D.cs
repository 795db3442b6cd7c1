/*
 * Keeps a Vector3D normalized at creation: the From and Create factories pass input through
 * GetNormalizedVector, and the private constructor also serves the three axis constants. Dot
 * clamps its result so it can go straight into Math.Acos. AlmostEqual compares directions through
 * that clamped dot product, while Equals and the operators compare components exactly.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms;

/// <summary>
/// A normed Vector3D (all components in [-1; 1]).
/// </summary>
[Serializable]
[DataContract(Name = nameof(UVector3D), Namespace = "")]
public readonly struct UVector3D : 
    IApproxEquatable<UVector3D>, 
    IEquatable<UVector3D>
{
    public static readonly UVector3D UnitX = new UVector3D(new Vector3D(1.0, 0.0, 0.0));
    public static readonly UVector3D UnitY = new UVector3D(new Vector3D(0.0, 1.0, 0.0));
    public static readonly UVector3D UnitZ = new UVector3D(new Vector3D(0.0, 0.0, 1.0));

    [DataMember(Name = nameof(Vec3), IsRequired = true)]
    public readonly Vector3D Vec3;
    
    public double X => Vec3.X;
    public double Y => Vec3.Y;
    public double Z => Vec3.Z;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private UVector3D(Vector3D normalized1Vec) => Vec3 = normalized1Vec;

    [Pure]
    public static UVector3D From(Vector3D v3) => new UVector3D(v3.GetNormalizedVector());

    [Pure]
    public static UVector3D Create(double x, double y, double z) => From(new Vector3D(x, y, z));
    
    /// <summary>
    /// Dot product. 
    /// </summary>
    /// <param name="v"></param>
    /// <returns></returns>
    [Pure]
    public double Dot(UVector3D v)
    {
        // dot product of two vectors
        double dot = this.X * v.X + this.Y * v.Y + this.Z * v.Z;
		
        // Clamp to -1 and +1, which are the bounds of the acos function
        return Math.Max(-1.0, Math.Min(dot, 1.0));
    }
    
    /// <summary>
    /// Exact component comparison; double.Equals treats NaN as equal to NaN, keeping GetHashCode
    /// consistent with it.
    /// </summary>
    public bool Equals(UVector3D other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);
    public override bool Equals(object? obj) => obj is UVector3D other && Equals(other);

    public override int GetHashCode()
    {
        unchecked
        {
            int hashCode = X.GetHashCode();
            hashCode = (hashCode * 397) ^ Y.GetHashCode();
            return (hashCode * 397) ^ Z.GetHashCode();
        }
    }

    public static bool operator ==(UVector3D left, UVector3D right) => left.Equals(right);
    public static bool operator !=(UVector3D left, UVector3D right) => !left.Equals(right);

    [Pure]
    public bool AlmostEqual(UVector3D other, double eps = MathUtilities.Eps1EM6)
    {
        // True only for nearly the same direction; opposite vectors give −1 and fail. With eps
        // 1e-6 the dot product must exceed 1 − 1e-6, roughly an angle under 0.0014 rad.
        return Math.Abs(Dot(other) - 1.0) < eps;
    }
    
    public override string ToString() => $"Unit<{Vec3}>";
}
