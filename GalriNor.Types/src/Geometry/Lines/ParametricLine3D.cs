using System.ComponentModel;
using GalriNor.Types.Geometry.Transforms;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Lines;

/// <summary>
/// Represents an immutable parametric form of line in 3D space.
/// </summary>
[ImmutableObject(true)]
public class ParametricLine3D 
{
  /// <summary>
  /// Gets the location point.
  /// </summary>
  public Point3D L0 { get; }

  /// <summary>
  /// Gets the line vector.
  /// </summary>
  public Vector3D L { get; }

  /// <summary>
  /// Initializes the three dimensional line instance
  /// </summary>
  public ParametricLine3D(Point3D l0, Vector3D l)
  {
    L0 = l0;
    L = l;
  }

  /// <summary>
  /// Creates the parametric line from two points.
  /// </summary>
  [Pure]
  public static ParametricLine3D CreateFromPoints(Point3D l0, Point3D l1)
  {
    Vector3D l = l1 - l0;
    return new ParametricLine3D(l0, l);
  }

  /// <summary>
  /// Returns a point on this line for the specified <paramref name="d"/>.
  /// </summary>
  /// <remarks>
  /// The result is L0 + L * d.
  /// </remarks>
  [Pure]
  public Point3D GetPoint(double d)
  {
    return L0 + d * L;
  }

  /// <summary>
  /// Returns the new point projected onto the infinite line defined by this 3D line.
  /// </summary>
  [Pure]
  public Point3D GetProjectedPoint(Point3D p)
  {
    Vector3D v = p - L0;
    double t = v.Dot(L);
    double lenSq = L.SquaredLength;

    // Near-zero direction vectors return the anchor point itself instead of dividing by a tiny
    // length.
    if (lenSq < 1e-12)
    {
      return L0; // degenerate case
    }

    // This is the same as projecting p - L0 onto L and dividing by |L|². For example, with L =
    // (2,0,0) and p - L0 = (1,3,0), the result is L0 + (1,0,0).
    return L0 + L * (t / lenSq);
  }

  /// <summary>
  /// Converts this line to a real geometric line.
  /// </summary>
  /// <param name="d">The resulting param value used to compute the geometric line endpoint.</param>
  [Pure]
  public Line3D ToLine3D(double d = 1d)
  {
    // The default d = 1 puts the end point at L0 + L, which reproduces the original points when
    // the line was built with CreateFromPoints.
    return new Line3D(L0, GetPoint(d));
  }

  /// <summary>
  /// Returns a string representation of this instance.
  /// </summary>
  public override string ToString()
  {
    return $"L0={L0} L={L}";
  }
}
