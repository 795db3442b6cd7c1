using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using JetBrains.Annotations;

namespace GalriNor.Types;

/// <summary>
/// 2D vector.
/// </summary>
[Serializable]
[DataContract(Name = nameof(Vector2D), Namespace = "")]
[SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
public readonly struct Vector2D : IApproxEquatable<Vector2D>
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

    #region Constructors

    /// <summary>
    /// Creates a new vector given coordinates.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector2D(double x, double y)
    {
        X = x;
        Y = y;
    }

    /// <summary>
    /// Creates a new vector between the two points.
    /// </summary>
    /// <param name="pt0">First point.</param>
    /// <param name="pt1">Second point.</param>
    public Vector2D(Point2D pt0, Point2D pt1)
        : this(pt1.X - pt0.X, pt1.Y - pt0.Y) { }

    #endregion

    #region Methods

    /// <summary>
    /// Up-casts to 3D.
    /// </summary>
    [Pure]
    public Vector3D ToVector3D() => new(X, Y, 0);

    #endregion

    #region Properties

    /// <summary>
    /// Gets the length of this vector.
    /// </summary>
    public double Length => Math.Sqrt(SquaredLength);

    /// <summary>
    /// Gets the squared length of this vector.
    /// </summary>
    public double SquaredLength => X * X + Y * Y;

    #endregion

    #region Computation

    /// <summary>
    /// Returns the angle in radians with respect to horizontal coordinate.
    /// </summary>
    /// <returns>Angle in radians.</returns>
    [Pure]
    public double GetAngleRad() => Math.Atan2(Y, X);

    /// <summary>
    /// Computes 2D dot product.
    /// </summary>
    /// <param name="v2">Other vector.</param>
    [Pure]
    public double Dot(Vector2D v2) => X * v2.X + Y * v2.Y;

    /// <summary>
    /// Computes 2D cross product.
    /// </summary>
    /// <param name="v2">Other vector.</param>
    [Pure]
    public double Cross(Vector2D v2) => X * v2.Y - Y * v2.X;

    /// <summary>
    /// Computes absolute value of 2D cross product.
    /// </summary>
    /// <remarks>
    /// If the result is 0, the two vectors are parallel; otherwise the returned
    /// value equals the area of a parallelogram they span.
    /// </remarks>
    /// <param name="v2">Other vector.</param>
    [Pure]
    public double CrossMagnitude(Vector2D v2) => Math.Abs(Cross(v2));

    /// <summary>
    /// Computes vector angle.
    /// </summary>
    /// <param name="v2">Other vector.</param>
    [Pure]
    public double GetAngleRad(Vector2D v2)
    {
        // With a zero-length vector this divides by zero and gives NaN, which the clamp below does
        // not catch.
        var val = Dot(v2) / (Length * v2.Length);
        // Rounding can push the cosine just past ±1, and Math.Acos would then return NaN, so the
        // value is clamped first.
        if (val > 1)
            val = 1;
        else if (val < -1)
            val = -1;
        // The result lies in [0, PI] and carries no sign; GetAngleRadSigned gives the direction.
        return Math.Acos(val);
    }

    /// <summary>
    /// Computes signed angle (in right hand).
    /// </summary>
    /// <remarks>
    /// If <paramref name="normalizeTo2Pi"/> is set to false, the returned result
    /// is in range [-PI, +PI]. Otherwise, it is in range [0, 2PI].
    /// </remarks>
    /// <param name="v2">Other vector.</param>
    /// <param name="normalizeTo2Pi">Normalize to [0, 2PI].</param>
    [Pure]
    public double GetAngleRadSigned(Vector2D v2, bool normalizeTo2Pi)
    {
        // Atan2 of cross and dot gives the angle from this vector to v2, positive when
        // counter-clockwise; (1,0) to (0,1) gives +PI/2.
        var angle = Math.Atan2(Cross(v2), Dot(v2));
        if (normalizeTo2Pi && angle < 0)
        {
            // Only negative angles are shifted, so -PI/2 becomes 3PI/2 and 0 stays 0.
            angle += Math.PI * 2;
        }

        return angle;
    }

    /// <summary>
    /// Gets a vector normal to this one.
    /// </summary>
    [Pure]
    public Vector2D GetNormal() => new(-Y, X);

    /// <summary>
    /// Gets a vector normal to this one (clock-wise).
    /// </summary>
    [Pure]
    public Vector2D GetNormalCw() => new(Y, -X);

    /// <summary>
    /// Gets a unit vector with length = 1.
    /// </summary>
    [Pure]
    public Vector2D Get1Normalized()
    {
        // Length is taken once and reused for both the check and the scaling.
        var len = Length;
        // The threshold is float.Epsilon, so only lengths below about 1.4e-45 are refused; very
        // short but non-zero vectors still normalize.
        if (len < float.Epsilon)
            throw new ArgumentException("The vector cannot be normalized to length = 1 as it is too short.", nameof(Length));
        // Multiplying by the reciprocal costs one division instead of two.
        return this * (1.0 / len);
    }

    /// <summary>
    /// Gets a scaled vector with given length.
    /// </summary>
    [Pure]
    public Vector2D GetScaled(double requestedLength)
    {
        // A zero-length vector gives an infinite or NaN factor here; no check is made, unlike
        // Get1Normalized.
        var factor = requestedLength / Length;
        return this * factor;
    }
    #endregion

    #region Operators

    /// <summary>
    /// Gets the opposite vector.
    /// </summary>
    /// <param name="vec">Source vector.</param>
    /// <returns>Opposite vector.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2D operator -(Vector2D vec) => new(-vec.X, -vec.Y);

    /// <summary>
    /// Scales the vector by a scalar.
    /// </summary>
    /// <param name="vec">Vector..</param>
    /// <param name="factor">Scaling factor (normally positive).</param>
    /// <returns>Scaled vector.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static Vector2D operator *(Vector2D vec, double factor) => new(vec.X * factor, vec.Y * factor);

    /// <summary>
    /// Shrinks the vector by a scalar.
    /// </summary>
    /// <param name="vec">Vector</param>
    /// <param name="factor">Shrinking factor (normally positive).</param>
    /// <returns>Shrinked vector.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static Vector2D operator /(Vector2D vec, double factor) => new(vec.X / factor, vec.Y / factor);

    /// <summary>
    /// Translates a point by the specified vector, creating a new point as a translation result.
    /// </summary>
    /// <param name="left">First operand.</param>
    /// <param name="right">Second operand.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static Point2D operator +(Vector2D left, Point2D right) => new(left.X + right.X, left.Y + right.Y);

    /// <summary>
    /// Translates a point by given (opposite) vector.
    /// </summary>
    /// <param name="left">First operand.</param>
    /// <param name="right">Second operand.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static Point2D operator -(Vector2D left, Point2D right) => new(left.X - right.X, left.Y - right.Y);

    /// <summary>
    /// Computes a sum of two vectors.
    /// </summary>
    /// <param name="left">First operand.</param>
    /// <param name="right">Second operand.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static Vector2D operator +(Vector2D left, Vector2D right)
        => new(left.X + right.X, left.Y + right.Y);

    /// <summary>
    /// Computes a difference of two vectors.
    /// </summary>
    /// <param name="left">First operand.</param>
    /// <param name="right">Second operand.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public static Vector2D operator -(Vector2D left, Vector2D right)
        => new(left.X - right.X, left.Y - right.Y);

    /// <summary>
    /// Up-casts a 2D point into a 2D vector.
    /// </summary>
    /// <param name="pt">Point.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator Vector2D(Point2D pt)
        => new(pt.X, pt.Y);

    /// <summary>
    /// Up-casts a 2D point into a 2D vector.
    /// </summary>
    /// <param name="pt">Point.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator Vector2D(Point2I pt)
        => new(pt.X, pt.Y);

    #endregion

    #region Abstract methods

    /// <inheritdoc />
    public override string ToString() => $"{X:0.###};{Y:0.###}";

    /// <summary>
    /// Zero vector.
    /// </summary>
    public static readonly Vector2D Zero = default;

    /// <summary>
    /// Unit vector along the X axis.
    /// </summary>
    public static readonly Vector2D DirectionX = new(1, 0);

    /// <summary>
    /// Unit vector along the Y axis.
    /// </summary>
    public static readonly Vector2D DirectionY = new(0, 1);

    #endregion

    #region Approx Equality

    /// <inheritdoc />
    [Pure]
    public bool AlmostEqual(Vector2D other, double epsilon = 1e-6) => ((Point2D)this).AlmostEqual((Point2D)other, epsilon);

    #endregion
}
