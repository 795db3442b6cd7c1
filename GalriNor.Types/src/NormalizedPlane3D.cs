/*
 * Holds a plane in the form Normal·x + Offset = 0 with a unit normal, so a signed distance is one
 * dot product plus the offset.
 */
using System.ComponentModel;
using JetBrains.Annotations;

namespace GalriNor.Types
{
    [ImmutableObject(true)]
    public class NormalizedPlane3D
    {
        public NormalizedPlane3D(Vector3D direction, double offset)
        {
            // Only the direction is normalized and offset is kept as given, so it matches the unit
            // normal only if the caller scaled it to that normal.
            Normal = direction.GetNormalizedVector();
            Offset = offset;
        }

        [PublicAPI]
        [Pure]
        public static NormalizedPlane3D CreateFromPoints(Point3D p0, Point3D p1, Point3D p2)
        {
            var v0 = p1 - p0;
            var v1 = p2 - p0;
            var normUnnormalized = v0.Cross(v1);

            var norm = normUnnormalized.GetNormalizedVector();
            // Chosen so that p0 gives zero: normal (0,0,1) and p0 (0,0,5) give offset -5, and the
            // point (0,0,7) then gets distance 2.
            var offset = -norm.Dot((Vector3D)p0);

            return new NormalizedPlane3D(norm, offset);
        }

        public Vector3D Normal { get; }
        public double Offset { get; }

        [PublicAPI]
        [Pure]
        public NormalizedPlane3D GetFlipped()
        {
            // Negating both terms keeps the same set of points and flips the sign of every
            // distance.
            return new NormalizedPlane3D(-Normal, -Offset);
        }

        [PublicAPI]
        [Pure]
        public ParametricPlane3D ToParametricPlane3D()
        {
            // For offset -5 and normal (0,0,1) this gives (0,0,5), the plane point closest to the
            // origin.
            var p = -Offset * Normal;
            return new ParametricPlane3D((Point3D)p, Normal);
        }

        [PublicAPI]
        [Pure]
        public double SignedDistanceTo(Point3D pt)
        {
            return Normal.Dot((Vector3D)pt) + Offset;
        }

        public override string ToString()
        {
            return $"Normal={Normal} Offset={Offset:0.###}";
        }
    }
}
