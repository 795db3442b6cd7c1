using System.ComponentModel;
using GalriNor.Types.Geometry.Transforms;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Lines;

/// <summary>
/// Represents a parametric line in two dimensional space defined by a point and a vector.
/// </summary>
[ImmutableObject(true)]
public class ParametricLine2D 
{
  /// <summary>
  /// Gets the location point.
  /// </summary>
  public Point2D A0 { get; }

  /// <summary>
  /// Gets the vector of the line.
  /// </summary>
  public Vector2D V { get; }

  /// <summary>
  /// Creates the new instance.
  /// </summary>
  /// <param name="a0">The point on the line.</param>
  /// <param name="v">The direction of the line.</param>
  /// <param name="normalize">True if the vector is smaller than 1.0, then normalize it (0.5 => 0.5 / 0.5 = 1.0).
  /// If the vector is larger than 1.0, then multiply by the reciprocal value (2.0 => 2.0 * 0.5 = 1.0).
  /// If we normalize, then the resulting vector has length of 1.0.</param>
  public ParametricLine2D(Point2D a0, Vector2D v, bool normalize)
  {
    A0 = a0;
    // When normalize is true, V has length 1, so the parameter d in GetPoint is a distance along
    // the line in coordinate units.
    V = normalize ? v.Get1Normalized() : v;
  }

  /// <summary>
  /// Creates the new instance.
  /// </summary>
  /// <param name="pt0">The point on the line.</param>
  /// <param name="pt1">The second point of the vector of the line.</param>
  /// <param name="normalize">True if the vector is smaller than 1.0, then normalize it (0.5 => 0.5 / 0.5 = 1.0).
  /// If the vector is larger than 1.0, then multiply by the reciprocal value (2.0 => 2.0 * 0.5 = 1.0).
  /// If we normalize, then the resulting vector has length of 1.0.</param>
  public ParametricLine2D(Point2D pt0, Point2D pt1, bool normalize)
    : this(pt0, (Vector2D) (pt1 - pt0), normalize)
  {
  }

  /// <summary>
  /// Gets the parametric representation of the <paramref name="line2D"/>.
  /// </summary>
  [Pure]
  public static ParametricLine2D FromLine2D(Line2D line2D, bool normalize)
  {
    return new ParametricLine2D(line2D.Pt0, line2D.GetVector(), normalize);
  }

  /// <summary>
  /// Creates parametric line as the shortest distance from the point to the line.
  /// </summary>
  /// <param name="pt">The point to create the line from.</param>
  /// <param name="line">The target line.</param>
  [Pure]
  public static ParametricLine2D CreateNormalizedFromClosestPoint(Point2D pt, ImplicitLine2D line)
  {
    // Compute closest point P' on L to P
    Point2D a = line.GetProjectedPoint(pt);

    // Find a normal vector to line's normal (i.e., the line direction)
    // Normalize to unit length
    Vector2D n = line.Normal;
    // Rotating the normal by 90° gives a direction along the line. The point a lies on the line,
    // so the result runs through the foot of the perpendicular from pt.
    Vector2D d = n.GetNormalCw();

    return new ParametricLine2D(a, d, true);
  }

  /// <summary>
  /// Gets an implicit line representation of the current parametric line.
  /// </summary>
  [Pure]
  public ImplicitLine2D ToImplicitLine2D()
  {
    return ImplicitLine2D.FromParametricLine2D(this);
  }

  /// <summary>
  /// Returns a point on this line for the specified <paramref name="d"/>.
  /// </summary>
  /// <remarks>
  /// The result is A0 + V * d.
  /// </remarks>
  [Pure]
  public Point2D GetPoint(double d)
  {
    // V is not normalized here, so d is measured in multiples of |V| rather than in units of
    // distance.
    return A0 + V * d;
  }

  ///<inheritdoc/>
  public override string ToString()
  {
    return $"{A0} -> {V}";
  }
}
