/*
 * Represents a plane by a unit normal n and an offset d with n·p + d = 0, so SignedDistanceTo is a
 * single dot product with no division. The constructor normalizes any direction it is given, so
 * Normal is unit length whichever factory is used. GetFlipped negates both parts, which keeps the
 * plane but reverses the sign of distances. ToParametricPlane3D uses -d·n as its point, the point
 * of the plane closest to the origin.
 */
using System.ComponentModel;
using GalriNor.Types.Geometry.Transforms;
using JetBrains.Annotations;
#pragma warning disable 1591 // Missing XML Documentation on members

namespace GalriNor.Types.Geometry.Planes
{
    /// <summary>
    /// <para>https://en.wikipedia.org/wiki/Normal_(geometry)#In_three_dimensions</para>
    /// https://en.wikipedia.org/wiki/Line%E2%80%93plane_intersection
    /// </summary>
    [ImmutableObject(true)]
    public class NormalizedPlane3D
    {
        public Vector3D Normal { get; }

        public double Offset { get; }

        public NormalizedPlane3D(Vector3D direction, double offset)
        {
            // GetNormalizedVector throws ArgumentException when the direction is shorter than
            // float.Epsilon.
            Normal = direction.GetNormalizedVector();
            Offset = offset;
        }

        /// <summary>
        /// <para>http://mathworld.wolfram.com/Plane.html</para>
        /// </summary>
        [Pure]
        public static NormalizedPlane3D CreateFromPoints(Point3D p0, Point3D p1, Point3D p2)
        {
            Vector3D v1 = p1 - p0;
            Vector3D v2 = p2 - p0;
            Vector3D n = v1.Cross(v2);
            Vector3D n1 = n.GetNormalizedVector();

            // The offset makes p0 satisfy n1·p0 + offset = 0. Collinear or coincident points give
            // a zero cross product, so normalization throws.
            double offset = -n1.Dot((Vector3D)p0);
            return new NormalizedPlane3D(n1, offset);
        }

        [Pure]
        public NormalizedPlane3D GetFlipped() => new NormalizedPlane3D(-Normal, -Offset);

        [Pure]
        public ParametricPlane3D ToParametricPlane3D() => new ParametricPlane3D((Point3D)(-Offset * Normal), Normal);

        [Pure]
        public double SignedDistanceTo(Point3D pt) => Normal.Dot((Vector3D)pt) + Offset;

        public override string ToString() => $"Normal={Normal} Offset={Offset:0.###}";
    }
}
