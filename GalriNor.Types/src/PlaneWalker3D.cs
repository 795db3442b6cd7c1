using System.ComponentModel;

namespace GalriNor.Types
{
    /// <summary>
    /// Defines an plane in three dimensional space and provides methods for
    /// uniform movement along the plane surface. Also, supports conversion
    /// between the two coordinate systems.
    /// </summary>
    [ImmutableObject(true)]
    public partial class PlaneWalker3D
    {
        private readonly Point3D _p0;
        private readonly Vector3D _u1;
        private readonly Vector3D _v1;
        private readonly Vector3D _n1;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaneWalker3D"/> class.
        /// </summary>
        /// <param name="p0">The start point in three dimensional space.</param>
        /// <param name="n">The normal vector which defines the plane.</param>
        public PlaneWalker3D(in Point3D p0, in Vector3D n)
        {
            _p0 = p0;

            (var u, var v) = CreateLocalBasis(n);

            // Each basis vector is normalised so a step of one in u or v moves one unit in space.
            _u1 = u.GetNormalizedVector();
            _v1 = v.GetNormalizedVector();
            _n1 = n.GetNormalizedVector();
        }

        internal static (Vector3D U, Vector3D V) CreateLocalBasis(in Vector3D n)
        {
            // Calculate an orthogonal base {u, v} on the plane.
            Vector3D u = n.GetOrthogonal();
            // The cross product of n with a vector orthogonal to it is orthogonal to both, giving
            // the second in-plane axis.
            Vector3D v = n.Cross(u);
            return (u, v);
        }

        /// <summary>
        /// Gets the point in three dimensional space corresponding to
        /// a point on the plane.
        /// </summary>
        public Point3D GetPoint(double u, double v)
        {
            // Plane coordinates (0, 0) map to P0, and the result is a linear combination of the
            // unit axes.
            return P0 + u * U1 + v * V1;
        }

        public override string ToString()
        {
            return string.Format("P0={0} N1={1}", P0, N1);
        }
    }
}
