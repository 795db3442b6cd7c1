/*
 * Immutable polar point whose constructor keeps R non-negative and passes Phi through
 * MathUtilities.NormalizeAngleRadToPi. FromCartesian and ToCartesian convert between this form and
 * Point2D. AlmostEqual checks radius and angle separately, letting the angle wrap around.
 */
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Utilities;

namespace GalriNor.Types.Geometry;

/// <summary>
/// Represents a point in 2-Dimensional space, given as R and Phi polar parameters.
/// </summary>
[Serializable]
[DataContract(Name = nameof(PointPolar2D), Namespace = "")]
public readonly struct PointPolar2D : IApproxEquatable<PointPolar2D>
{
    public static readonly PointPolar2D Zero;

    /// <summary>
    /// R coordinate of the point.
    /// </summary>
    [DataMember(Name = nameof(R), IsRequired = true)]
    public readonly double R;

    /// <summary>
    /// Phi coordinate of the point
    /// </summary>
    [DataMember(Name = nameof(Phi), IsRequired = true)]
    public readonly double Phi;

    public PointPolar2D(double r, double phi)
    {
        // R is never negative because only the magnitude of r is kept.
        R = Math.Abs(r);
        Phi = MathUtilities.NormalizeAngleRadToPi(phi);
    }

    public Point2D ToCartesian()
    {
        var x = R * Math.Cos(Phi);
        var y = R * Math.Sin(Phi);

        return new Point2D(x, y);
    }

    public static PointPolar2D FromCartesian(Point2D pt)
    {
        var r = Math.Sqrt((pt.X * pt.X) + (pt.Y * pt.Y));

        // At the origin this returns the default Zero, with R and Phi both 0, instead of an angle
        // taken from Atan2 on a zero vector.
        if (r == 0.0)
            return Zero;

        var phi = Math.Atan2(pt.Y, pt.X);
        return new PointPolar2D(r, phi);
    }

    public bool AlmostEqual(PointPolar2D other, double eps = MathUtilities.Eps1EM6)
    {
        if (Math.Abs(R - other.R) > eps)
            return false;

        // Angles on either side of the ±π seam are close even though their raw difference is near
        // 2π. For Phi 3.1 and -3.1, the raw 6.2 exceeds π, so the distance becomes 2π - 6.2 ≈
        // 0.083.
        var phiDist = Math.Abs(Phi - other.Phi);
        if (phiDist > Math.PI)
            phiDist = (2.0 * Math.PI) - phiDist;

        return phiDist <= eps;
    }

    public bool Equals(PointPolar2D other)
    {
        return R.Equals(other.R) && Phi.Equals(other.Phi);
    }

    public override bool Equals(object obj)
    {
        return obj is PointPolar2D other && Equals(other);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            return (R.GetHashCode() * 397) ^ Phi.GetHashCode();
        }
    }

    public static bool operator ==(PointPolar2D left, PointPolar2D right) => left.Equals(right);

    public static bool operator !=(PointPolar2D left, PointPolar2D right) => !left.Equals(right);

    public override string ToString() => $"r={R:0.###};φ={Phi:0.###}";
}
