using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
    /// <summary>
    /// Represents a 3x3 linear transformation matrix.
    /// This matrix class is column-based - each vector represents a composition matrix column.
    /// Allows composition of transformations using expression <code>MatrixSecond * MatrixFirst * Vector</code>.
    /// </summary>
    [Serializable, DataContract(Name = "Mat3D", Namespace = "")]
    public readonly partial struct Mat3D : IApproxEquatable<Mat3D>, IEquatable<Mat3D>
    {
        /// <summary>
        /// Diagonal entries are 1 and all other entries are 0. Mat3D.Identity is also the base of
        /// PerspectiveTransform2D.Identity.
        /// </summary>
        public static readonly Mat3D Identity = new(Vector3D.UnitX, Vector3D.UnitY, Vector3D.UnitZ);
        public static readonly Mat3D Zero = default;
        
        /// <summary>
        /// The X-column of the matrix.
        /// </summary>
        [DataMember(Name = "XCol", IsRequired = true)] public readonly Vector3D XCol;
        /// <summary>
        /// The Y-column of the matrix.
        /// </summary>
        [DataMember(Name = "YCol", IsRequired = true)] public readonly Vector3D YCol;
        /// <summary>
        /// The Z-column of the matrix.
        /// </summary>
        [DataMember(Name = "ZCol", IsRequired = true)] public readonly Vector3D ZCol;

        #region Basic properties

        /// <summary>
        /// The first index is the row and the second the column. M02 is the X component of the Z
        /// column, which holds the translation in PerspectiveTransform2D.
        /// </summary>
        public double M00 => XCol.X; public double M01 => YCol.X; public double M02 => ZCol.X;
        public double M10 => XCol.Y; public double M11 => YCol.Y; public double M12 => ZCol.Y;
        public double M20 => XCol.Z; public double M21 => YCol.Z; public double M22 => ZCol.Z;
        
        /// <summary>
        /// The X-row of the matrix.
        /// </summary>
        public Vector3D XRow => new(M00, M01, M02);
        /// <summary>
        /// The Y-row of the matrix.
        /// </summary>
        public Vector3D YRow => new(M10, M11, M12);
        /// <summary>
        /// The Z-row of the matrix.
        /// </summary>
        public Vector3D ZRow => new(M20, M21, M22);
        
        /// <summary>
        /// All nine entries must be finite and the determinant must be nonzero. A pure 90 degree
        /// rotation about Z reports true.
        /// </summary>
        public bool IsValid =>
            XCol.IsValid && YCol.IsValid && ZCol.IsValid && Determinant() != 0;

        #endregion
        #region Construction

        /// <summary>
        /// Composes a new instance of <see cref="Mat3D"/> from vectors representing the matrix columns.
        /// </summary>
        /// <param name="xCol">X-column.</param>
        /// <param name="yCol">Y-column.</param>
        /// <param name="zCol">Z-column.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Mat3D(Vector3D xCol, Vector3D yCol, Vector3D zCol) => (XCol, YCol, ZCol) = (xCol, yCol, zCol);

        /// <summary>
        /// Gets a matrix with specified coefficients.
        /// </summary>
        /// <param name="m00">Position [0,0] in the matrix.</param>
        /// <param name="m01">Position [0,1] in the matrix.</param>
        /// <param name="m02">Position [0,2] in the matrix.</param>
        /// <param name="m10">Position [1,0] in the matrix.</param>
        /// <param name="m11">Position [1,1] in the matrix.</param>
        /// <param name="m12">Position [1,2] in the matrix.</param>
        /// <param name="m20">Position [2,0] in the matrix.</param>
        /// <param name="m21">Position [2,1] in the matrix.</param>
        /// <param name="m22">Position [2,2] in the matrix.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Mat3D FromCoeffs(
            double m00, double m01, double m02,
            double m10, double m11, double m12,
            double m20, double m21, double m22)
        {
            // Row-ordered arguments are regrouped into columns; the first column is (m00, m10,
            // m20).
            return new Mat3D(
                new Vector3D(m00, m10, m20),
                new Vector3D(m01, m11, m21),
                new Vector3D(m02, m12, m22));
        }

        /// <summary>
        /// Composes a <see cref="Mat3D"/> from given values. Values <paramref name="span"/> are assumed to represent a column-major matrix.
        /// </summary>
        /// <param name="span">Values.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat3D FromColSpan9(ReadOnlySpan<double> span)
        {
            // Items after the ninth are ignored. Each group of three consecutive values forms one
            // column.
            if (span.Length < 9) throw new ArgumentException("At least 9 items needed.", nameof(span));
            return new Mat3D(new Vector3D(span[0], span[1], span[2]),
                             new Vector3D(span[3], span[4], span[5]),
                             new Vector3D(span[6], span[7], span[8]));
        }
        
        /// <summary>
        /// Composes a <see cref="Mat3D"/> from given values. Values <paramref name="span"/> are assumed to represent a row-major matrix.
        /// </summary>
        /// <param name="span">Values.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat3D FromRowSpan9(ReadOnlySpan<double> span)
        {
            // The values are read as columns and then transposed, so span[0..2] ends up as the
            // first row.
            if (span.Length < 9) throw new ArgumentException("At least 9 items needed.", nameof(span));
            return FromColSpan9(span).Transpose();
        }

        /// <summary>
        /// Gets a matrix with specified coefficients.
        /// </summary>
        /// <param name="m3X3">A 2-D matrix with 3x3 dimensions. The first subscript represents the row, the second the column.</param>
        /// <returns>The matrix.</returns>
        [Pure]
        public static Mat3D FromArray3X3(double[,] m3X3)
        {
            // Larger arrays are accepted and only the top-left 3x3 block is read.
            if (m3X3.GetLength(0) < 3 || m3X3.GetLength(1) < 3)
                throw new ArgumentOutOfRangeException(nameof(m3X3), "Array must be at least 3x3.");

            return FromCoeffs(
                m3X3[0, 0], m3X3[0, 1], m3X3[0, 2],
                m3X3[1, 0], m3X3[1, 1], m3X3[1, 2],
                m3X3[2, 0], m3X3[2, 1], m3X3[2, 2]);
        }

        /// <summary>
        /// Gets a diagonal matrix with specified coefficients.
        /// </summary>
        /// <param name="m00">Position [0,0] in the matrix.</param>
        /// <param name="m11">Position [1,1] in the matrix.</param>
        /// <param name="m22">Position [2,2] in the matrix.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat3D Diagonal(double m00, double m11, double m22)
        {
            return new Mat3D(new Vector3D(m00, 0, 0), new Vector3D(0, m11, 0), new Vector3D(0, 0, m22));
        }

        /// <summary>
        /// Gets a matrix for 3D axis scaling. M00 is the <paramref name="m00"/> coefficient, M11 is the <paramref name="m11"/> coefficient and M22 is the <paramref name="m22"/> coefficient.
        /// </summary>
        /// <param name="m00">Scale factor along X axis.</param>
        /// <param name="m11">Scale factor along Y axis.</param>
        /// <param name="m22">Scale factor along Z axis.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat3D Scale(double m00, double m11, double m22)
        {
            return Diagonal(m00, m11, m22);
        }

        /// <summary>
        /// Gets a matrix for a counter-clockwise 3D rotation.
        /// The function uses trigonometry - may consider conversion to quaternion and SLERP.
        /// </summary>
        [Pure]
        public static Mat3D RotationRad(Axis3D axis, double rotRad)
        {
            var sr = Math.Sin(rotRad);
            var cr = Math.Cos(rotRad);

            // Angles are counterclockwise when looking down the axis. About Y, X goes toward -Z:
            // rotRad = π/2 maps UnitX to (0, 0, -1). About Z, π/2 maps UnitX to UnitY.
            return axis switch
            {
                Axis3D.X => new Mat3D(Vector3D.UnitX, new Vector3D(0, cr, sr), new Vector3D(0, -sr, cr)),
                Axis3D.Y => new Mat3D(new Vector3D(cr, 0, -sr), Vector3D.UnitY, new Vector3D(sr, 0, cr)),
                Axis3D.Z => new Mat3D(new Vector3D(cr, sr, 0), new Vector3D(-sr, cr, 0), Vector3D.UnitZ),
                _ => throw new ArgumentOutOfRangeException(nameof(axis), axis, null)
            };
        }

        /// <summary>
        /// Converts this instance of <see cref="Mat3D"/> to a <see cref="RotationMat3D"/>.
        /// Expects this matrix to be a rotation matrix. Set <paramref name="checkOrthogonality"/> to false to avoid checking if this matrix is a rotation matrix.
        /// </summary>
        [Pure]
        public RotationMat3D ToRotationMat3D(bool checkOrthogonality) => RotationMat3D.FromMat3D(this, checkOrthogonality);
        
        /// <summary>
        /// Converts the matrix to a 2D array, allowing indexing using <code>array[row, col]</code>.
        /// </summary>
        [Pure]
        public double[,] ToArray3X3() => new double[,]
        {
            { M00, M01, M02 },
            { M10, M11, M12 },
            { M20, M21, M22 },
        };
        
        /// <summary>
        /// Checks whether the matrix is a rotation with determinant 1. Allows error up to <paramref name="tolerance"/>.
        /// </summary>
        public bool IsProperRotation(double tolerance = 1e-9) => IsRotation(out var isReflection, tolerance) && !isReflection;
        
        /// <summary>
        /// Transposes the matrix.
        /// </summary>
        [Pure]
        public Mat3D Transpose() => new(new(XCol.X, YCol.X, ZCol.X),
                                        new(XCol.Y, YCol.Y, ZCol.Y),
                                        new(XCol.Z, YCol.Z, ZCol.Z));

        /// <summary>
        /// Gets the trace of the matrix: the sum of the values along the diagonal.
        /// </summary>
        [Pure]
        public double Trace() => M00 + M11 + M22;

        /// <summary>
        /// Returns the determinant of the matrix: c.Dot(a.Cross(b)).
        /// </summary>
        [Pure]
        public double Determinant() => ZCol.Dot(XCol.Cross(YCol));

        /// <summary>
        /// Computes matrix inverse by direct formula.
        /// </summary>
        [Pure]
        public Mat3D Invert()
        {
            // Each row of the inverse is the cross product of the other two columns divided by the
            // determinant.
            var cols12Cross = YCol.Cross(ZCol);
            var cols20Cross = ZCol.Cross(XCol);
            var cols01Cross = XCol.Cross(YCol);

            // This is the triple product ZCol · (XCol × YCol), the same value Determinant returns.
            var cols02CrossY1 = ZCol.Dot(cols01Cross);

            // Only an exact zero is rejected. A nearly singular matrix gives very large
            // coefficients.
            if (cols02CrossY1 == 0)
                throw new InvalidOperationException("Matrix is singular.");
            
            var invCols02CrossY1 = Vector3D.Splat(1 / cols02CrossY1);

            // The cross products are stored as columns here, but they belong in the rows of the
            // inverse, so the result is transposed.
            var rowMajor = new Mat3D(cols12Cross * invCols02CrossY1, cols20Cross * invCols02CrossY1, cols01Cross * invCols02CrossY1);

            return rowMajor.Transpose();
        }

        /// <summary>
        /// The point is lifted to homogeneous form with w = 1 before mapping.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public Point3D MapHomogeneous(Point2D pt) => Map(pt.ToPoint3D(1d));
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public Point2D Map(Point2D pt)
        {
            var pt3D = MapHomogeneous(pt);
            // A zero Z means the point maps to infinity under a perspective matrix and has no 2D
            // image.
            if (pt3D.Z == 0)
                throw new InvalidOperationException("Computed point is degenerate.");
            
            // Example: a mapped point (4, 6, 2) gives the 2D point (2, 3).
            var divisor = 1 / pt3D.Z;
            return new(pt3D.X * divisor, pt3D.Y * divisor);
        }
        

        #endregion
        #region Operators

        /// <summary>
        /// Multiplies a matrix by a scalar,
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat3D operator *(in Mat3D m, double s) => new(m.XCol * s, m.YCol * s, m.ZCol * s);
        
        /// <summary>
        /// Multiplies a matrix by a vector. Multiplication order should be treated as <code>Matrix * aVector</code>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Vector3D operator *(in Mat3D m, Vector3D v) => m.XCol * v.X + m.YCol * v.Y + m.ZCol * v.Z;

        /// <summary>
        /// Adds two matrices component-wise.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat3D operator +(in Mat3D m, in Mat3D k) => new(m.XCol + k.XCol, m.YCol + k.YCol, m.ZCol + k.ZCol);

        /// <summary>
        /// Gets the negative of a matrix.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Mat3D operator -(in Mat3D m) => new(-m.XCol, -m.YCol, -m.ZCol);

        #endregion
        #region Equality
        
        /// <summary>
        /// This compares all nine values exactly.
        /// </summary>
        public bool Equals(Mat3D other) => XCol.Equals(other.XCol) 
                                           && YCol.Equals(other.YCol) 
                                           && ZCol.Equals(other.ZCol);

        public override bool Equals(object? obj)
        {
            return obj is Mat3D other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Each column is folded in with multiplier 397. Equal matrices always give equal
            // hashes.
            return ((XCol.GetHashCode() * 397) ^ YCol.GetHashCode()) * 397 ^ ZCol.GetHashCode();
        }

        public static bool operator ==(in Mat3D left, in Mat3D right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(in Mat3D left, in Mat3D right)
        {
            return !left.Equals(right);
        }
        
        /// <inheritdoc cref="MathUtilities.AlmostEqual(double,double,double)"/>
        public bool AlmostEqual(Mat3D other, double eps) => XCol.AlmostEqual(other.XCol, eps) && YCol.AlmostEqual(other.YCol, eps) && ZCol.AlmostEqual(other.ZCol, eps);

        #endregion
        
        /// <summary>
        /// Rows are separated by ';'. Values are rounded to three decimals, so different matrices
        /// can print alike.
        /// </summary>
        public override string ToString() => $"|{M00:F3} {M01:F3} {M02:F3};{M10:F3} {M11:F3} {M12:F3};{M20:F3} {M21:F3} {M22:F3}|";
    }
}
