/*
 * Represents a plane by a point P0 and a normal that may or may not be unit length. Is1Normalized
 * records whether the normal was normalized at construction, so methods that need a unit normal
 * can skip renormalizing. Factories build the plane from three points through a cross product.
 * CreateFromPointsExt also handles degenerate triangles, places P0 at the centroid, reports an
 * aspect ratio and orients the normal. Further methods convert to NormalizedPlane3D, intersect a
 * line, project points, measure signed distance and compare planes approximately.
 */
using System;
using System.ComponentModel;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.PolygonArea;
#pragma warning disable 1591 // Missing XML Documentation on members

namespace GalriNor.Types.Geometry.Planes
{
    [ImmutableObject(true)]
    public class ParametricPlane3D : IApproxEquatable<ParametricPlane3D>
    {
        /// <summary>
        /// XY plane through the origin and parallel to the X and Y axes of a 3D right handed Cartesian coordinate system X, Y, Z.
        /// </summary>
        public static ParametricPlane3D PlaneXy { get; } = new ParametricPlane3D(Point3D.Zero, Vector3D.UnitZ);

        public Point3D P0 { get; }

        public Vector3D Normal { get; }

        /// <summary>
        /// This is true only for planes created through Create1Normalized, As1Normalized or the
        /// private constructor. The public constructor always sets false, even for a unit normal
        /// such as the one in PlaneXy.
        /// </summary>
        public bool Is1Normalized { get; }

        private ParametricPlane3D(Point3D p0, Vector3D n, bool is1Normalized)
        {
            P0 = p0;
            Normal = n;
            Is1Normalized = is1Normalized;
        }

        /// <summary>
        /// <para>http://mathworld.wolfram.com/Plane.html</para>
        /// </summary>
        public ParametricPlane3D(Point3D p0, Vector3D n) : this(p0, n, false)
        {

        }

        /// <summary>
        /// <para>http://mathworld.wolfram.com/Plane.html</para>
        /// </summary>
        public static ParametricPlane3D Create1Normalized(Point3D p0, Vector3D n)
            => new ParametricPlane3D(p0, n.GetNormalizedVector(), true);

        /// <summary>
        /// If it needs normalization, use this method to return a 1-normalized version.
        /// Otherwise, itself.
        /// </summary>
        public ParametricPlane3D As1Normalized()
        {
            // Returning the same instance is possible because the type is immutable.
            return Is1Normalized ? this : new ParametricPlane3D(P0, Normal.GetNormalizedVector(), true);
        }

        private static Vector3D GetNormal(Point3D p0, Point3D p1, Point3D p2)
        {
            Vector3D v1 = p1 - p0;
            Vector3D v2 = p2 - p0;
            // The result is not normalized. Its length is twice the triangle's area and its
            // direction follows p0, p1, p2 by the right-hand rule.
            return v1.Cross(v2);
        }

        /// <summary>
        /// <para>http://mathworld.wolfram.com/Plane.html</para>
        /// </summary>
        public static ParametricPlane3D CreateFromPoints(Point3D p0, Point3D p1, Point3D p2, bool normalize)
        {
            Vector3D n = GetNormal(p0, p1, p2);
            return normalize ? Create1Normalized(p0, n) : new ParametricPlane3D(p0, n);
        }

        /// <summary>
        /// <para>http://mathworld.wolfram.com/Plane.html</para>
        /// </summary>
        public static ParametricPlane3D CreateFromPointsExt(Point3D p0, Point3D p1, Point3D p2, Vector3D? preferredDirection, out double aspectRatio)
        {
            Vector3D n = GetNormal(p0, p1, p2);

            // Collinear or coincident points give a near-zero cross product, so the preferred
            // direction, or +Z, is used instead and a plane is still produced.
            if (n.Length < float.Epsilon)
                n = preferredDirection ?? Vector3D.UnitZ;

            // P0 is the triangle's centroid, not p0. The returned plane is flipped unless its
            // normal has a positive dot product with the preferred direction, or +Z, so a
            // perpendicular normal is also flipped.
            var plane = new ParametricPlane3D(
                PlaneIndexedTriangle.GetCentroid(p0, p1, p2),
                n);

            aspectRatio = PlaneIndexedTriangle.GetAspectRatio(p0, p1, p2);

            // Normal should be in the same direction as the provided, otherwise flip it.
            return n.Dot(preferredDirection ?? Vector3D.UnitZ) > 0
                ? plane
                : plane.GetFlipped();
        }

        /// <summary>
        /// Negating the normal keeps its length, so the flag stays valid.
        /// </summary>
        public ParametricPlane3D GetFlipped() => new ParametricPlane3D(P0, -Normal, Is1Normalized);

        public NormalizedPlane3D ToNormalizedPlane3D()
        {
            Vector3D n = Is1Normalized ? Normal : Normal.GetNormalizedVector();
            double offset = -n.Dot((Vector3D)P0);
            // The offset uses the unit normal, so n·P0 + offset = 0. The NormalizedPlane3D
            // constructor normalizes Normal itself.
            return new NormalizedPlane3D(Normal, offset);
        }

        /// <summary>
        /// <para>http://softsurfer.com/Archive/algorithm_0104/algorithm_0104B.htm#Line%20with%20Plane%20Intersection</para>
        /// </summary>
        public Point3D GetIntersection(ParametricLine3D line3D, out double d)
        {
            if (line3D == null)
                throw new ArgumentNullException(nameof(line3D));

            // The scale of the normal cancels in the ratio, so a non-unit normal works. A line
            // parallel to the plane gives a zero denominator. For the plane z = 2 and a line from
            // the origin along (0, 0, 1), d = 2 and that value is passed to GetPoint.
            double denominator = line3D.L.Dot(Normal);
            d = (P0 - line3D.L0).Dot(Normal) / denominator;

            return line3D.GetPoint(d);
        }

        /// <summary>
        /// <para>Orhogonal perspective projection.</para>
        /// <para>http://en.wikipedia.org/wiki/Scalar_projection#Scalar_projection</para>
        /// </summary>
        public Point3D ProjectPoint(Point3D pt)
        {
            Vector3D n = Is1Normalized ? Normal : Normal.GetNormalizedVector();
            // This removes the component of pt - P0 along the unit normal; for the plane z = 0 and
            // pt (1, 2, 5), the result is (1, 2, 0).
            return pt - n * ((pt - P0).Dot(n));
        }

        /// <summary>
        /// The value is positive on the side the normal points to.
        /// </summary>
        public double SignedDistanceTo(Point3D pt) => (Is1Normalized ? Normal : Normal.GetNormalizedVector()).Dot(pt - P0);

        /// <summary>
        /// The normals are compared after normalization, so normals of different length compare
        /// equal while flipped normals do not. P0 must also match, so two descriptions of one plane
        /// with different points are unequal. A zero-length normal makes GetNormalizedVector throw.
        /// </summary>
        public bool AlmostEqual(ParametricPlane3D other, double eps)
            => P0.AlmostEqual(other.P0, eps) && Normal.GetNormalizedVector().AlmostEqual(other.Normal.GetNormalizedVector(), eps);

        public override string ToString() => $"P0={P0} N={Normal} Is1Normalized={Is1Normalized}";
    }
}
