using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
    public readonly partial struct Mat3D
    {
        /// <summary>
        /// Matrix product <c>m * k</c>: applying the result equals applying <paramref name="k"/> first.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat3D operator *(in Mat3D m, in Mat3D k) => new(m * k.XCol, m * k.YCol, m * k.ZCol);

        /// <summary>
        /// Maps a point as a vector: <c>M * pt</c>, no translation and no division.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public Point3D Map(Point3D pt) => (Point3D)(this * (Vector3D)pt);

        /// <summary>
        /// Checks whether the matrix is a rotation. Allows error up to <paramref name="tolerance"/>.
        /// </summary>
        [Pure]
        public bool IsRotation(out bool isReflection, double tolerance)
        {
            if (tolerance < 0)
                throw new ArgumentOutOfRangeException(nameof(tolerance));

            var determinant = Determinant();
            isReflection = determinant < 0;
            if (Math.Abs(Math.Abs(determinant) - 1) > tolerance)
                return false;

            return (Transpose() * this).AlmostEqual(Identity, tolerance);
        }
    }
}
