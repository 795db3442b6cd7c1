/*
 * Immutable spherical point (radius R, inclination Theta from the Z axis, azimuth Phi) that
 * converts to Cartesian and cylindrical form and can be built from Cartesian. The constructor
 * keeps R non-negative. When the normalized inclination is negative, it mirrors Theta and turns
 * Phi by π, so the same direction is stored with a non-negative Theta.
 */
using System.Runtime.Serialization;
using GalriNor.Types.Utilities;

namespace GalriNor.Types.Geometry;

[Serializable]
[DataContract(Name = nameof(PointSpherical3D), Namespace = "")]
public readonly struct PointSpherical3D : IEquatable<PointSpherical3D>
{
    public static readonly PointSpherical3D Zero;

    /// <summary>
    /// The radius coordinate of the point, ie. its distance from the origin.
    /// </summary>
    [DataMember(Name = nameof(R), IsRequired = true)]
    public readonly double R;

    /// <summary>
    /// The inclination angle of the point, ie. the angle to the Z (height) axis.
    /// </summary>
    [DataMember(Name = nameof(Theta), IsRequired = true)]
    public readonly double Theta;

    /// <summary>
    /// The phi coordinate of the point, ie. the angle between the XY plane projection onto the X axis.
    /// </summary>
    [DataMember(Name = nameof(Phi), IsRequired = true)]
    public readonly double Phi;

    public PointSpherical3D(double r, double theta, double phi)
    {
        R = Math.Abs(r);
        theta = MathUtilities.NormalizeAngleRadToPi(theta);

        // Example: theta -π/4 with phi 0 becomes theta π/4 with phi π, the same direction reached
        // from the other side of the Z axis.
        if (theta < 0.0)
        {
            theta = Math.Abs(theta);
            phi += Math.PI;
        }

        Theta = theta;
        Phi = MathUtilities.NormalizeAngleRadToPi(phi);
    }

    public Point3D ToCartesian()
    {
        var theSin = Math.Sin(Theta);
        var x = R * theSin * Math.Cos(Phi);
        var y = R * theSin * Math.Sin(Phi);
        var z = R * Math.Cos(Theta);

        return new Point3D(x, y, z);
    }

    public PointCylindrical3D ToCylindrical()
    {
        // R sin Theta is the distance from the Z axis and R cos Theta is the height, while Phi
        // stays unchanged.
        var r = R * Math.Sin(Theta);
        var phi = Phi;
        var z = R * Math.Cos(Theta);

        return new PointCylindrical3D(r, phi, z);
    }

    public static PointSpherical3D FromCartesian(Point3D pt)
    {
        var r = Math.Sqrt(pt.X * pt.X + pt.Y * pt.Y + pt.Z * pt.Z);

        // Returning Zero at the origin avoids 0 / 0 in pt.Z / r, which would make Theta NaN.
        if (r == 0.0)
            return Zero;

        // Acos yields an angle in [0, π], measured from the positive Z axis.
        var theta = Math.Acos(pt.Z / r);
        var phi = Math.Atan2(pt.Y, pt.X);

        return new PointSpherical3D(r, theta, phi);
    }

    public bool Equals(PointSpherical3D other)
    {
        return R.Equals(other.R) && Theta.Equals(other.Theta) && Phi.Equals(other.Phi);
    }

    public override bool Equals(object obj)
    {
        return obj is PointSpherical3D other && Equals(other);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            return (R.GetHashCode() * 397) ^ Theta.GetHashCode() ^ Phi.GetHashCode();
        }
    }

    public static bool operator ==(PointSpherical3D left, PointSpherical3D right) => left.Equals(right);

    public static bool operator !=(PointSpherical3D left, PointSpherical3D right) => !left.Equals(right);

    public override string ToString() => $"r={R:0.###};θ={Theta:0.###};φ={Phi:0.###}";
}
