using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using JetBrains.Annotations;

namespace GalriNor.Types;

/// <summary>
/// 3D vector.
/// </summary>
[Serializable]
[DataContract(Name = nameof(Vector3D), Namespace = "")]
[SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
public readonly struct Vector3D : IApproxEquatable<Vector3D>
{
    /// <summary>
    /// X coordinate.
    /// </summary>
    [DataMember(Name = nameof(X), IsRequired = true)]
    public readonly double X;

    /// <summary>
    /// Y coordinate.
    /// </summary>
    [DataMember(Name = nameof(Y), IsRequired = true)]
    public readonly double Y;

    /// <summary>
    /// Z coordinate.
    /// </summary>
    [DataMember(Name = nameof(Z), IsRequired = true)]
    public readonly double Z;

    #region Constructors

    /// <summary>
    /// Creates a new vector given coordinates.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    /// <param name="z">Z coordinate.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector3D(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    /// <summary>
    /// Creates a vector from tuple.
    /// </summary>
    /// <param name="coords">Coordinates.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector3D(in (double X, double Y, double Z) coords)
    {
        // The tuple is passed by in, so it is read without being copied.
        X = coords.X;
        Y = coords.Y;
        Z = coords.Z;
    }

    /// <summary>
    /// Creates a vector from three-item list.
    /// </summary>
    /// <param name="v3">Three values to be [X, Y, Z] items.</param>
    /// <exception cref="ArgumentOutOfRangeException">The list doesn't contain exactly three items.</exception>
    [Pure]
    public static Vector3D CreateFrom(IReadOnlyList<double> v3)
    {
        // The count must be exactly 3; longer lists are refused, not truncated.
        if (v3.Count != 3)
            throw new ArgumentOutOfRangeException(nameof(v3), $"Array must contain exactly 3 items.");
        return new Vector3D(v3[0], v3[1], v3[2]);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets coord at index (where X=0, Y=1, Z=2).
    /// </summary>
    public double this[int i]
    {
        get
        {
            // Any index other than 0, 1 or 2 throws.
            return i switch
            {
                0 => X,
                1 => Y,
                2 => Z,
                _ => throw new IndexOutOfRangeException()
            };
        }
    }

    /// <summary>
    /// Converts the 3D vector to double array with three items [X, Y, Z].
    /// </summary>
    [Pure]
    public double[] ToArray() => [X, Y, Z];

    /// <summary>
    /// Converts the 3D vector to tuple.
    /// </summary>
    [Pure]
    public (double X, double Y, double Z) ToTuple() => (X, Y, Z);

    #endregion

    #region Properties

    /// <summary>
    /// Gets the length of this vector.
    /// </summary>
    public double Length => Math.Sqrt(SquaredLength);

    /// <summary>
    /// Gets the squared length of this vector.
    /// </summary>
    public double SquaredLength => X * X + Y * Y + Z * Z;

    /// <summary>
    /// Zero vector.
    /// </summary>
    public static readonly Vector3D Zero = default;

    /// <summary>
    /// Unit vector along the X axis.
    /// </summary>
    public static readonly Vector3D NormX1 = new(1, 0, 0);

    /// <summary>
    /// Unit vector along the Y axis.
    /// </summary>
    public static readonly Vector3D NormY1 = new(0, 1, 0);

    /// <summary>
    /// Unit vector along the Z axis.
    /// </summary>
    public static readonly Vector3D NormZ1 = new(0, 0, 1);

    /// <summary>
    /// Returns vector [X, -Z, Y].
    /// </summary>
    public Vector3D RotatedX90 => new(X, -Z, Y);

    /// <summary>
    /// Returns vector [Z, Y, -X].
    /// </summary>
    public Vector3D RotatedY90 => new(Z, Y, -X);

    /// <summary>
    /// Returns vector [-Y, X, Z].
    /// </summary>
    public Vector3D RotatedZ90 => new(-Y, X, Z);

    #endregion

    #region Computation

    /// <summary>
    /// Returns a vector orthogonal to the instance.
    /// </summary>
    [Pure]
    public Vector3D GetOrthogonal()
    {
        // The new vector is built in the plane of the two larger components, which keeps it away
        // from zero for any non-zero input.
        var ax = Math.Abs(X);
        var ay = Math.Abs(Y);
        var az = Math.Abs(Z);
        // When X is strictly the smallest component, X is zeroed and Y and Z are swapped with one
        // negated, so the dot product is Y*(-Z) + Z*Y = 0.
        if (ax < ay && ax < az)
        {
            // Both branches are orthogonal; the sign only picks which of the two opposite vectors
            // is returned.
            return ay < az
                ? new Vector3D(0, -Z, Y)
                : new Vector3D(0, Z, -Y);
        }

        // Otherwise the smallest of Y or Z is dropped; for (3, 1, 2), ay < az is false and ax < ay
        // is false, so this returns (1, -3, 0), with dot product 3 - 3 + 0 = 0.
        return ay < az
            ? (ax < az
                ? new Vector3D(-Z, 0, X)
                : new Vector3D(Z, 0, -X))
            : (ax < ay
                ? new Vector3D(-Y, X, 0)
                : new Vector3D(Y, -X, 0));
    }

    /// <summary>
    /// Returns angle to (1,0,0).
    /// </summary>
    [Pure]
    public double GetAngleRad() => GetAngleRad(NormX1);

    /// <summary>
    /// Returns angle to <paramref name="vec"/>.
    /// </summary>
    [Pure]
    public double GetAngleRad(Vector3D vec)
    {
        // A zero-length vector on either side gives NaN here; the clamp below only covers rounding
        // past ±1.
        var val = Dot(vec) / (Length * vec.Length);
        if (val > 1)
            val = 1;
        else if (val < -1)
            val = -1;
        // The result lies in [0, PI] and carries no sign.
        return Math.Acos(val);
    }

    /// <summary>
    /// Returns dot product with another vector.
    /// </summary>
    /// <param name="vec">Other vector.</param>
    [Pure]
    public double Dot(Vector3D vec) => (X * vec.X) + (Y * vec.Y) + (Z * vec.Z);

    /// <summary>
    /// Returns cross product with another vector.
    /// </summary>
    /// <param name="v2">Other vector.</param>
    [Pure]
    public Vector3D Cross(Vector3D v2)
    {
        // These are the usual right-hand components; X×Y gives Z, so NormX1.Cross(NormY1) is
        // NormZ1.
        var x = (Y * v2.Z) - (Z * v2.Y);
        var y = (Z * v2.X) - (X * v2.Z);
        var z = (X * v2.Y) - (Y * v2.X);
        return new Vector3D(x, y, z);
    }

    /// <summary>
    /// Returns cross-product-matrix of self.
    /// </summary>
    [Pure]
    public double[,] ToCrossMatrix() => new double[,]
    {
        {  0,   -Z,  Y},
        {  Z,    0, -X},
        {  -Y,   X,  0},
    };
    #endregion

    #region Vector arithmetics

    /// <summary>
    /// Gets a unit vector with length = 1.
    /// </summary>
    [Pure]
    public Vector3D GetNormalizedVector()
    {
        var len = Length;
        // As in the 2D type, only lengths below float.Epsilon are refused.
        if (len < float.Epsilon)
            throw new ArgumentException("The vector cannot be normalized to length = 1 as it is too short.", nameof(Length));
        return this / len;
    }

    /// <summary>
    /// Gets a scaled vector with given length.
    /// </summary>
    [Pure]
    public Vector3D GetScaledVector(double requestedLength)
    {
        // A zero-length vector gives an infinite or NaN factor; there is no guard.
        var factor = requestedLength / Length;
        return this * factor;
    }
    #endregion

    #region Operators

    /// <summary>
    /// Scales a vector by a scalar.
    /// </summary>
    /// <param name="vec">Vector.</param>
    /// <param name="factor">Factor(usually positive).</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3D operator *(Vector3D vec, double factor)
        => new(vec.X * factor, vec.Y * factor, vec.Z * factor);

    /// <summary>
    /// Scales a vector by a scalar.
    /// </summary>
    /// <param name="factor">Factor(usually positive).</param>
    /// <param name="vec">Vector.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3D operator *(double factor, Vector3D vec)
        => new(vec.X * factor, vec.Y * factor, vec.Z * factor);

    /// <summary>
    /// Dives a vector by a scalar.
    /// </summary>
    /// <param name="vec">Vector.</param>
    /// <param name="s">Scale.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3D operator /(Vector3D vec, double s)
    {
        // Division is done once as a reciprocal; s = 0 gives infinities, not an exception.
        var x = 1 / s;
        return new Vector3D(vec.X * x, vec.Y * x, vec.Z * x);
    }

    /// <summary>
    /// Computes a sum of two vectors.
    /// </summary>
    /// <param name="left">First operand.</param>
    /// <param name="right">Second operand.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3D operator +(Vector3D left, Vector3D right)
        => new(left.X + right.X, left.Y + right.Y, left.Z + right.Z);

    /// <summary>
    /// Computes a difference of a vector and a point.
    /// </summary>
    /// <param name="left">First operand.</param>
    /// <param name="right">Second operand.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3D operator -(Vector3D left, Point3D right)
        => new(left.X - right.X, left.Y - right.Y, left.Z - right.Z);

    /// <summary>
    /// Computes a difference of two vectors.
    /// </summary>
    /// <param name="left">First operand.</param>
    /// <param name="right">Second operand.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3D operator -(Vector3D left, Vector3D right)
        => new(left.X - right.X, left.Y - right.Y, left.Z - right.Z);

    /// <summary>
    /// Gets the opposite vector.
    /// </summary>
    /// <param name="vec">Source vector.</param>
    /// <returns>Opposite vector.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3D operator -(Vector3D vec)
        => new(-vec.X, -vec.Y, -vec.Z);

    /// <summary>
    /// Up-casts a 3D point into a 3D vector.
    /// </summary>
    /// <param name="pt">Point.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator Vector3D(Point3D pt) => new(pt.X, pt.Y, pt.Z);

    #endregion

    #region Abstract methods

    /// <inheritdoc />
    public override string ToString() => $"{X:0.###};{Y:0.###};{Z:0.###}";

    #endregion

    #region Approx Equality

    /// <inheritdoc />
    [Pure]
    public bool AlmostEqual(Vector3D other, double epsilon = 1e-6)
        => ((Point3D)this).AlmostEqual((Point3D)other, epsilon);
    #endregion
}
