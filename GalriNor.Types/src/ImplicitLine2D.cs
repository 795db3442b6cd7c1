/*
 * Holds a line as A*x + B*y + C = 0, with coefficients that need not be unit length, and builds it
 * from a segment or a parametric line. It answers point, distance, projection, intersection and
 * bisector queries. Eval gives A*x + B*y + C, which is a true signed distance only after
 * Get1Normalized. GetDistanceToPoint and GetSquaredDistanceToPoint divide by the normal's length
 * so that they work on any scale. GetCentralLine and the area methods combine normalization,
 * intersection and the parametric form.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalriNor.Types {
    /// <summary>
    /// Implicit line2D representation: A*x+B*y+C = 0.
    /// </summary>
    [ImmutableObject(true)]
    public class ImplicitLine2D {
        public double A { get; }
        public double B { get; }
        public double C { get; }

        /// <summary>
        /// |B| &gt; |A| means the normal points mostly along Y, so the line runs mostly along X.
        /// </summary>
        public bool IsMoreHorizontal => Math.Abs(B) > Math.Abs(A);
        public Vector2D Normal => new Vector2D(A, B);

        public ImplicitLine2D(double a, double b, double c) {
            A = a;
            B = b;
            C = c;
        }

        [Pure]
        public static ImplicitLine2D FromLine2D(Line2D line) {
            double x1 = line.Pt0.X;
            double y1 = line.Pt0.Y;

            var normal = line.GetVector().GetNormal();
            double a = normal.X;
            double b = normal.Y;
            // C is chosen so that Pt0 gives Eval = 0. A and B keep the segment's length rather
            // than unit length.
            double c = -(a * x1 + b * y1);
            return new ImplicitLine2D(a, b, c);
        }

        [Pure]
        public static ImplicitLine2D FromParametricLine2D(ParametricLine2D line) {
            var gradNormal = line.V.GetNormal();
            double c = -(gradNormal.X * line.A0.X + gradNormal.Y * line.A0.Y);
            return new ImplicitLine2D(gradNormal.X, gradNormal.Y, c);
        }

        [Pure]
        public ParametricLine2D ToParametricLine(bool normalize) {
            // For a mostly horizontal line, picks the point at x = 0 through GetY; otherwise it
            // picks the point at y = 0 through GetX. Either way it divides by the larger of B and
            // A.
            return new ParametricLine2D(IsMoreHorizontal ? GetPointForHorizontalLine(0) : GetPointForVerticalLine(0),
                                        Normal.GetNormalCw(), normalize);
        }

        [Pure]
        public static ImplicitLine2D FromCoefficients(Point3D coeffs) => new ImplicitLine2D(coeffs.X, coeffs.Y, coeffs.Z);

        /// <summary>
        /// Creates normalized implicit line, such that A*A+B*B == 1.
        /// </summary>
        [Pure]
        public ImplicitLine2D Get1Normalized() {
            // A zero normal makes the reciprocal infinite, so every coefficient becomes infinite
            // or NaN.
            double lenDenominator = 1 / Normal.Length;
            return new ImplicitLine2D(A * lenDenominator, B * lenDenominator, C * lenDenominator);
        }

        [Pure]
        public ImplicitLine2D GetReversed() => new ImplicitLine2D(-A, -B, -C);

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double GetY(double x) => -(A * x + C) / B;

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double GetX(double y) => -(B * y + C) / A;

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Point2D GetPointForHorizontalLine(double x) => new Point2D(x, GetY(x));

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Point2D GetPointForVerticalLine(double y) => new Point2D(GetX(y), y);

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double Eval(Point2D pt) => A * pt.X + B * pt.Y + C;

        [Pure]
        public double GetDistanceToPoint(Point2D pt) => Math.Abs(this.Eval(pt)) / Normal.Length;

        [Pure]
        public double GetSquaredDistanceToPoint(Point2D pt) {
            double eval = this.Eval(pt);
            return eval * eval / Normal.SquaredLength;
        }

        /// <summary>
        /// Returns point of intersection of this and <paramref name="other"/> line. Or null if lines do not intersect.
        /// </summary>
        [Pure]
        public Point2D? GetIntersection(ImplicitLine2D other, double parallelTolerance = 1e-6) {
            double a1 = A, b1 = B, c1 = -C;
            double a2 = other.A, b2 = other.B, c2 = -other.C;

            // Applies Cramer's rule to A*x + B*y = -C for both lines. The tolerance is compared
            // with an unnormalized determinant, so its meaning depends on the scale of the
            // coefficients.
            double denominator = a1 * b2 - a2 * b1;
            if (Math.Abs(denominator) <= parallelTolerance) return null; // lines are parallel
            double x = (c1 * b2 - c2 * b1) / denominator;
            double y = (a1 * c2 - a2 * c1) / denominator;
            return new Point2D(x, y);
        }

        /// <summary>
        /// Returns the point in which normal to this line going through provided <paramref name="pt"/> crosses this line.
        /// </summary>
        [Pure]
        public Point2D GetProjectedPoint(Point2D pt) {
            // Solves for the foot of the perpendicular from pt. Dividing by A*A + B*B lets the
            // coefficients have any scale.
            double dividerInv = 1 / (A * A + B * B);
            double x = B * (B * pt.X - A * pt.Y) - A * C;
            double y = A * (-B * pt.X + A * pt.Y) - B * C;
            return new Point2D(x * dividerInv, y * dividerInv);
        }

        [Pure]
        public static ImplicitLine2D GetCentralLine(ImplicitLine2D line0, ImplicitLine2D line1,
                                                    double parallelTolerance = 1e-6) {
            var l0 = line0.Get1Normalized();
            var l1 = line1.Get1Normalized();
            // Flipping l0 when the unit normals point apart keeps the averaged normal from
            // cancelling towards zero.
            if (l0.Normal.Dot(l1.Normal) < 0) l0 = l0.GetReversed();

            var intersection = l0.GetIntersection(l1, parallelTolerance);
            double a = (l0.A + l1.A) * 0.5;
            double b = (l0.B + l1.B) * 0.5;
            // For crossing lines, the averaged normal through the intersection gives the angle
            // bisector. For parallel lines, averaging C gives the line midway between them: y = 0
            // and y = 2 normalize to (0, 1, 0) and (0, 1, -2) and yield (0, 1, -1), that is y = 1.
            double c = intersection == null ? (l0.C + l1.C) * 0.5 : (-(a * intersection.Value.X + b * intersection.Value.Y));
            return new ImplicitLine2D(a, b, c);
        }

        [Pure]
        public Line2D GetLineArea(Point2D centralPt, double maxDistance) {
            var pl = ParametricLine2D.CreateNormalizedFromClosestPoint(centralPt, this);
            // The end points sit at parameters -maxDistance and +maxDistance of the parametric
            // line built from centralPt and this line.
            var startPt = pl.GetPoint(-maxDistance);
            var endPt = pl.GetPoint(maxDistance);
            return new Line2D(startPt, endPt);
        }

        [Pure]
        public Rectangle2D GetRectangleArea(Point2D centralPt, double maxDistance) {
            var line = GetLineArea(centralPt, maxDistance);
            return Rectangle2D.CreateFromPoints(new[] {line.Pt0, line.Pt1});
        }

        [Pure]
        public double ComputeRmse(IEnumerable<Point2D> pts0) {
            double sum = 0;
            double count = 0;
            foreach (var pt in pts0) {
                sum += this.GetSquaredDistanceToPoint(pt);
                count++;
            }

            // An empty sequence gives 0 / 0, so the result is NaN.
            return Math.Sqrt(sum / count);
        }

        public override string ToString() => $"{A:g3}x + {B:g3}y + {C:g3} = 0";
    }
}
