using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Lines;

/// <summary>
/// Represents a two dimensional line with exact <see cref="double"/> coordinates.
/// </summary>
[Serializable, DataContract(Name = "Line2D", Namespace = "")]
public readonly struct Line2D : IApproxEquatable<Line2D>
{
  public static readonly Line2D Zero = default;

  /// <summary>
  /// The start point of the line segment.
  /// </summary>
  [DataMember(Name = "Pt0", IsRequired = true)]
  public readonly Point2D Pt0;

  /// <summary>
  /// The end point of the line segment.
  /// </summary>
  [DataMember(Name = "Pt1", IsRequired = true)]
  public readonly Point2D Pt1;

  /// <summary>
  /// Creates the new instance of the <see cref="Line2D"/> class.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public Line2D(double pt0X, double pt0Y, double pt1X, double pt1Y)
  {
    Pt0 = new Point2D(pt0X, pt0Y);
    Pt1 = new Point2D(pt1X, pt1Y);
  }

  /// <summary>
  /// Creates the new instance of the <see cref="Line2D"/> class.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public Line2D(Point2D pt0, Point2D pt1)
  {
    Pt0 = pt0;
    Pt1 = pt1;
  }

  /// <summary>
  /// Initializes the segment line from a point and a vector.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public Line2D(Point2D pt0, Vector2D vector)
  {
    Pt0 = pt0;
    Pt1 = pt0 + vector;
  }

  /// <summary>
  /// Converts the current line 2D to geometrically equal line 3D.
  /// </summary>
  [Pure]
  public Line3D ToLine3D()
  {
    // Both points get Z = 0, so the 3D line lies in the XY plane.
    return new Line3D(Pt0.ToPoint3D(0), Pt1.ToPoint3D(0));
  }

  /// <summary>
  /// Gets the length of the line.
  /// </summary>
  public double Length => Pt1.DistanceTo(Pt0);

  /// <summary>
  /// Gets the squared length of the line.
  /// </summary>
  public double SquaredLength => Pt1.SquaredDistanceTo(Pt0);

  /// <summary>
  /// Gets an implicit line representation of the current parametric line.
  /// </summary>
  [Pure]
  public ImplicitLine2D ToImplicitLine2D()
  {
    return ImplicitLine2D.FromLine2D(this);
  }

  /// <summary>
  /// Gets a parametric line representation of the current line.
  /// </summary>
  [Pure]
  public ParametricLine2D ToParametricLine2D(bool normalize)
  {
    return ParametricLine2D.FromLine2D(this, normalize);
  }

  /// <summary>
  /// Gets a hesse line representation of the current line.
  /// </summary>
  [Pure]
  public HesseLine2D ToHesseLine2D(bool normalize)
  {
    return HesseLine2D.CreateFrom(this, normalize);
  }

  /// <summary>
  /// Gets the line vector.
  /// </summary>
  [Pure]
  public Vector2D GetVector()
  {
    return new Vector2D(Pt1.X - Pt0.X, Pt1.Y - Pt0.Y);
  }

  /// <summary>
  /// Gets the line normal vector (rotated counter-clock wise by 90°).
  /// </summary>
  [Pure]
  public Line2D GetNormal()
  {
    return new Line2D(Pt0, GetVector().GetNormal());
  }

  /// <summary>
  /// Gets the line normal vector normal vector rotated clock wise by 90°.
  /// </summary>
  [Pure]
  public Line2D GetNormalCw()
  {
    return new Line2D(Pt0, GetVector().GetNormalCw());
  }

  /// <summary>
  /// Returns the new line that is created by rounding this line to integer coordinates towards zero.
  /// </summary>
  [Pure]
  public Line2I ToLine2I()
  {
    // Coordinates are truncated toward zero rather than rounded to the nearest integer, so 1.9
    // becomes 1 and -1.9 becomes -1.
    return new Line2I(Pt0.RoundTowardsZero(), Pt1.RoundTowardsZero());
  }

  /// <summary>
  /// Returns the distance from the point to the line.
  /// </summary>
  [Pure]
  public double GetDistanceToPoint(Point2D pt)
  { 
    Vector2D v = GetVector();
    double length = v.Length;
    // A segment with both ends equal has no direction, so the distance falls back to the distance
    // from that single point.
    if (length == 0)
      return pt.DistanceTo(Pt0);

    // Twice the signed area of the triangle Pt0, Pt1, pt divided by the base length gives the
    // perpendicular distance, measured to the infinite line through the segment rather than to the
    // segment itself.
    return Math.Abs(v.Y*pt.X - v.X*pt.Y + Pt1.X*Pt0.Y - Pt1.Y*Pt0.X) / length;
  }
  
  /// <summary>
  /// Returns the new point projected onto the infinite line defined by this segment.
  /// </summary>
  [Pure]
  public Point2D GetProjectedPoint(Point2D pt)
  {
    Point2D ab = new Point2D(Pt1.X - Pt0.X, Pt1.Y - Pt0.Y);
    Point2D ws = new Point2D(pt.X - Pt0.X, pt.Y - Pt0.Y);

    // t is the dot product of the segment vector with the vector to the point, and t / denom is
    // the position along the segment, with 0 at Pt0 and 1 at Pt1. For example, with a segment from
    // (0,0) to (2,0) and the point (1,5), t = 2 and denom = 4, which gives the projected point
    // (1,0).
    double t = ab.X * ws.X + ab.Y * ws.Y;
    double denom = ab.X * ab.X + ab.Y * ab.Y;

    // Like GetDistanceToPoint, a zero-length segment yields its single point.
    if (denom == 0)
      return Pt0;

    return new Point2D(Pt0.X + (t * ab.X) / denom, Pt0.Y + (t * ab.Y) / denom);
  }

  /// <summary>
  /// Returns the point position against this line (uses just the first point of the line).
  /// </summary>
  /// <param name="c">The point to check against this line.</param>
  /// <returns>If the value is positive the point is on the left of this line, if it's zero then it's on the line itself,
  /// in all other cases it's on the right.</returns>
  [Pure]
  public double GetPointPosition(Point2D c)
  {
    // This is the 2D cross product of the segment vector and the vector from Pt0 to c. Its
    // magnitude is twice the triangle area, so only the sign is meaningful as a side test.
    return (Pt1.X - Pt0.X) * (c.Y - Pt0.Y) - (Pt1.Y - Pt0.Y) * (c.X - Pt0.X);
  }

  /// <summary>
  /// Computes the end point when a line with a start point at this end point and with the specified length and the line vector
  /// is requested.
  /// </summary>
  [Pure]
  public Point2D GetEndPointForLength(double requestedLength)
  {
    // The vector is handed to GetScaled, whose meaning for requestedLength decides whether the
    // result lies requestedLength away from Pt0.
    return Pt0 + GetVector().GetScaled(requestedLength);
  }

  /// <summary>
  /// Computes points on the line that divides a line in a way that resulting segments have the same lengths.
  /// </summary>
  /// <param name="dividerCount">
  /// The number of resulting points when a line is split in the specified number of equally long parts.
  ///</param>
  [Pure]
  public Point2D[] GetDivisionPoints(int dividerCount)
  {
    if (dividerCount < 0)
      throw new ArgumentOutOfRangeException(nameof(dividerCount));

    Vector2D v = GetVector();
    Point2D[] pts = new Point2D[dividerCount];
    for (int i = 0; i < dividerCount; i++)
    {
      // The points are spread at i/(n+1) along the segment, so the endpoints are never included.
      // For example, with n = 3 the points sit at 0.25, 0.5 and 0.75. With n = 0 the result is an
      // empty array.
      double position = ((double) (i + 1)) / (dividerCount + 1);
      pts[i] = Pt0 + v * position;
    }
    return pts;
  }


  /// <summary>
  /// Determines, if two line segments are intersecting in their inner space.
  /// </summary>
  /// <param name="p">First line.</param>
  /// <param name="q">Second line.</param>
  /// <returns>True when intersecting.</returns>
  [Pure]
  public static bool DoLinesIntersectInternal(Line2D p, Line2D q)
  {
    Vector2D vecP = p.GetVector();
    Vector2D vecQ = q.GetVector();

    double cross = vecP.Cross(vecQ);

    // If lines are parallel (cross == 0), they don't intersect in standard sense  
    if (Math.Abs(cross) < 1E-9)
      return false;

    Vector2D vecDelta = (Vector2D) (q.Pt0 - p.Pt0);

    // t is the fraction along p and u is the fraction along q at which the two infinite lines
    // cross.
    double t = vecDelta.Cross(vecQ) / cross;
    double u = vecDelta.Cross(vecP) / cross;

    // Strict inequalities ensure no touching endpoints count as intersection  
    return t > 0 && t < 1 && u > 0 && u < 1;
  }

  /// <summary>
  /// Computes the intersection of two lines represented by this instance and other instance value.
  /// </summary>
  /// <param name="p">The instance that represents the first line.</param>
  /// <param name="q">The other line.</param>
  /// <param name="tolerance">The tolerance for comparison.</param>
  /// <param name="segmentsIntersect">True, when the line segments intersect. If false, the intersection can be determined.
  /// In that case, the <paramref name="closestP0"/> and <paramref name="closestP1"/> will equal to the closest mutual points.</param>
  /// <param name="closestP0">The resulting point on this line that is closest to the resulting <paramref name="other"/>.</param>
  /// <param name="closestP1">The resulting point on the <paramref name="other"/> that is closest to the resulting this.</param>
  [Pure]
  public static Point2D? Intersect(Line2D p, Line2D q, out bool segmentsIntersect, out Point2D? closestP0, out Point2D? closestP1,
    double tolerance = 1E-6)
  {
    Vector2D vecP = p.GetVector();
    Vector2D vecQ = q.GetVector();

    double cross = vecP.Cross(vecQ);
    // Parallel or collinear lines leave the out points null, even when collinear segments overlap.
    if (Math.Abs(cross) < tolerance)
    {
      // lines are parallel (or collinear)  
      segmentsIntersect = false;
      closestP0 = null;
      closestP1 = null;
      return null;
    }

    // Line A: P + t*r  
    // Line B: Q + u*s  
    // Solve for intersection when P + t*r = Q + u*s  

    Vector2D vecDelta = (Vector2D) (q.Pt0 - p.Pt0);

    // t = (QP × s) / (r × s)  
    // u = (QP × r) / (r × s)  
    double t = vecDelta.Cross(vecQ) / cross;
    double u = vecDelta.Cross(vecP) / cross;

    // The crossing of the infinite lines is returned even when it lies outside both segments.
    // Callers must check segmentsIntersect.
    Point2D intersection = p.Pt0 + vecP * t;

    // Check if intersection lies within both line segments  
    segmentsIntersect = t >= 0 && t <= 1 && u >= 0 && u <= 1;

    // If not clamped, find closest points  
    t = MathUtilities.Clamp(t, 0, 1);
    Point2D pointOnLineA = p.Pt0 + vecP * t;
    u = MathUtilities.Clamp(((pointOnLineA.X - q.Pt0.X) * vecQ.X + (pointOnLineA.Y - q.Pt0.Y) * vecQ.Y) /
      (vecQ.X * vecQ.X + vecQ.Y * vecQ.Y), 0, 1);
    Point2D pointOnLineB = q.Pt0 + vecQ * u;
    t = MathUtilities.Clamp(((pointOnLineB.X - p.Pt0.X) * vecP.X + (pointOnLineB.Y - p.Pt0.Y) * vecP.Y) /
      (vecP.X * vecP.X + vecP.Y * vecP.Y), 0, 1);
    pointOnLineA = p.Pt0 + vecP * t;

    closestP0 = pointOnLineA;
    closestP1 = pointOnLineB;

    return intersection;
  }

  /// <summary>
  /// Computes the intersection of two lines represented by this instance and other instance value.
  /// </summary>
  /// <param name="other">The other line to compute the intersection with.</param>
  /// <param name="tolerance">The tolerance for comparison.</param>
  /// <param name="segmentsIntersect">True, when the line segments intersect. If false, the intersection can be determined.
  /// In that case, the <paramref name="closestP0"/> and <paramref name="closestP1"/> will equal to the closest mutual points.</param>
  /// <param name="closestP0">The resulting point on this line that is closest to the resulting <paramref name="other"/>.</param>
  /// <param name="closestP1">The resulting point on the <paramref name="other"/> that is closest to the resulting this.</param>
  [Pure]
  public Point2D? GetIntersection(Line2D other, out bool segmentsIntersect, out Point2D? closestP0, out Point2D? closestP1,
    double tolerance = 1E-6)
  {
    Point2D? intersection = Intersect(this, other, out segmentsIntersect, out closestP0, out closestP1, tolerance);
    return intersection;
  }

  /// <summary>
  /// Gets the intersection of two segments.
  /// </summary>
  /// <returns>Null if they do not intersect.</returns>
  [Pure]
  public Point2D? GetSegmentIntersection(Line2D other, double tolerance = 1E-6)
  {
    var intersection = GetIntersection(other, out var intersects, out _, out _, tolerance);
    // Touching at an endpoint counts as an intersection here, because Intersect uses inclusive
    // bounds, unlike DoLinesIntersectInternal.
    return intersects ? intersection : null;
  }

  /// <summary>
  /// Computes and returns the middle point of this segment.
  /// </summary>
  /// <returns>The computed middle point.</returns>
  [Pure]
  public Point2D GetMiddlePoint()
  {
    return new Point2D((Pt0.X + Pt1.X) * 0.5, (Pt0.Y + Pt1.Y) * 0.5);
  }

  ///<summary>Returns the result of translating line by given adding point to Pt0 and Pt1.</summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static Line2D operator +(Line2D left, Point2D right)
  {
    return new Line2D(left.Pt0 + right, left.Pt1 + right);
  }

  ///<summary>Subtracts the coordinates of a point and line and returns a line with the given results.</summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static Line2D operator -(Line2D left, Point2D right)
  {
    return new Line2D(left.Pt0 - right, left.Pt1 - right);
  }

  ///<inheritdoc/>
  public override string ToString()
  {
    return $"({Pt0}) -> ({Pt1})";
  }

  /// <inheritdoc />
  [Pure]
  public bool AlmostEqual(Line2D other, double epsilon = MathUtilities.Eps1EM6)
  {
    return Pt0.AlmostEqual(other.Pt0, epsilon) && Pt1.AlmostEqual(other.Pt1, epsilon);
  }
}
