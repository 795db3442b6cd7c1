using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
    /// <summary>
    /// Represents a 2x2 linear transformation matrix with indexing starting from 0.
    /// This matrix class is column-based - each vector represents a composition matrix column.
    /// Allows composition of transformations using expression <code>MatrixSecond * MatrixFirst * Vector</code>.
    /// </summary>
    [Serializable, DataContract(Name = "Mat2D", Namespace = "")]
    public readonly partial struct Mat2D : IApproxEquatable<Mat2D>, IEquatable<Mat2D>
    {
        /// <summary>
        /// Both columns are unit vectors, so the diagonal is 1 and the off-diagonal entries are 0.
        /// </summary>
        public static readonly Mat2D Identity = new Mat2D(Vector2D.UnitX, Vector2D.UnitY);
        /// <summary>
        /// All four coefficients are 0, so IsValid is false and Invert throws for this value.
        /// </summary>
        public static readonly Mat2D Zero = default;

        /// <summary>
        /// The X-column of the matrix.
        /// </summary>
        [DataMember(Name = "XCol", IsRequired = true)]
        public readonly Vector2D XCol;

        /// <summary>
        /// The Y-column of the matrix.
        /// </summary>
        [DataMember(Name = "YCol", IsRequired = true)]
        public readonly Vector2D YCol;

        #region Basic properties

        /// <summary>
        /// The first index is the row and the second the column, so M01 is the X component of the Y
        /// column. Example: FromCoeffs(1, 2, 3, 4) stores XCol (1, 3) and YCol (2, 4), so M01 is 2
        /// and M10 is 3.
        /// </summary>
        public double M00 => XCol.X;
        public double M01 => YCol.X;
        public double M10 => XCol.Y;
        public double M11 => YCol.Y;

        /// <summary>
        /// All four entries must be finite and the determinant must be nonzero. A 90 degree
        /// rotation has M00 == M11 == 0 but determinant 1, so it reports true here.
        /// </summary>
        public bool IsValid =>
            M00.IsFinite() && M01.IsFinite() && M10.IsFinite() && M11.IsFinite() && Determinant() != 0;

        #endregion

        #region Construction

        /// <summary>
        /// Composes a new instance of <see cref="Mat2D"/> from vectors representing the matrix columns.
        /// </summary>
        /// <param name="xCol">X-column.</param>
        /// <param name="yCol">Y-column.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Mat2D(Vector2D xCol, Vector2D yCol)
        {
            this.XCol = xCol;
            this.YCol = yCol;
        }

        /// <summary>
        /// Gets a matrix with specified coefficients.
        /// </summary>
        /// <param name="m2X2">A 2-D matrix with 2x2 dimensions. The first subscript represents the row, the second the column.</param>
        /// <returns>The matrix.</returns>
        [Pure]
        public static Mat2D FromArray2X2(double[,] m2X2)
        {
            // Larger arrays are accepted and only the top-left 2x2 block is read.
            if (m2X2.GetLength(0) < 2 || m2X2.GetLength(1) < 2)
                throw new ArgumentOutOfRangeException(nameof(m2X2), "Array must be at least 2x2.");

            // The array is indexed [row, col], so the values go to FromCoeffs in row order with no
            // reordering.
            return FromCoeffs(m2X2[0, 0], m2X2[0, 1], m2X2[1, 0], m2X2[1, 1]);
        }

        /// <summary>
        /// Gets a matrix with specified coefficients.
        /// </summary>
        /// <param name="m00">Position [0,0] in the matrix.</param>
        /// <param name="m01">Position [0,1] in the matrix.</param>
        /// <param name="m10">Position [1,0] in the matrix.</param>
        /// <param name="m11">Position [1,1] in the matrix.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Mat2D FromCoeffs(
            double m00, double m01,
            double m10, double m11)
        {
            // Coefficients come in row by row and are regrouped into columns, so (m00, m10)
            // becomes the X column.
            return new Mat2D(new Vector2D(m00, m10), new Vector2D(m01, m11));
        }

        /// <summary>
        /// Composes a <see cref="Mat2D"/> from given values. Values <paramref name="span"/> are assumed to represent a column-major matrix.
        /// </summary>
        /// <param name="span">Values.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat2D FromColSpan4(ReadOnlySpan<double> span)
        {
            // Items after the fourth are ignored. Example: {1, 2, 3, 4} gives XCol (1, 2) and YCol
            // (3, 4).
            if (span.Length < 4) throw new ArgumentException("At least 4 items needed.", nameof(span));
            return new Mat2D(new Vector2D(span[0], span[1]), new Vector2D(span[2], span[3]));
        }

        /// <summary>
        /// Composes a <see cref="Mat2D"/> from given values. Values <paramref name="span"/> are assumed to represent a row-major matrix.
        /// </summary>
        /// <param name="span">Values.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat2D FromRowSpan4(ReadOnlySpan<double> span)
        {
            // The same four values are read as columns and then transposed. So {1, 2, 3, 4} gives
            // rows (1, 2) and (3, 4).
            if (span.Length < 4) throw new ArgumentException("At least 4 items needed.", nameof(span));
            return FromColSpan4(span).Transpose();
        }

        /// <summary>
        /// Gets a symmetric matrix (M[0,1] == M[1,0]) with specified coefficients.
        /// </summary>
        /// <param name="m00">Position [0,0] in the matrix.</param>
        /// <param name="m0110">Positions [0,1] and [1,0] in the matrix.</param>
        /// <param name="m11">Position [1,1] in the matrix.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat2D Symmetric(double m00, double m0110, double m11)
        {
            return FromCoeffs(
                m00, m0110,
                m0110, m11);
        }

        /// <summary>
        /// Gets a symmetric matrix (M[0,1] == M[1,0]) with specified coefficients.
        /// </summary>
        /// <param name="m00">Position [0,0] in the matrix.</param>
        /// <param name="m11">Position [1,1] in the matrix.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat2D Diagonal(double m00, double m11)
        {
            return Symmetric(m00, 0.0, m11);
        }

        /// <summary>
        /// Gets a matrix for 2D axis scaling. M00 is the <paramref name="sx"/> coefficient and M11 is the <paramref name="sy"/> coefficient.
        /// </summary>
        /// <param name="sx">Scale along X axis. (Typically positive about 1).</param>
        /// <param name="sy">Scale along Y axis. (Typically positive about 1).</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat2D Scale(double sx, double sy)
        {
            return Diagonal(sx, sy);
        }

        /// <summary>
        /// Gets a matrix for a 2D axis shear.
        /// </summary>
        /// <param name="sxy">Lateral shear along Y in direction of X.</param>
        /// <param name="syx">Lateral shear along X in direction of Y.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat2D Shear(double sxy, double syx)
        {
            // The diagonal stays 1, so the determinant is 1 - sxy * syx. When sxy * syx == 1 the
            // shear is singular.
            return FromCoeffs(1, sxy, syx, 1);
        }

        /// <summary>
        /// Gets a matrix for a counter-clockwise 2D rotation (rotating X axis towards Y axis) around origin.
        /// The function uses trigonometry - may consider conversion to quaternion and SLERP.
        /// </summary>
        /// <remarks><paramref name="rotRad"/> moves X axis towards Y axis.</remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat2D RotationRad(double rotRad)
        {
            // Example: rotRad = π/2 gives XCol of about (0, 1), so the X axis is mapped onto the Y
            // axis.
            return FromCoeffs(
                Math.Cos(rotRad), -Math.Sin(rotRad),
                Math.Sin(rotRad), Math.Cos(rotRad));
        }

        /// <summary>
        /// Checks whether the matrix is a rotation. Allows error up to <paramref name="tolerance"/>.
        /// </summary>
        [Pure]
        public bool IsRotation(out bool isReflection, double tolerance)
        {
            // A tolerance of 0 asks for exact orthonormality; negative values are rejected.
            if (tolerance < 0)
                throw new ArgumentOutOfRangeException(nameof(tolerance));
            
            var determinant = Determinant();
            // isReflection is set before the early return, so it holds the determinant sign even
            // when the method returns false.
            isReflection = (determinant < 0);
            // An orthonormal matrix has |det| == 1. This cheap test runs before building AᵀA.
            if (Math.Abs(Math.Abs(determinant) - 1) > tolerance)
                return false;
            // AᵀA holds the dot products of the columns, so it equals Identity exactly when the
            // columns are unit length and perpendicular.
            var aTa = MulTransposed(true);
            
            return aTa.AlmostEqual(Identity, tolerance);
        }

        /// <summary>
        /// Checks whether the matrix is a rotation with determinant 1. Allows error up to <paramref name="tolerance"/>.
        /// </summary>
        public bool IsProperRotation(double tolerance = 1e-9) => IsRotation(out var isReflection, tolerance) && !isReflection;
        
        /// <summary>
        /// Computes matrix inverse by direct formula.
        /// </summary>
        [Pure]
        public Mat2D Invert()
        {
            var det = Determinant();
            // Only an exact zero is rejected. A nearly singular matrix still inverts, with very
            // large coefficients.
            if (det == 0) throw new InvalidOperationException("Matrix is singular.");
            
            var invDet = 1 / det;
            // The formula is adjugate / determinant. Example: Diagonal(2, 4) has det 8 and inverts
            // to Diagonal(0.5, 0.25).
            return FromCoeffs(
                M11 * invDet, -M01 * invDet,
                -M10 * invDet, M00 * invDet);
        }

        /// <summary>
        /// Transposes the matrix.
        /// </summary>
        [Pure]
        public Mat2D Transpose() => new(new(XCol.X, YCol.X), new(XCol.Y, YCol.Y));

        /// <summary>
        /// Gets this matrix multiplied by its transpose.
        /// </summary>
        /// <param name="aTa">True to multiply this matrix by its transpose. False to multiply the transpose by this matrix.</param>
        [Pure]
        public Mat2D MulTransposed(bool aTa)
        {
            // False gives A·Aᵀ (dot products of rows) and true gives AᵀA (dot products of
            // columns). Both are symmetric, so three values are enough.
            if (!aTa) return Symmetric(M00 * M00 + M01 * M01, M00 * M10 + M01 * M11, M10 * M10 + M11 * M11);
            else return Symmetric(M00 * M00 + M10 * M10, M00 * M01 + M10 * M11, M01 * M01 + M11 * M11);
        }

        /// <summary>
        /// Applies <paramref name="op"/> on each matrix element.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public Mat2D Apply(Func<double, double> op)
        {
            return new Mat2D(XCol.Apply(op), YCol.Apply(op));
        }

        /// <summary>
        /// Applies <see cref="Math.Log(double)"/> on each matrix element. Only positive semi-definite (symmetic) matrices supported.
        /// </summary>
        [Pure]
        public Mat2D LnPositiveDefinite() => ApplyUnaryOperationToSymmetricMatrix(Math.Log);
        
        /// <summary>
        /// Applies <see cref="Math.Sqrt(double)"/> on each matrix element. Only positive semi-definite (symmetic) matrices supported.
        /// </summary>
        [Pure]
        public Mat2D SqrtPositiveDefinite() => ApplyUnaryOperationToSymmetricMatrix(Math.Sqrt);
        
        /// <summary>
        /// Computes eigen result of a 2x2 positive semi-definite matrix (covariance matrix). Only symmetric matrices (<see cref="M01"/> == <see cref="M10"/>) are supported.
        /// </summary>
        [Pure]
        public EigenResult2D EigenSymmetric(bool unifyAndNormalize = true)
        {
            // Runs first because the eigenvalue formula below is only valid for a symmetric
            // matrix. It allows an off-diagonal mismatch of up to 1e-10.
            CheckSymmetric();

            // eigenvectors:  (x - λ)*(y - λ) - xy = 0            =>
            //                xy - xλ - yλ + λ² - xy = 0          =>
            //                λ² +  (-(x + y))λ = 0               =>
            // eigenvalues    λ1,2  = (x + y ± √((x + y)² - 4xy))/2
            var trace = Trace();
            var determinant = Determinant();
            // For a symmetric matrix the discriminant equals (M00 - M11)² + 4·M01², which is never
            // negative. Rounding can push it slightly below 0, and Sqrt would then return NaN.
            var root = Math.Sqrt(Math.Max(trace * trace - 4 * determinant, 0)); // expression under sqrt() with canceling rounding errors
            // root is never negative, so eigenValue1 is always >= eigenValue2. Example:
            // Diagonal(9, 1) gives trace 10, det 9 and root 8, so the eigenvalues are 9 and 1.
            var eigenValue1 = 0.5 * (trace + root);
            var eigenValue2 = 0.5 * (trace - root);

            // weird eigenvectors:
            // - the reason why this isn't eigenvector pair: https://www.wolframalpha.com/input/?i=%5B%5B9e-15,+0%5D,+%5B0,+1e-15%5D%5D
            // - this is much simpler:                       https://en.wikiversity.org/wiki/Eigenvectors_and_eigenvalues/Solution

            var diffV1 = eigenValue1 - M11;
            // Two candidate vectors come from the two rows of (A - λ1·I). The one with the larger
            // diagonal difference is used, which avoids a vector close to zero when one row
            // degenerates.
            var diffV1Abs = Math.Abs(diffV1);
            var diffV0 = eigenValue1 - M00;
            var diffV0Abs = Math.Abs(diffV0);
            // The average of M01 and M10 is used because CheckSymmetric lets them differ slightly.
            var nonDiagonalElementsMeanSigned = 0.5 * (M01 + M10);
            Vector2D eigenRelatedVector;

            // Off-diagonal values at or below 1e-10 are treated as a diagonal matrix.
            if (Math.Abs(nonDiagonalElementsMeanSigned) > 1e-10)
                eigenRelatedVector = diffV1Abs >= diffV0Abs ? new Vector2D(diffV1, nonDiagonalElementsMeanSigned) : new Vector2D(nonDiagonalElementsMeanSigned, diffV0);
            else // no rotation - the axes only stretched
            {
                // For a diagonal matrix the eigenvector of the larger eigenvalue is the axis with
                // the larger diagonal entry. A tie picks X.
                eigenRelatedVector = M00 >= M11 ? Vector2D.UnitX : Vector2D.UnitY;
            }

            // This raw vector is not unit length, and its sign depends on which candidate was
            // chosen.
            if (!unifyAndNormalize)
                return new(eigenValue1, eigenValue2, eigenRelatedVector);

            // Flipping the sign keeps it an eigenvector and makes the returned direction
            // deterministic.
            return new(eigenValue1, eigenValue2, UnifyEigenVectorDirectionToPositiveX(eigenRelatedVector).Get1Normalized());
        }

        private void CheckSymmetric()
        {
            if (Math.Abs(M01 - M10) > 1e-10)
                throw new InvalidOperationException($"Matrix is not symmetric: {this}");
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        private static Vector2D UnifyEigenVectorDirectionToPositiveX(Vector2D vec)
        {
            // Returns vec unchanged when X is 0 or NaN; only a strictly negative X is flipped.
            if (!(vec.X < 0)) return vec;

            return -vec;
        }

        /// <summary>
        /// Gets the trace of the matrix: the sum of the values along the diagonal.
        /// </summary>
        [Pure]
        public double Trace() => M00 + M11;

        /// <summary>
        /// Returns the determinant of the matrix: M00 * M11 - M01 * M10.
        /// </summary>
        [Pure]
        public double Determinant() => M00 * M11 - M01 * M10;
        
        /// <summary>
        /// Computes a ratio of width/height on the outline of the bounding box of the square [0x0, 1x1] mapped through this matrix.
        /// </summary>
        [Pure]
        public double GetAspectRatioOfBoundingBox()
        {
            // The unit square has corners (0,0), (1,0), (0,1) and (1,1). They map to 0, XCol, YCol
            // and XCol + YCol.
            var minX = MathUtilities.Min(0, M00, M01, M00 + M01);
            var maxX = MathUtilities.Max(0, M00, M01, M00 + M01);
            
            var minY = MathUtilities.Min(0, M10, M11, M10 + M11);
            var maxY = MathUtilities.Max(0, M10, M11, M10 + M11);

            var width = maxX - minX;
            var height = maxY - minY;

            // A zero height gives infinity or NaN, because double division does not throw.
            // Example: Scale(2, 1) gives width 2, height 1 and ratio 2.
            return width / height;
        }

        #endregion

        #region Operators

        /// <summary>
        /// Gets the negative of a matrix.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat2D operator -(in Mat2D m) => new(-m.XCol, -m.YCol);

        /// <summary>
        /// Adds two matrices component-wise.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat2D operator +(in Mat2D m, in Mat2D k) => new(m.XCol + k.XCol, m.YCol + k.YCol);

        /// <summary>
        /// Multiplies a matrix by a scalar.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat2D operator *(in Mat2D m, double s) => new(m.XCol * s, m.YCol * s);

        /// <summary>
        /// Multiplies a matrix by a vector. Multiplication order should be treated as <code>Matrix * aVector</code>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Vector2D operator *(in Mat2D m, Vector2D v) => m.XCol * v.X + m.YCol * v.Y;
        
        #endregion
        #region Equality
        
        /// <summary>
        /// This is an exact comparison. Results of arithmetic usually need AlmostEqual.
        /// </summary>
        public bool Equals(Mat2D other) => XCol.Equals(other.XCol) 
                                           && YCol.Equals(other.YCol);
        
        public override bool Equals(object? obj)
        {
            return obj is Mat2D other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Built only from the columns that Equals compares, so equal matrices always hash the
            // same.
            return (XCol.GetHashCode() * 397) ^ YCol.GetHashCode();
        }

        public static bool operator ==(in Mat2D left, in Mat2D right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(in Mat2D left, in Mat2D right)
        {
            return !left.Equals(right);
        }
        
        /// <inheritdoc cref="MathUtilities.AlmostEqual(double,double,double)"/>
        public bool AlmostEqual(Mat2D other, double eps) => XCol.AlmostEqual(other.XCol, eps) && YCol.AlmostEqual(other.YCol, eps);

        #endregion
        
        /// <summary>
        /// F3 rounds to three decimals, so different matrices can print alike. The output uses the
        /// current culture's number format.
        /// </summary>
        public override string ToString() => $"|{M00:F3} {M01:F3};{M10:F3} {M11:F3}|";
    }
}
