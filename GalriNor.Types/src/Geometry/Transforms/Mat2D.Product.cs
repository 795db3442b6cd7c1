using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
    public readonly partial struct Mat2D
    {
        /// <summary>
        /// Matrix product <c>m * k</c>: applying the result equals applying <paramref name="k"/> first.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat2D operator *(in Mat2D m, in Mat2D k) => new(m * k.XCol, m * k.YCol);

        /// <summary>
        /// Applies <paramref name="op"/> to the eigenvalues of the symmetric matrix and rebuilds it
        /// from its eigenvectors: <c>V * diag(op(λ1), op(λ2)) * Vᵀ</c>.
        /// </summary>
        [Pure]
        private Mat2D ApplyUnaryOperationToSymmetricMatrix(Func<double, double> op)
        {
            var eigen = EigenSymmetric();
            var (v1, v2) = (eigen.E1Vector, eigen.E2Vector);
            var (f1, f2) = (op(eigen.E1Value), op(eigen.E2Value));
            return Symmetric(
                f1 * v1.X * v1.X + f2 * v2.X * v2.X,
                f1 * v1.X * v1.Y + f2 * v2.X * v2.Y,
                f1 * v1.Y * v1.Y + f2 * v2.Y * v2.Y);
        }
    }
}
