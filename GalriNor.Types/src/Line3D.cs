using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using JetBrains.Annotations;

namespace GalriNor.Types
{
    /// <summary>
    /// Immutable segment from Pt0 to Pt1. Most queries treat it as an infinite line through both
    /// points, so results may lie beyond the endpoints.
    /// </summary>
    [DataContract(Name = "Line3D", Namespace = "")]
    [Serializable]
    public readonly struct Line3D : IApproxEquatable<Line3D>
    {
        [DataMember(IsRequired = true, Name = "Pt0")]
        public readonly Point3D Pt0;
        [DataMember(IsRequired = true, Name = "Pt1")]
        public readonly Point3D Pt1;

        [PublicAPI]
        public static readonly Line3D Zero = new Line3D(Point3D.Zero, Point3D.Zero);

        /// <summary>
        ///     Creates an instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Line3D(double pt0X, double pt0Y, double pt0Z, double pt1X, double pt1Y, double pt1Z)
        {
            Pt0 = new Point3D(pt0X, pt0Y, pt0Z);
            Pt1 = new Point3D(pt1X, pt1Y, pt1Z);
        }

        /// <summary>
        ///     Creates an instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Line3D(Point3D pt0, Point3D pt1)
        {
            Pt0 = pt0;
            Pt1 = pt1;
        }

        /// <summary>
        ///     Creates an instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Line3D(Point3D pt0, Vector3D vector)
        {
            Pt0 = pt0;
            // Pt1 is the tip of the vector placed at pt0, so GetVector() returns the same vector
            // back (up to rounding).
            Pt1 = pt0 + vector;
        }

        [PublicAPI]
        [Pure]
        public Line2D ToLine2D()
        {
            // Drops Z and keeps X and Y as they are. A segment seen end-on along Z collapses to a
            // single 2D point.
            return new Line2D(Pt0.ToPoint2DNoZ(), Pt1.ToPoint2DNoZ());
        }

        [PublicAPI]
        public double Length => Pt1.DistanceTo(Pt0);

        /// <summary>
        ///     Returns a vector calculated by subtracting coordinates.
        /// </summary>
        /// <returns>Vector from <see cref="Pt0" /> to <see cref="Pt1" />.</returns>
        [PublicAPI]
        [Pure]
        public Vector3D GetVector()
        {
            return new Vector3D(Pt1.X - Pt0.X, Pt1.Y - Pt0.Y, Pt1.Z - Pt0.Z);
        }

        /// <summary>
        ///     Gets a perpendicular distance from the specified <paramref name="pt" />
        ///     to this <see cref="Line3D" />.
        /// </summary>
        [PublicAPI]
        [Pure]
        public double GetDistanceToPoint(Point3D pt)
        {
            // The distance is measured to the infinite line, not the segment. A point past Pt1 is
            // measured to its projection, not to Pt1.
            var pProj = GetProjectedPoint(pt);
            var relVector = pt - pProj;
            return relVector.Length;
        }

        /// <summary>
        ///     Projects the specified <paramref name="pt" /> onto this <see cref="Line3D" />.
        ///     The result may lie outside of this line segment.
        /// </summary>
        [PublicAPI]
        [Pure]
        public Point3D GetProjectedPoint(Point3D pt)
        {
            // The line direction is stored as a Point3D only to carry three components; it is not
            // a position.
            var lDelta = new Point3D(Pt1.X - Pt0.X, Pt1.Y - Pt0.Y, Pt1.Z - Pt0.Z);
            var ptDelta = new Point3D(pt.X - Pt0.X, pt.Y - Pt0.Y, pt.Z - Pt0.Z);

            var dotProduct = lDelta.X * ptDelta.X + lDelta.Y * ptDelta.Y + lDelta.Z * ptDelta.Z;
            // This holds the reciprocal of the squared length, despite the name. If Pt0 equals
            // Pt1, this is 1/0 = infinity and the result becomes NaN.
            var squaredLength = 1 / (lDelta.X * lDelta.X + lDelta.Y * lDelta.Y + lDelta.Z * lDelta.Z);

            // Pt0 + (d·p / |d|²)·d. Example: Pt0=(0,0,0), Pt1=(2,0,0), pt=(1,5,0) gives dot 2,
            // reciprocal 0.25, result (1,0,0).
            return new Point3D(
                Pt0.X + dotProduct * lDelta.X * squaredLength,
                Pt0.Y + dotProduct * lDelta.Y * squaredLength,
                Pt0.Z + dotProduct * lDelta.Z * squaredLength);
        }

        /// <summary>
        ///     Returns a point on the line (may be beyond the defined line segment)
        ///     having the specified length from the point <see cref="Pt0" />.
        /// </summary>
        [PublicAPI]
        [Pure]
        public Point3D GetEndPointForLength(double requestedLength)
        {
            return Pt0 + GetVector().GetScaledVector(requestedLength);
        }

        /// <summary>
        ///     Returns points on the line segment.
        /// </summary>
        /// <param name="dividerCount">
        ///     How many interval division lines to create between <see cref="Pt0" /> and
        ///     <see cref="Pt1" />.
        /// </param>
        /// <returns>Division points that are in order between <see cref="Pt0" /> and <see cref="Pt1" />.</returns>
        [PublicAPI]
        [Pure]
        public Point3D[] GetDivisionPoints(int dividerCount)
        {
            // Zero is allowed and yields an empty array.
            if (dividerCount < 0)
                throw new ArgumentOutOfRangeException(nameof(dividerCount));

            var v = GetVector();
            var divPts = new Point3D[dividerCount];

            for (var i = 0; i < dividerCount; i++)
            {
                // The fractions are 1/(n+1) through n/(n+1), so the endpoints are never included.
                // Example: n=3 gives k = 0.25, 0.5, 0.75.
                var k = (double)(i + 1) / (dividerCount + 1);
                divPts[i] = Pt0 + k * v;
            }

            return divPts;
        }

        /// <summary>
        ///     Returns true if a real intersection was found.
        /// </summary>
        /// <param name="line0">Line 0.</param>
        /// <param name="line1">Line 1.</param>
        /// <param name="resultSegmentPoint0">P0 of the segment that is perpendicular to both input lines.</param>
        /// <param name="resultSegmentPoint1">P1 of the segment that is perpendicular to both input lines.</param>
        [PublicAPI]
        [Pure]
        public static bool CalculateLineLineIntersection(Line3D line0, Line3D line1,
            out Point3D resultSegmentPoint0, out Point3D resultSegmentPoint1)
        {
            // Each segment must have a nonzero direction. A degenerate segment returns false with
            // both outputs set to Point3D.Zero.
            var v1 = line1.GetVector();
            if (v1.SquaredLength < double.Epsilon)
            {
                resultSegmentPoint0 = Point3D.Zero;
                resultSegmentPoint1 = Point3D.Zero;
                return false;
            }
            
            var v0 = line0.GetVector();
            if (v0.SquaredLength < double.Epsilon)
            {
                resultSegmentPoint0 = Point3D.Zero;
                resultSegmentPoint1 = Point3D.Zero;
                return false;
            }

            var p0 = line0.Pt0;
            var p1 = line1.Pt0;

            // Closest points of two infinite lines: minimise |p0 + t·v0 − (p1 + s·v1)|.
            var u = p0 - p1;

            var vu1 = u.X * v1.X + u.Y * v1.Y + u.Z * v1.Z;
            var vu0 = v1.X * v0.X + v1.Y * v0.Y + v1.Z * v0.Z;
            var uv0 = u.X * v0.X + u.Y * v0.Y + u.Z * v0.Z;
            var v1LenSq = v1.X * v1.X + v1.Y * v1.Y + v1.Z * v1.Z;
            // This is |v0|²|v1|² − (v0·v1)², which is zero when the lines are parallel. That case
            // also returns false.
            var v0v1Len0 = (v0.X * v0.X + v0.Y * v0.Y + v0.Z * v0.Z) * v1LenSq - vu0 * vu0;

            if (Math.Abs(v0v1Len0) <= 1e-12 * v0.SquaredLength * v1LenSq)
            {
                resultSegmentPoint0 = Point3D.Zero;
                resultSegmentPoint1 = Point3D.Zero;
                return false;
            }

            // t is the parameter along line0 and s is the parameter along line1. Neither is
            // clamped to [0,1], so the closest points may lie outside both segments.
            var t = (vu1 * vu0 - uv0 * v1LenSq) / v0v1Len0;
            var s = (vu1 + vu0 * t) / v1LenSq;

            resultSegmentPoint0 = new Point3D(
                p0.X + t * v0.X,
                p0.Y + t * v0.Y,
                p0.Z + t * v0.Z);

            resultSegmentPoint1 = new Point3D(
                p1.X + s * v1.X,
                p1.Y + s * v1.Y,
                p1.Z + s * v1.Z);

            return true;
        }

        /// <summary>
        ///     Returns the approximate intersection of two lines as <see cref="Point3D" />,
        ///     or null if there is no solution.
        ///     It is calculated as the middle of the shortest segment that is perpendicular to both input lines.
        /// </summary>
        /// <param name="other">Other line.</param>
        /// <param name="maxLinesDistance">
        ///     Maximum distance between the two lines.
        ///     Exceeding this limit will return null.
        /// </param>
        [PublicAPI]
        [Pure]
        public Point3D? GetIntersection(Line3D other, double maxLinesDistance = double.MaxValue)
        {
            // Returns null for degenerate or parallel input. Otherwise returns the midpoint of the
            // shortest connecting segment. With the default limit, any non-parallel pair yields a
            // point.
            if (!CalculateLineLineIntersection(this, other, out var s0, out var s1))
            {
                return null;
            }
            else if (s0.DistanceTo(s1) > maxLinesDistance)
            {
                return null;
            }

            return (s0 + s1) * 0.5;
        }

        [PublicAPI]
        [Pure]
        public Point3D GetMiddlePoint()
        {
            return new Point3D((Pt0.X + Pt1.X) * 0.5, (Pt0.Y + Pt1.Y) * 0.5, (Pt0.Z + Pt1.Z) * 0.5);
        }

        public override string ToString()
        {
            return $"({Pt0}) -> ({Pt1})";
        }

        [PublicAPI]
        [Pure]
        public bool AlmostEqual(Line3D other, double epsilon = 1e-6)
        {
            // Endpoint order matters. A segment and its reverse are not considered almost equal.
            return Pt0.AlmostEqual(other.Pt0, epsilon) && Pt1.AlmostEqual(other.Pt1, epsilon);
        }
    }
}
