using System;
using System.Runtime.CompilerServices;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;
using System.Runtime.Serialization;
#pragma warning disable 1591 // Missing XML Documentation on members

namespace GalriNor.Types.Geometry.Transforms
{
    /// <summary>
    /// Represents a three-dimensional vector.
    /// </summary>
    [DataContract(Name = "Vector3D", Namespace = "")]
    [Serializable]
    public readonly struct Vector3D : IApproxEquatable<Vector3D>, IEquatable<Vector3D>
    {
        /// <summary>
        /// Equal to the all-zero vector, since default zero-fills every component.
        /// </summary>
        public static readonly Vector3D Zero = default;

        /// <summary>
        /// False when any component is NaN or infinite, e.g. after normalizing or dividing by a
        /// zero length.
        /// </summary>
        public bool IsValid => X.IsFinite() && Y.IsFinite() && Z.IsFinite();

        /// <summary>
        /// Returns a view of this <see cref="Vector3D"/> as a <see cref="Vector2D"/>
        /// </summary>
        public Vector2D Xy => new Vector2D(X, Y);

        /// <summary>
        /// Returns a view of this <see cref="Vector3D"/> as a <see cref="Vector2D"/>
        /// </summary>
        public Vector2D Yz => new Vector2D(Y, Z);

        /// <summary>
        /// Returns a view of this <see cref="Vector3D"/> as a <see cref="Vector2D"/>
        /// </summary>
        public Vector2D Xz => new Vector2D(X, Z);

        /// <summary>
        /// All three components are required when deserializing; a missing one fails rather than
        /// defaulting to zero.
        /// </summary>
        [DataMember(Name = "X", IsRequired = true)]
        public readonly double X;

        [DataMember(Name = "Y", IsRequired = true)]
        public readonly double Y;

        [DataMember(Name = "Z", IsRequired = true)]
        public readonly double Z;

        /// <summary>
        /// Initializes a new vector.
        /// </summary>
        /// <param name="x">The x component.</param>
        /// <param name="y">The y component.</param>
        /// <param name="z">The z component.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Vector3D FromSpan3(ReadOnlySpan<double> v3)
        {
            // Reads only the first three elements; a span shorter than three throws, and extra
            // elements are ignored.
            return new Vector3D(v3[0], v3[1], v3[2]);
        }

        public void CopyToSpan3(Span<double> target)
        {
            // The target needs room for at least three elements; anything past index 2 is left
            // untouched.
            target[0] = X;
            target[1] = Y;
            target[2] = Z;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public static Vector3D Splat(double v) => new Vector3D(v, v, v);

        /// <summary>
        /// i = 0; x; i = 1: y; i = 2: z
        /// </summary>
        public double this[int i] => i == 0 ? X : i == 1 ? Y : i == 2 ? Z : throw new IndexOutOfRangeException();


        [Pure]
        public double[] ToArray3() => new[] {X, Y, Z};

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public (double, double, double) ToTuple() => (X, Y, Z);

        /// <summary>
        /// Returns the length of this vector (used a lot in physics formulas).
        /// </summary>
        public double Length => Math.Sqrt(SquaredLength);

        /// <summary>
        /// <para>Returns the squared length of this vector.</para>
        /// <para>Faster than other Length / LengthFast, because it's lacking the square-root.</para>
        /// </summary>
        public double SquaredLength => Dot(this);

        /// <summary>
        /// Use this method to determine if a vector is NORMALIZED (i.e. is a unit vector - with length = 1.0).
        /// </summary>
        [Pure]
        public bool IsNormalized(double tolerance) => Math.Abs(SquaredLength - 1.0) <= tolerance;

        /// <summary>
        /// <para>0;-z;y</para>
        /// <para>https://stackoverflow.com/questions/36512186/rotate-vectors-with-point3f-or-double-q180</para>
        /// </summary>
        public Vector3D RotatedX90 => new Vector3D(X, -Z, Y);

        /// <summary>
        /// <para>z;0;-x</para>
        /// </summary>
        public Vector3D RotatedY90 => new Vector3D(Z, Y, -X);

        /// <summary>
        /// <para>-y;x;0</para>
        /// </summary>
        public Vector3D RotatedZ90 => new Vector3D(-Y, X, Z);

        /// <summary>
        /// <para>http://math.stackexchange.com/questions/133177/finding-a-unit-vector-perpendicular-to-another-vector</para>
        /// </summary>
        [Pure]
        public Vector3D GetOrthogonal()
        {
            double x = Math.Abs(X);
            double y = Math.Abs(Y);
            double z = Math.Abs(Z);

            // Zeroes the component with the smallest magnitude and swaps the other two with one
            // sign flipped, so the dot product with this vector cancels to zero. Keeping the two
            // larger components keeps the result from vanishing for any nonzero input, e.g. (0, 3,
            // 4) gives (0, -4, 3). The result is not normalized, and a zero vector gives zero.
            return x < y && x < z
                ? (y < z
                    ? new Vector3D(0.0, -Z, Y)
                    : new Vector3D(0.0, Z, -Y))
                : (y < z
                    ? (x < z
                        ? new Vector3D(-Z, 0.0, X)
                        : new Vector3D(Z, 0.0, -X))
                    : (x < y
                        ? new Vector3D(-Y, X, 0.0)
                        : new Vector3D(Y, -X, 0.0)));
        }

        /// <summary>
        /// <para>Returns the angle in radians between this vector and vector.</para>
        /// <para>http://www.vcsolutions.com/blog/blog.aspx/12-calculating-the-vector-angle/17-the-angle-between-two-vectors</para>
        /// </summary>
        [Pure]
        public double GetAngleRad() => GetAngleRad(UnitX);

        /// <summary>
        /// <para>Returns the angle in radians between this vector and vector.</para>
        /// <para>http://www.vcsolutions.com/blog/blog.aspx/12-calculating-the-vector-angle/17-the-angle-between-two-vectors</para>
        /// </summary>
        [Pure]
        public double GetAngleRad(Vector3D vec)
        {
            // A zero-length vector on either side makes this NaN, and the clamp below cannot
            // repair a NaN.
            double cosineOfAngle = Dot(vec) / (Length * vec.Length);
            // Rounding can push the cosine slightly outside [-1, 1] for parallel vectors, where
            // Acos would return NaN.
            cosineOfAngle = Math.Max(-1.0, Math.Min(cosineOfAngle, 1.0));
            return Math.Acos(cosineOfAngle);
        }

        /// <summary>
        /// Dot product (Scalar product).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public double Dot(Vector3D vec) => X * vec.X + Y * vec.Y + Z * vec.Z;

        /// <summary>
        /// Cross product (Vector product).
        /// </summary>
        [Pure]
        public Vector3D Cross(Vector3D v2) // (v_x; v_y; v_z) = (u_y·w_z - u_z·w_y; u_z·w_x - u_x·w_z; u_x·w_y - u_y·w_x)
            => new Vector3D(Y * v2.Z - Z * v2.Y, Z * v2.X - X * v2.Z, X * v2.Y - Y * v2.X);

        /// <summary>
        /// Each argument is a scaled copy of this vector; whether they become rows or columns is
        /// set by the Mat3D constructor.
        /// </summary>
        public Mat3D OuterProduct(Vector3D v2) => new Mat3D(this*v2.X, this*v2.Y, this*v2.Z);

        /// <summary>
        /// https://math.stackexchange.com/questions/233378/how-are-cross-product-matrices-formed
        /// </summary>
        [Pure]
        public Mat3D ToCrossMatrix()
            => Mat3D.FromCoeffs(
                0, -Z, +Y,
                +Z, 0, -X,
                -Y, +X, 0);

        /// <summary>
        /// Lengths below float.Epsilon are rejected, so a zero vector throws instead of turning
        /// into NaN.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public Vector3D GetNormalizedVector()
        {
            if (Length < float.Epsilon)
                throw new ArgumentException("The vector cannot be normalized to length = 1 as it is too short.", nameof(Length));
            return this / Length;
        }

        /// <summary>
        /// No length check: a zero vector yields NaN or infinite components.
        /// </summary>
        [Pure]
        public Vector3D GetScaledVector(double requestedLength) => this * (requestedLength / Length);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3D operator +(Vector3D left, Vector3D right) => new Vector3D(left.X + right.X, left.Y + right.Y, left.Z + right.Z);

        /// <summary>
        /// Subtracting a point gives a vector, by negating the point and converting it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3D operator -(Vector3D left, Point3D right) => left + (Vector3D)(-right);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3D operator -(Vector3D left, Vector3D right) => left + -right;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3D operator -(Vector3D vec) => new Vector3D(-vec.X, -vec.Y, -vec.Z);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3D operator *(Vector3D left, double factor) => new Vector3D(left.X * factor, left.Y * factor, left.Z * factor);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3D operator *(double factor, Vector3D vec) => new Vector3D(vec.X * factor, vec.Y * factor, vec.Z * factor);

        /// <summary>
        /// Component-wise multiplication of two 3d vectors.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3D operator *(Vector3D left, Vector3D right) => new Vector3D(left.X * right.X, left.Y * right.Y, left.Z * right.Z);

        /// <summary>
        /// Multiplies by the reciprocal, so s = 0 gives infinite or NaN components rather than an
        /// exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3D operator /(Vector3D vec, double s) => vec * (1.0 / s);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator Vector3D(Point3D pt) => new Vector3D(pt.X, pt.Y, pt.Z);

        public static readonly Vector3D One = Splat(1.0);

        public static readonly Vector3D NaN = Splat(double.NaN);

        public static readonly Vector3D UnitX = new Vector3D(1, 0, 0);
        public static readonly Vector3D UnitY = new Vector3D(0, 1, 0);
        public static readonly Vector3D UnitZ = new Vector3D(0, 0, 1);

        /// <summary>
        /// Exact comparison; double.Equals treats NaN as equal to NaN, so NaN vectors are equal to
        /// each other here, unlike with the raw == on doubles.
        /// </summary>
        public bool Equals(Vector3D other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);

        public override bool Equals(object obj)
        {
            if (!(obj is Vector3D))
                return false;
            var other = (Vector3D)obj;
            return Equals(other);
        }

        /// <summary>
        /// Mixes the components with the factor 397 so that permuted vectors such as (1,2,3) and
        /// (3,2,1) tend to hash apart.
        /// </summary>
        public override int GetHashCode() => ((X.GetHashCode() * 397) ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();

        public static bool operator ==(Vector3D left, Vector3D right) => left.Equals(right);

        public static bool operator !=(Vector3D left, Vector3D right) => !left.Equals(right);

        /// <summary>
        /// <para>Two vectors are almost equal if the distance between them (squared distance in our case) is less than tolerance.</para>
        /// <para>Use this instead of equality, since a==b is likely to be false even if they're only very slighly different.</para>
        /// </summary>
        [Pure]
        public bool AlmostEqual(Vector3D other, double eps=MathUtilities.Eps1EM6) => (this - other).SquaredLength <= eps*eps;

        /// <summary>
        /// Only three decimals, so the text is lossy and cannot round-trip the exact value.
        /// </summary>
        public override string ToString() => $"{X:0.###};{Y:0.###};{Z:0.###}";
    }
}
