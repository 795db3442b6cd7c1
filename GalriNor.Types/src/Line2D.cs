using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using GalriNor.Types.ApproximateEquality;

namespace GalriNor.Types {
    [Serializable, DataContract(Name = "Line2D", Namespace = "")]
    public readonly struct Line2D : IApproxEquatable<Line2D> {
        public static readonly Line2D Zero = new Line2D(Point2D.Zero, Point2D.Zero);

        [DataMember(Name = "Pt0", IsRequired = true)]
        public readonly Point2D Pt0;
        [DataMember(Name = "Pt1", IsRequired = true)]
        public readonly Point2D Pt1;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Line2D(double pt0X, double pt0Y, double pt1X, double pt1Y) {
            Pt0 = new Point2D(pt0X, pt0Y);
            Pt1 = new Point2D(pt1X, pt1Y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Line2D(Point2D pt0, Point2D pt1) {
            this.Pt0 = pt0;
            this.Pt1 = pt1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Line2D(Point2D pt0, Vector2D vector) {
            this.Pt0 = pt0;
            this.Pt1 = pt0 + vector;
        }

        [Pure]
        public Line3D ToLine3D() => new Line3D(Pt0.ToPoint3D(), Pt1.ToPoint3D());

        public double Length => Pt1.DistanceTo(Pt0);
        public double SquaredLength => Pt1.SquaredDistanceTo(Pt0);

        [Pure]
        public ImplicitLine2D ToImplicitLine2D() => ImplicitLine2D.FromLine2D(this);

        [Pure]
        public ParametricLine2D ToParametricLine2D(bool normalize) => ParametricLine2D.FromLine2D(this, normalize);

        [Pure]
        public HesseLine2D ToHesseLine2D(bool normalize) => HesseLine2D.CreateFrom(this, normalize);

        /// <summary>
        /// Returns vector representing Line2D: [<paramref name="Pt1"/> - <paramref name="Pt0"/>].
        /// </summary>
        [Pure]
        public Vector2D GetVector() => new Vector2D(Pt1.X - Pt0.X, Pt1.Y - Pt0.Y);

        /// <summary>
        /// Returns normal to this.
        /// </summary>
        [Pure]
        public Line2D GetNormal() => new Line2D(Pt0, GetVector().GetNormal());

        /// <summary>
        /// Returns normal to this, rotated clockwise (in the world coordinates where Y grows downwards).
        /// </summary>
        [Pure]
        public Line2D GetNormalCw() => new Line2D(Pt0, GetVector().GetNormalCw());

        [Pure]
        public Line2I ToLine2I() => new Line2I(Pt0.RoundTowardsZero(), Pt1.RoundTowardsZero());

        [Pure]
        public double GetDistanceToPoint(Point2D pt) {
            var vector = GetVector();
            double div = vector.Length;
            // For a degenerate segment, this falls back to the distance from the single point.
            if (div == 0) return pt.DistanceTo(Pt0);
            // |cross product| divided by the length gives the distance to the infinite line, not
            // to the segment.
            return Math.Abs((vector.Y * pt.X - vector.X * pt.Y + Pt1.X * Pt0.Y - Pt1.Y * Pt0.X) / div);
        }

        /// <summary>
        /// Returns the closest point on Line2D for the provided <paramref name="pt"/>.
        /// </summary>
        [Pure]
        public Point2D GetProjectedPoint(Point2D pt) {
            // adopted from http://stackoverflow.com/questions/849211/shortest-distance-between-a-point-and-a-line-segment
            Point2D vector = new Point2D(Pt1.X - Pt0.X, Pt1.Y - Pt0.Y);
            // The point is projected onto the infinite line and is not clamped to the segment; a
            // zero-length segment yields its single point.
            Point2D ptSeg = new Point2D(pt.X - Pt0.X, pt.Y - Pt0.Y);
            double vectorDot = vector.X * ptSeg.X + vector.Y * ptSeg.Y;
            double vectorLenSquared = vector.X * vector.X + vector.Y * vector.Y;
            if (vectorLenSquared == 0) return Pt0;

            return new Point2D(Pt0.X + vectorDot * vector.X / vectorLenSquared,
                               Pt0.Y + vectorDot * vector.Y / vectorLenSquared);
        }

        /// <summary>
        /// Returns this cross-product: (line.Pt1 - line.Pt0) x (point - line.Pt0).
        /// If result is 0, the <paramref name="c"/> lies on the line; if less or greater than 0, then
        /// <paramref name="c"/> lies on different sides of line.
        /// </summary>
        [Pure]
        public double GetPointPosition(Point2D c) {
            // The sign follows the orientation of Pt0 to Pt1; swapping the endpoints flips it.
            return (Pt1.X - Pt0.X) * (c.Y - Pt0.Y) - (Pt1.Y - Pt0.Y) * (c.X - Pt0.X);
        }

        /// <summary>
        /// Returns end point for line [<paramref name="Pt1"/> - <paramref name="Pt0"/>] with the required length,
        /// which is measured in Platform format.
        /// </summary>
        /// <param name="requestedLength">Length measured by GetLinePointRho estimator.</param>
        /// <returns>Proper point according to requestedLength.</returns>
        [Pure]
        public Point2D GetEndPointForLength(double requestedLength) {
            // GetScaled's semantics are not shown here; the end point is Pt0 plus the scaled
            // direction.
            Vector2D vectorP1P2 = GetVector().GetScaled(requestedLength);
            return Pt0 + vectorP1P2;
        }

        [Pure]
        public Point2D[] GetDivisionPoints(int dividerCount) {
            if (dividerCount < 0) throw new ArgumentOutOfRangeException(nameof(dividerCount));
            var vector = GetVector();
            var result = new Point2D[dividerCount];
            for(int i = 0; i < dividerCount; i++) {
                // Interior points only: for example dividerCount 3 gives ratios 0.25, 0.5 and
                // 0.75, and excludes both endpoints.
                double dividerRatio = (double)(i+1) / (dividerCount+1);
                result[i] = Pt0 + vector * (dividerRatio);
            }
            return result;
        }

        /// <returns>Null if lines do not intersect; otherwise - point of intersection.</returns>
        [Pure]
        public Point2D? GetIntersection(Line2D other, out bool segmentsIntersect,
                                        out Point2D? closestP0, out Point2D? closestP1,
                                        double tolerance = 1e-6) {
            // algorithm is taken from https://stackoverflow.com/questions/563198/how-do-you-detect-where-two-line-segments-intersect
            double dx01 = this.Pt1.X - this.Pt0.X;
            double dy01 = this.Pt1.Y - this.Pt0.Y;

            double dx23 = other.Pt1.X - other.Pt0.X;
            double dy23 = other.Pt1.Y - other.Pt0.Y;

            double denominator = dy01 * dx23 - dx01 * dy23;
            // Parallel or collinear segments give null with no closest points, even when they
            // overlap.
            if (Math.Abs(denominator) < tolerance) {
                // lines are parallel / collinear
                segmentsIntersect = false;
                closestP0 = null;
                closestP1 = null;
                return null;
            }

            // segmentT and other_T are the parameters along this and the other segment; both lie
            // in [0;1] only for a true segment crossing.
            double segmentT = ((this.Pt0.X - other.Pt0.X) * dy23 + (other.Pt0.Y - this.Pt0.Y) * dx23) / denominator;
            double other_T = ((other.Pt0.X - this.Pt0.X) * dy01 + (this.Pt0.Y - other.Pt0.Y) * dx01) / -denominator;
            // The intersection is computed from the unclamped parameter, so it may lie on the
            // extended lines.
            var intersection = new Point2D(Pt0.X + dx01 * segmentT, Pt0.Y + dy01 * segmentT);
            segmentsIntersect = segmentT >= 0 && segmentT <= 1 && other_T >= 0 && other_T <= 1;

            // Clamping happens after the intersection test, so the closest points stay within each
            // segment.
            if (segmentT < 0) segmentT = 0;
            else if (segmentT > 1) segmentT = 1;
            if (other_T < 0) other_T = 0;
            else if (other_T > 1) other_T = 1;

            closestP0 = new Point2D(Pt0.X + dx01 * segmentT, Pt0.Y + dy01 * segmentT);
            closestP1 = new Point2D(other.Pt0.X + dx23 * other_T, other.Pt0.Y + dy23 * other_T);

            return intersection;
        }

        [Pure]
        public Point2D? GetSegmentIntersection(Line2D other, double tolerance = 1e-6) {
            var pt = GetIntersection(other, out bool segmentsIntersect, out _, out _, tolerance);
            // A point is returned only when both parameters fall inside their segments.
            return segmentsIntersect ? pt : null;
        }

        [Pure]
        public Point2D GetMiddlePoint() => new Point2D((Pt0.X + Pt1.X) * 0.5, (Pt0.Y + Pt1.Y) * 0.5);

        /// <summary>
        /// Returns line which is line equal to this translated by a point provided with <paramref name="right"/> parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Line2D operator +(Line2D left, Point2D right) => new Line2D(left.Pt0 + right, left.Pt1 + right);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Line2D operator -(Line2D left, Point2D right) => new Line2D(left.Pt0 - right, left.Pt1 - right);

        public override string ToString() => $"({Pt0}) -> ({Pt1})";

        [Pure]
        public bool AlmostEqual(Line2D other, double epsilon = 1e-6) {
            return Pt0.AlmostEqual(other.Pt0, epsilon) && Pt1.AlmostEqual(other.Pt1, epsilon);
        }
    }
}
