/*
 * Describes a 3D line as point L0 and an unnormalized vector L, where GetPoint(d) returns L0 + d *
 * L.
 */
using System.ComponentModel;
using JetBrains.Annotations;

namespace GalriNor.Types
{
    [ImmutableObject(true)]
    public class ParametricLine3D
    {
        public Point3D L0 { get; }
        public Vector3D L { get; }

        public ParametricLine3D(Point3D l0, Vector3D l)
        {
            L0 = l0;
            L = l;
        }

        [PublicAPI]
        [Pure]
        public static ParametricLine3D CreateFromPoints(Point3D l0, Point3D l1)
        {
            // Because d = l1 - l0, GetPoint(1) gives l1 and ToLine3D() with its default gives back
            // the segment from l0 to l1.
            var d = l1 - l0;
            return new ParametricLine3D(l0, d);
        }


        [PublicAPI]
        [Pure]
        public Point3D GetPoint(double d)
        {
            return L0 + d * L;
        }

        /// <param name="d">If zero, the result will be the same as <see cref="L0"/>.</param>
        [PublicAPI]
        [Pure]
        public Line3D ToLine3D(double d = 1)
        {
            // With L0 (1,0,0), L (2,0,0) and d = 0.5 the result runs from (1,0,0) to (2,0,0).
            return new Line3D(L0, GetPoint(d));
        }

        public override string ToString()
        {
            return $"L0={L0} L={L}";
        }
    }
}
