using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Lines;

/// <summary>
/// Represents a three dimensional line with exact <see cref="double"/> coordinates.
/// </summary>
[Serializable]
[DataContract(Name = "Line3D", Namespace = "")]
public readonly struct Line3D : IApproxEquatable<Line3D>
{
  /// <summary>
  /// Represents an uninitialized line (all fields equal to 0.0.
  /// </summary>
  public static readonly Line3D Zero = default;

  /// <summary>
  /// The first point of the line.
  /// </summary>
  [DataMember(Name = "Pt0", IsRequired = true)]
  public readonly Point3D Pt0;

  /// <summary>
  /// The second point of the line.
  /// </summary>
  [DataMember(Name = "Pt1", IsRequired = true)]
  public readonly Point3D Pt1;

  /// <summary>
  /// Constructs the new instance.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public Line3D(double pt0X, double pt0Y, double pt0Z, double pt1X, double pt1Y, double pt1Z)
  {
    Pt0 = new Point3D(pt0X, pt0Y, pt0Z);
    Pt1 = new Point3D(pt1X, pt1Y, pt1Z);
  }

  /// <summary>
  /// Constructs the new instance.
  /// </summary>
  /// <param name="pt0">The first point of the line.</param>
  /// <param name="pt1">The second point of the line.</param>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public Line3D(Point3D pt0, Point3D pt1)
  {
    Pt0 = pt0;
    Pt1 = pt1;
  }

  /// <summary>
  /// Creates the new instance from the point and the vector.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public Line3D(Point3D pt0, Vector3D vector)
  {
    Pt0 = pt0;
    Pt1 = pt0 + vector;
  }

  /// <summary>
  /// Returns the new line with the <see cref="Pt0"/> and <see cref="Pt1"/> values projected to XY plane by
  /// ignoring the Z value.
  /// </summary>
  [Pure]
  public Line2D ToLine2D()
  {
    return new Line2D(Pt0.ToPoint2DNoZ(), Pt1.ToPoint2DNoZ());
  }

  /// <summary>
  /// Gets the length of the line.
  /// </summary>
  public double Length => Pt1.DistanceTo(Pt0);

  /// <summary>
  /// Gets vector of this segment.
  /// </summary>
  /// <returns>The vector with the difference of <see cref="Pt1"/> and <see cref="Pt0"/>.</returns>
  [Pure]
  public Vector3D GetVector()
  {
    return new Vector3D(Pt1.X - Pt0.X, Pt1.Y - Pt0.Y, Pt1.Z - Pt0.Z);
  }

  /// <summary>
  /// Returns the distance from the point to the line.
  /// </summary>
  [Pure]
  public double GetDistanceToPoint(Point3D pt)
  {
    // The distance is measured to the infinite line, not to the segment. A zero-length segment
    // leads to division by zero inside GetProjectedPoint.
    Point3D projectedPoint = GetProjectedPoint(pt);
    return (pt - projectedPoint).Length;
  }
  
  /// <summary>
  /// Returns the new point projected onto the infinite line defined by this segment.
  /// </summary>
  [Pure]
  public Point3D GetProjectedPoint(Point3D pt)
  {
    Point3D ab = new Point3D(Pt1.X - Pt0.X, Pt1.Y - Pt0.Y, Pt1.Z - Pt0.Z);
    Point3D ws = new Point3D(pt.X - Pt0.X, pt.Y - Pt0.Y, pt.Z - Pt0.Z);

    double t = ab.X * ws.X + ab.Y * ws.Y + ab.Z * ws.Z;
    // The reciprocal is taken once and multiplied three times. A zero-length segment makes this
    // value infinite, and the result then comes out as NaN.
    double denom = 1d / (ab.X * ab.X + ab.Y * ab.Y + ab.Z * ab.Z);

    return new Point3D(Pt0.X + (t * ab.X)*denom, Pt0.Y + (t * ab.Y)*denom, Pt0.Z + (t * ab.Z)*denom);
  }

  /// <summary>
  /// Computes the end point when a line with a start point at this end point and with the specified length and the line vector
  /// is requested.
  /// </summary>
  [Pure]
  public Point3D GetEndPointForLength(double requestedLength)
  {
    return Pt0 + GetVector().GetScaledVector(requestedLength);
  }

  /// <summary>
  /// Computes points on the line that divides a line in a way that resulting segments have the same lengths.
  /// </summary>
  /// <param name="dividerCount">The number of resulting points when a line is split in the specified number of equally long parts.</param>
  [Pure]
  public Point3D[] GetDivisionPoints(int dividerCount)
  {
    if (dividerCount < 0)
      throw new ArgumentOutOfRangeException(nameof(dividerCount));

    Vector3D v = GetVector();
    Point3D[] pts = new Point3D[dividerCount];
    for (int i = 0; i < dividerCount; i++)
    {
      double position = ((double) (i + 1)) / (dividerCount + 1);
      pts[i] = Pt0 + position * v;
    }
    return pts;
  }

  /// <summary>
  /// Computes the intersections of two lines both represented as points and vectors.
  /// </summary>
  /// <returns>True if the were successfully computed.</returns>
  /// <param name="line0">First line.</param>
  /// <param name="line1">Second line.</param>
  /// <param name="resultSegmentPoint0">The resulting point from the <paramref name="line0"/>.</param>
  /// <param name="resultSegmentPoint1">The resulting point from the <paramref name="line1"/>.</param>
  [Pure]
  public static bool CalculateLineLineIntersection(Line3D line0, Line3D line1, out Point3D resultSegmentPoint0,
    out Point3D resultSegmentPoint1)
  {
    //https://math.stackexchange.com/questions/846054/closest-points-on-two-line-segments

    var dv = line1.GetVector();
    // The float epsilon is compared with squared lengths, so very short segments are treated as
    // points.
    if (dv.SquaredLength < float.Epsilon)
    {
      // line1 is like a point
      resultSegmentPoint0 = Point3D.Zero;
      resultSegmentPoint1 = Point3D.Zero;
      return false;
    }

    var du = line0.GetVector();
    if (du.SquaredLength < float.Epsilon)
    {
      // line0 is like a point
      resultSegmentPoint0 = Point3D.Zero;
      resultSegmentPoint1 = Point3D.Zero;
      return false;
    }

    Point3D p = line0.Pt0;
    Point3D q = line1.Pt0;
    Vector3D w = p-q;
    double d = w.X * dv.X + w.Y * dv.Y + w.Z * dv.Z;
    double e = du.X * dv.X + du.Y * dv.Y + du.Z * dv.Z;
    double b = w.X * du.X + w.Y * du.Y + w.Z * du.Z;
    double a = dv.X * dv.X + dv.Y * dv.Y + dv.Z * dv.Z;
    // c = |du|²|dv|² - (du·dv)², which is zero only for parallel directions. The result does not
    // depend on segment bounds.
    double c = (du.X * du.X + du.Y * du.Y + du.Z * du.Z) * a - e * e;

    if (Math.Abs(c) < 1e-9 * (du.X * du.X + du.Y * du.Y + du.Z * du.Z) * a)
    {
      // the lines are likely parallel
      resultSegmentPoint0 = Point3D.Zero;
      resultSegmentPoint1 = Point3D.Zero;
      return false;

    }

    // s and t are the parameters of the closest points on the infinite lines. They are not
    // clamped, so the points can lie outside both segments.
    var s = (d*e - b*a)/c; //Point on line0
    var t = (d + e * s) / a; //Point on line1

    resultSegmentPoint0 = new Point3D(p.X + s * du.X, p.Y + s * du.Y, p.Z + s * du.Z);
    resultSegmentPoint1 = new Point3D(q.X + t * dv.X, q.Y + t * dv.Y, q.Z + t * dv.Z);

    return true;
  }

  /// <summary>
  /// Gets the intersection of two segments.
  /// </summary>
  /// <param name="other">The other segment.</param>
  /// <param name="maxLinesDistance">The desired max distance from closest points of the lines. If the minimal distance is greater, then null is returned.
  /// The default value means any distance.</param>
  /// <returns>Null if they do not intersect.</returns>
  [Pure]
  public Point3D? GetIntersection(Line3D other, double maxLinesDistance = double.MaxValue)
  {
    bool intersects = CalculateLineLineIntersection(this, other, out var a, out var b);

    if(!intersects)
      return null;

    if (a.DistanceTo(b) > maxLinesDistance)
      return null;

    // The midpoint of the two closest points is returned, so it may lie on neither line when they
    // are skew.
    return (a + b) * 0.5;
  }

  /// <summary>
  /// Computes the closest point on the line defined by <paramref name="p0"/> and <paramref name="d0"/> to the other line
  /// defined by <paramref name="p1"/> and <paramref name="d1"/>.
  /// </summary>
  [Pure]
  public static Point3D ClosestPointOnLineToLine(Point3D p0, Vector3D d0, Point3D p1, Vector3D d1)
  {
    Vector3D w = p0 - p1;
    double a = d0.Dot(d0);
    double b = d0.Dot(d1);
    double c = d1.Dot(d1);
    double d = d0.Dot(w);
    double e = d1.Dot(w);
    double denom = a * c - b * b;
    // For parallel lines, p0 is projected onto d1's direction using d0 alone. If d0 is a zero
    // vector, a is 0 and this divides by zero.
    double t = Math.Abs(denom) < 1e-9 ? -d / a : (b * e - c * d) / denom;

    return p0 + t * d0;
  }

  /// <summary>
  /// Computes and returns the middle point of this segment.
  /// </summary>
  /// <returns>The computed middle point.</returns>
  [Pure]
  public Point3D GetMiddlePoint()
  {
    return new Point3D((Pt0.X + Pt1.X) * 0.5, (Pt0.Y + Pt1.Y) * 0.5, (Pt0.Z + Pt1.Z) * 0.5);
  }

  ///<inheritdoc/>
  public override string ToString()
  {
    return $"({Pt0}) -> ({Pt1})";
  }

  /// <inheritdoc />
  [Pure]
  public bool AlmostEqual(Line3D other, double epsilon = MathUtilities.Eps1EM6)
  {
    return Pt0.AlmostEqual(other.Pt0, epsilon) && Pt1.AlmostEqual(other.Pt1, epsilon);
  }
}
