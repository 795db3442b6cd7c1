using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;

namespace GalriNor.Types.Geometry;

/// <summary>
/// Represents a point in 3-Dimensional Euclidian space, given as R, Phi and Z cylindrical parameters.
/// </summary>
[Serializable]
[DataContract(Name = nameof(PointCylindrical3D), Namespace = "")]
public readonly struct PointCylindrical3D : IApproxEquatable<PointCylindrical3D>
{
    /// <summary>
    /// Privenex-pivoted coordinate system rotation matrix.
    /// This transform ensures that the transformed vector has coordinates passed as X: depth (Z), Y: distance (-Y), and Z: height (X).
    /// </summary>
    public static readonly RotationMat3D PrivenexRot;

    /// <summary>
    /// Privenex-pivoted coordinate system transformation. This transform ensures that the transformed vector has coordinates passed as
    /// X: depth (Z), Y: distance (-Y), and Z: height (X).
    /// </summary>
    public static readonly RigidTransform3D PrivenexRigid;

    public static readonly PointCylindrical3D Zero;

    /// <summary>
    /// Polar coordinates of the point, ie., its 2D rectangular coordinates within the XY plane.
    /// </summary>
    [DataMember(Name = nameof(Polar), IsRequired = true)]
    public readonly PointPolar2D Polar;

    /// <summary>
    /// Z-axis coordinate of the point.
    /// </summary>
    [DataMember(Name = nameof(Z), IsRequired = true)]
    public readonly double Z;

    /// <summary>
    /// The R-axis coordinate of the point.
    /// </summary>
    public double R => Polar.R;

    /// <summary>
    /// The Phi coordinate of the point.
    /// </summary>
    public double Phi => Polar.Phi;

    static PointCylindrical3D()
    {
        // The columns map to X = Z, Y = -Y, Z = X, matching the depth, distance and height order
        // given in the summary above.
        var mat = new Mat3D(Vector3D.UnitZ, -Vector3D.UnitY, Vector3D.UnitX);
        PrivenexRot = RotationMat3D.FromMat3D(mat, true);
        // Zero translation: this is a pure rotation expressed as a rigid transform so that Map can
        // be used.
        PrivenexRigid = new RigidTransform3D(PrivenexRot, Vector3D.Zero);
    }

    public PointCylindrical3D(PointPolar2D polar, double z)
    {
        Polar = polar;
        Z = z;
    }

    public PointCylindrical3D(double r, double phi, double z) : this(new PointPolar2D(r, phi), z)
    {
    }

    public Point3D ToCartesian()
    {
        var pt2D = Polar.ToCartesian();
        return new Point3D(pt2D, Z);
    }

    public PointSpherical3D ToSpherical()
    {
        var r = Math.Sqrt((R * R) + (Z * Z));
        // Atan2(R, Z) measures the angle from the +Z axis; R is never negative, so theta lies in
        // [0, π].
        var theta = Math.Atan2(R, Z);
        var phi = Phi;

        return new PointSpherical3D(r, theta, phi);
    }

    public static PointCylindrical3D FromCartesian(Point3D pt)
    {
        var polar = PointPolar2D.FromCartesian(pt.ToPoint2DNoZ());
        return new PointCylindrical3D(polar, pt.Z);
    }

    public static PointCylindrical3D FromCartesianPrivenex(Point3D pt)
    {
        // Rotates into the privenex frame first, so the cylinder axis becomes the original X (height)
        // axis.
        var ptXYZ = PrivenexRigid.Map(pt);
        return FromCartesian(ptXYZ);
    }

    public bool AlmostEqual(PointCylindrical3D other, double eps = MathUtilities.Eps1EM6)
    {
        var equalPolarCoords = Polar.AlmostEqual(other.Polar, eps);
        // Z uses an absolute tolerance, while the polar part compares R and angle separately, so
        // eps has mixed units.
        var zEqual = Math.Abs(Z - other.Z) <= eps;
        return equalPolarCoords && zEqual;
    }

    public bool Equals(PointCylindrical3D other)
    {
        return Polar.Equals(other.Polar) && Z.Equals(other.Z);
    }

    public override bool Equals(object obj)
    {
        return obj is PointCylindrical3D other && Equals(other);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = Polar.GetHashCode();
            hashCode = (hashCode * 397) ^ Z.GetHashCode();
            return hashCode;
        }
    }

    public static bool operator ==(PointCylindrical3D left, PointCylindrical3D right) => left.Equals(right);

    public static bool operator !=(PointCylindrical3D left, PointCylindrical3D right) => !left.Equals(right);

    public override string ToString() => $"{Polar};z={Z:0.###}";
}
