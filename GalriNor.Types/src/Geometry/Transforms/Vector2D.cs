using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;
using static GalriNor.Types.Utilities.MathUtilities;

namespace GalriNor.Types.Geometry.Transforms;

/// <summary>
/// A 2-dimensional vector.
/// Cannot contain NaN components.
/// Immutable and thread-safe.
/// <para>
/// Notes about <see cref="X"/> and <see cref="Y"/> term component values in this code:
/// </para>
/// <list type="bullet">
///     <item><see cref="X"/>: horizontal dimension; from left to right; corresponds to columns number</item>
///     <item><see cref="Y"/>: vertical dimension; from top to down; corresponds to rows number x height</item>
///     <item>even though in some implementations Top-To-Bottom equals Y rises to Y falls; this one stays as is</item>
/// </list>
/// </summary>
[Serializable]
[DataContract(Name = nameof(Vector2D), Namespace = "")]
public readonly struct Vector2D : 
    IApproxEquatable<Vector2D>,
    IEquatable<Vector2D>
{
    public static readonly Vector2D Zero = default;
    public static readonly Vector2D One = new Vector2D(1, 1);
    public static readonly Vector2D NaN = new Vector2D(double.NaN, double.NaN);
    public static readonly Vector2D UnitX = new Vector2D(1, 0);
    public static readonly Vector2D UnitY = new Vector2D(0, 1);
        
    /// <summary>
    /// X value. Corresponds to a column index.
    /// </summary>
    [DataMember(Name = nameof(X), IsRequired = true)]
    public readonly double X;
        
    /// <summary>
    /// Y value. Corresponds to a row index and height.
    /// </summary>
    [DataMember(Name = nameof(Y), IsRequired = true)]
    public readonly double Y;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector2D(double x, double y)
    {
        X = x;
        Y = y;
    }
        
    /// <param name="v2">A contiguous 2 vector.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure] public static Vector2D FromSpan2(ReadOnlySpan<double> v2) => new Vector2D(v2[0], v2[1]);

    /// <param name="z">Z value to insert as the Z component if available.</param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public Vector3D ToVector3D(double z = 0.0) => new Vector3D(X, Y, z);

    /// <returns>Null if not an integral value without rounding.</returns>
    [Pure] 
    public Point2I? AsIntegralTranslation()
    {
        // Each component must be exactly an integer. A value such as 2.0000001 gives null instead
        // of being rounded.
        int? x = X.ToExactInt();
        int? y = Y.ToExactInt();
        
        if (!x.HasValue || !y.HasValue)
        {
            return null;
        }
        return new Point2I(x.Value, y.Value);
    }
    
    public double Length => Math.Sqrt(SquaredLength);
    public double SquaredLength => this.Dot(this);

    [Pure]
    public double GetAngleRad() => Math.Atan2(Y, X);
        
    
    [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
    public double Dot(Vector2D v2) => X * v2.X + Y * v2.Y;

    [Pure]
    public double Cross(Vector2D v2) => (X * v2.Y) - (Y * v2.X);

    [Pure]
    public double CrossMagnitude(Vector2D v2) => Math.Abs(Cross(v2));

    [Pure]
    public double GetAngleRad(Vector2D v2)
    {
        // A zero-length vector divides by zero here, and the result is NaN.
        double dotProductNormScaled = Dot(v2) / (Length * v2.Length);
        // Clamping keeps Acos defined when rounding gives slightly more than 1.
        dotProductNormScaled = Math.Max(-1.0, Math.Min(dotProductNormScaled, 1.0));
        return Math.Acos(dotProductNormScaled);
    }

    /// <summary>
    /// Get the signed angle of rotation in radians from 'v1' to 'v2'.
    /// </summary>
    /// <remarks>
    /// Assumes vectors are from top to down.
    /// </remarks>
    [Pure]
    public double GetAngleRadSigned(Vector2D v2, bool normalizeTo2Pi)
    {
        // Atan2 of cross and dot gives a signed angle in (-pi, pi] from this vector to v2.
        double degRad = Math.Atan2(Cross(v2), Dot(v2));

        // Normalization step.
        if (normalizeTo2Pi && degRad < 0.0)
        {
            // This maps to [0, 2pi). For example, -pi/2 becomes 3pi/2.
            degRad += 2.0 * Math.PI;
        }
        return degRad;
    }

    [Pure]
    public Vector2D GetNormal() => new Vector2D(-Y, X);
   
    [Pure]
    public Vector2D GetNormalCw() => new Vector2D(Y, -X);

    [Pure]
    public bool IsNormalized(double tolerance) => Math.Abs(SquaredLength - 1) <= tolerance;

    /// <returns>The normalized version of this vector, i.e. the vector that points in the same direction but has length = 1.</returns>
    [Pure]
    public Vector2D Get1Normalized()
    {
        double length1 = Length;
        // Lengths below float.Epsilon throw instead of producing huge or infinite components.
        if (length1 < float.Epsilon)
            throw new ArgumentException("The vector cannot be normalized to length = 1 as it is too short.", nameof(Length));
        return this * (1.0 / length1);
    }
    
    /// <param name="requestedLength">The new vector length. Should be positive, but doesn't cause an error if negative.</param>
    [Pure]
    public Vector2D GetScaled(double requestedLength) => this * (requestedLength / Length);

    [Pure]
    public Vector2D GetRotatedDeg(double angleInDegrees)
    {
        // convert to radians
        double angleInRadians = angleInDegrees * (Math.PI / 180.0);

        double cosine = Math.Cos(angleInRadians);
        double sine = Math.Sin(angleInRadians);

        // The standard rotation matrix in math orientation. With Y down, a positive angle turns
        // clockwise on screen.
        double rotatedXCoord = this.X * cosine - this.Y * sine;
        double rotatedYCoord = this.X * sine + this.Y * cosine;

        return new Vector2D(rotatedXCoord, rotatedYCoord);
    }

    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector2D Apply(Func<double, double> op) => new Vector2D(op.Invoke(X), op.Invoke(Y));

    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2D operator +(Vector2D left, Vector2D right) => new Vector2D(left.X + right.X, left.Y + right.Y);

    /// <remarks>
    /// Just like in case of two integers result has type int, so when you add a vector with a point, result has type Point.
    /// </remarks>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point2D operator +(Vector2D left, Point2D right)
    {
        // Converts through vectors so the sum keeps point semantics in the result type.
        return (Point2D)(left + (Vector2D) right);
    }
        
    /// <summary>Subtracts a point from a vector, getting another point. How to apply a vector to a point.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point2D operator -(Vector2D left, Point2D right) => left + (-right);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2D operator -(Vector2D left, Vector2D right) => left + (-right);
        
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2D operator -(Vector2D vec) => new Vector2D(-vec.X, -vec.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2D operator *(Vector2D vec, double factor) => new Vector2D(vec.X * factor, vec.Y * factor);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2D operator /(Vector2D vec, double factor) => vec * (1.0 / factor);
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator Vector2D(Point2D pt) => new Vector2D(pt.X, pt.Y);
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator Vector2D(Point2I pt) => new Vector2D(pt.X, pt.Y);

    [Pure]
    public bool AlmostEqual(Vector2D other, double epsilon = MathUtilities.Eps1EM6)
    {
        var delta = this - other;
        // Squared lengths are compared so no square root is needed. eps 1E-06 means a distance of
        // at most 1E-06.
        return delta.SquaredLength <= (epsilon * epsilon);
    }
    
    public bool Equals(Vector2D other) => X.Equals(other.X) && Y.Equals(other.Y);

    public override bool Equals(object? obj) => obj is Vector2D other && Equals(other);
    /// <summary>
    /// 397 is an odd multiplier that mixes X before it is combined with Y.
    /// </summary>
    public override int GetHashCode() => unchecked((X.GetHashCode() * 397) ^ Y.GetHashCode());
    public static bool operator ==(Vector2D left, Vector2D right) => left.Equals(right);
    public static bool operator !=(Vector2D left, Vector2D right) => !left.Equals(right);
    public override string ToString() => $"{this.X:0.###};{this.Y:0.###}";
}
