using System;
using System.ComponentModel;
using GalriNor.Types.ApproximateEquality;
using JetBrains.Annotations;

namespace GalriNor.Types
{
    [ImmutableObject(true)]
    public class ParametricPlane3D : IApproxEquatable<ParametricPlane3D>
    {
        /// <summary>
        /// Is1Normalized records that n already has unit length, which lets later calls skip
        /// renormalizing.
        /// </summary>
        private ParametricPlane3D(Point3D p0, Vector3D n, bool is1Normalized)
        {
            P0 = p0;
            Normal = n;
            Is1Normalized = is1Normalized;
        }

        /// <summary>
        ///     Creates with the specified points.
        /// </summary>
        /// <param name="p0">P0 is by definition a point on the plane itself.</param>
        /// <param name="n">N is a vector which is perpendicular to the plane.</param>
        public ParametricPlane3D(Point3D p0, Vector3D n)
            : this(p0, n, false)
        {
        }

        [PublicAPI]
        [Pure]
        public static ParametricPlane3D Create1Normalized(Point3D p0, Vector3D n)
        {
            return new ParametricPlane3D(p0, n.GetNormalizedVector(), true);
        }

        [PublicAPI]
        [Pure]
        public ParametricPlane3D As1Normalized()
        {
            // Returns this same instance when the plane is already normalized.
            return Is1Normalized ? this : new ParametricPlane3D(P0, Normal.GetNormalizedVector(), true);
        }

        [Pure]
        private static Vector3D GetNormal(Point3D p0, Point3D p1, Point3D p2)
        {
            var v0 = p1 - p0;
            var v1 = p2 - p0;
            // The normal follows the winding p0→p1→p2 by the right-hand rule. Its length equals
            // twice the triangle area.
            return v0.Cross(v1);
        }

        public Point3D P0 { get; }

        /// <summary>
        ///     Normal to plane.
        /// </summary>
        public Vector3D Normal { get; }

        public bool Is1Normalized { get; }

        [PublicAPI]
        [Pure]
        public static ParametricPlane3D CreateFromPoints(Point3D p0, Point3D p1, Point3D p2, bool normalize)
        {
            var n = GetNormal(p0, p1, p2);

            return !normalize ? new ParametricPlane3D(p0, n) : Create1Normalized(p0, n);
        }

        /// <summary>
        /// Special construction from three points.
        /// The result normal will be flipped if it would not agree with the preferred direction. 
        /// </summary>
        /// <param name="p0">P0</param>
        /// <param name="p1">P1</param>
        /// <param name="p2">P2</param>
        /// <param name="preferredDirection">
        /// If the plane is pretty much degenerate,
        /// the provided preferred direction will be used to fix the result.
        /// </param>
        /// <param name="aspectRatio"> Aspect ratio defined as
        /// (max. segment length) / (height from the oposing vertex to the longest segment).</param>
        [PublicAPI, Pure]
        public static ParametricPlane3D CreateFromPointsExt(
            Point3D p0, Point3D p1, Point3D p2, in Vector3D? preferredDirection, out double aspectRatio)
        {
            var n = GetNormal(p0, p1, p2);
            // Small areas are compared against float.Epsilon, not double.Epsilon.
            if (n.Length < float.Epsilon)
            {
                // The triangle is degenerate for our purposes.
                // We just use the preferred direction instead of computing the normal.
                n = preferredDirection ?? Vector3D.NormZ1;
            }

            // Here, the norm is at least nonzero. We may use it for calculation.
            var result = new ParametricPlane3D(PlaneIndexedTriangle.GetCentroid(p0, p1, p2), n);
            // The plane passes through the centroid, not through p0.
            aspectRatio = PlaneIndexedTriangle.GetAspectRatio(p0, p1, p2);

            // Orients the normal toward the preferred direction, or toward NormZ1 if none is
            // given. If the normal is perpendicular to that direction, the dot product is 0 and
            // the plane is flipped.
            return result.Normal.Dot(preferredDirection ?? Vector3D.NormZ1) > 0 ? result : result.GetFlipped();
        }

        [PublicAPI]
        [Pure]
        public ParametricPlane3D GetFlipped()
        {
            // Do not normalize here even if this plane is 1-normalized,
            // to save some processor time, because it is not required for
            // correctness and has no other side-effect.
            return new ParametricPlane3D(P0, -Normal, Is1Normalized);
        }

        [PublicAPI]
        [Pure]
        public NormalizedPlane3D ToNormalizedPlane3D()
        {
            var normal = Is1Normalized
                ? Normal
                : Normal.GetNormalizedVector();

            // The offset is computed from the unit normal. The NormalizedPlane3D constructor
            // normalizes whatever direction it is passed.
            var offset = -normal.Dot((Vector3D)P0);

            return new NormalizedPlane3D(Normal, offset);
        }

        [PublicAPI]
        [Pure]
        public Point3D GetIntersection(ParametricLine3D line3D, out double d)
        {
            if (line3D == null) throw new ArgumentNullException(nameof(line3D));

            var n = Normal;

            // A line parallel to the plane makes this zero, and then d and the returned point are
            // not finite.
            var denominator = line3D.L.Dot(n);
            // Parametric distance where the plane and the line intersect.
            d = (P0 - line3D.L0).Dot(n) / denominator;

            return line3D.GetPoint(d);
        }

        [PublicAPI]
        [Pure]
        public Point3D ProjectPoint(Point3D pt)
        {
            var normalized = Is1Normalized ? Normal : Normal.GetNormalizedVector();
            // Removes the normal component of pt − P0.
            return pt - normalized * (pt - P0).Dot(normalized);
        }

        [PublicAPI]
        [Pure]
        public double SignedDistanceTo(Point3D pt)
        {
            var normalized = Is1Normalized ? Normal : Normal.GetNormalizedVector();
            return normalized.Dot(pt - P0);
        }

        [PublicAPI]
        [Pure]
        public bool AlmostEqual(ParametricPlane3D other, double eps)
        {
            // Compares only directions, not lengths, so normals of different length but the same
            // direction are equal. Opposite normals are not equal.
            return P0.AlmostEqual(other.P0, eps) &&
                   Normal.GetNormalizedVector().AlmostEqual(other.Normal.GetNormalizedVector(), eps);
        }

        public override string ToString()
        {
            return $"P0={P0} N={Normal} Is1Normalized={Is1Normalized}";
        }
    }
}
