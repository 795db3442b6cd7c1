/*
 * Holds an immutable line Ax + By + C = 0 whose normal (A, B) need not have unit length, so
 * distance methods divide by the normal's length and Get1Normalized rescales all three
 * coefficients. Lines are built from a Line2D or a ParametricLine2D by taking the perpendicular of
 * the direction vector and choosing C so the base point satisfies the equation. ToParametricLine
 * converts back. The remaining methods evaluate the equation, measure distances, project points,
 * intersect two lines, build the central line between two lines and compute the RMSE of a point
 * set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalriNor.Types.Geometry.Transforms;
using JetBrains.Annotations;
#pragma warning disable 1591 // Missing XML Documentation on members

namespace GalriNor.Types.Geometry.Lines
{
    [ImmutableObject(true)]
    public class ImplicitLine2D
    {
        /// <summary>
        /// Ax + By + C = 0
        /// </summary>
        public ImplicitLine2D(double a, double b, double c)
        {
            A = a;
            B = b;
            C = c;
        }

        /// <summary>
        /// Ax + By + C = 0
        /// </summary>
        public double A { get; }

        public double B { get; }

        public double C { get; }

        /// <summary>
        /// When |B| exceeds |A|, the normal is closer to vertical and so the line is closer to
        /// horizontal; ToParametricLine then solves for y, dividing by the larger coefficient. For
        /// example, A = 0, B = 1 gives y = -C.
        /// </summary>
        public bool IsMoreHorizontal => Math.Abs(B) > Math.Abs(A);

        /// <summary>
        /// Direct normal to the line.
        /// </summary>
        public Vector2D Normal => new Vector2D(A, B);


        [Pure]
        public static ImplicitLine2D FromLine2D(Line2D line)
        {
            double x = line.Pt0.X;
            double y = line.Pt0.Y;

            // Normal to the line in 2D.
            // https://gamedev.stackexchange.com/a/131910
            Vector2D nx1 = line.GetVector().GetNormal();
            double nx = nx1.X;
            double ny = nx1.Y;
            // C is chosen so that Eval(Pt0) is zero, i.e. the first point lies on the line.
            double c = -((nx * x) + (ny * y));

            return new ImplicitLine2D(nx, ny, c);
        }

        [Pure]
        public static ImplicitLine2D FromParametricLine2D(ParametricLine2D line)
        {
            // Normal to the line in 2D.
            // https://gamedev.stackexchange.com/a/131910
            Vector2D n = line.V.GetNormal();
            // As in FromLine2D, C makes the base point A0 satisfy the equation.
            double c = -((n.X * line.A0.X) + (n.Y * line.A0.Y));

            return new ImplicitLine2D(n.X, n.Y, c);
        }

        /// <summary>
        /// <para>http://stackoverflow.com/q/36940747/1420225</para>
        /// </summary>
        [Pure]
        public ParametricLine2D ToParametricLine(bool normalize)
            => new ParametricLine2D(IsMoreHorizontal ? GetPointForHorizontalLine(0) : GetPointForVerticalLine(0), Normal.GetNormalCw(), normalize);

        /// <summary>
        /// <para>https://en.wikipedia.org/wiki/Normal_(geometry)#In_three_dimensions</para>
        /// </summary>
        [Pure]
        public ImplicitLine2D Get1Normalized()
        {
            // Scaling A, B and C by the same factor leaves the line unchanged but makes Eval
            // return the signed Euclidean distance.
            double invLen = 1.0 / Normal.Length;
            return new ImplicitLine2D(A * invLen, B * invLen, C * invLen);
        }

        /// <summary>
        /// <para>https://en.wikipedia.org/wiki/Normal_(geometry)#In_three_dimensions</para>
        /// </summary>
        [Pure]
        public ImplicitLine2D GetReversed() => new ImplicitLine2D(-A, -B, -C);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public double GetY(double x) => -(A * x + C) / B;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public double GetX(double y) => -(B * y + C) / A;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public Point2D GetPointForHorizontalLine(double x) => new Point2D(x, GetY(x));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public Point2D GetPointForVerticalLine(double y) => new Point2D(GetX(y), y);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public double Eval(Point2D pt) => A * pt.X + B * pt.Y + C;

        /// <summary>
        /// <para>http://www.intmath.com/plane-analytic-geometry/3-point-equation-plane.php#dpfromoj</para>
        /// </summary>
        [Pure]
        public double GetDistanceToPoint(Point2D pt) => Math.Abs(Eval(pt)) / Normal.Length;

        [Pure]
        public double GetSquaredDistanceToPoint(Point2D pt)
        {
            double val = Eval(pt);
            // Skips the square root of GetDistanceToPoint; for example, the line y = 2 with normal
            // (0, 1) and point (0, 5) gives val = 3 and a result of 9.
            return val * val / Normal.SquaredLength; // distance to line: Math.Abs(val) / Normal.Length
        }

        /// <summary>
        /// <para>4.5.3 Intersection of Two Lines in Two Dimensions</para>
        /// <para>Introduction to Algorithms</para>
        /// <para>Second Edition</para>
        /// </summary>
        [Pure]
        public Point2D? GetIntersection(ImplicitLine2D other, double parallelTolerance = 1e-6)
        {
            double adash = A;
            double bdash = B;
            // The equations are rewritten as A·x + B·y = -C so that Cramer's rule applies
            // directly.
            double cdash = -C;

            double aplus = other.A;
            double bplus = other.B;
            double cplus = -other.C;

            // The determinant is zero for parallel lines. The tolerance is absolute, so its effect
            // depends on the magnitudes of the coefficients.
            double det = (adash * bplus) - (aplus * bdash);
            if (Math.Abs(det) <= parallelTolerance)
                return null;

            // Intersection point.
            double xstar = ((cdash * bplus) - (cplus * bdash)) / det;
            double ystar = ((adash * cplus) - (aplus * cdash)) / det;

            // For x = 1 (1, 0, -1) and y = 2 (0, 1, -2): det = 1, cdash = 1 and cplus = 2, giving
            // xstar = 1 and ystar = 2.
            return new Point2D(xstar, ystar);
        }

        [Pure]
        public Point2D GetProjectedPoint(Point2D pt)
        {
            // (Although this calculation would work for non-normalized lines as well.)

            // Get perpendicular foot.
            double f = 1.0 / ((A * A) + (B * B));
            // This is the foot of the perpendicular from pt. For the line y = 2 (0, 1, -2) and pt
            // (3, 5): f = 1, xFoot = 3 and yFoot = 2.
            double xFoot = ((B * ((B * pt.X) - (A * pt.Y))) - (A * C)) * f;
            double yFoot = ((A * ((-B * pt.X) + (A * pt.Y))) - (B * C)) * f;
            return new Point2D(xFoot, yFoot);
        }

        /// <summary>
        /// http://math.stackexchange.com/a/518475
        /// </summary>
        [Pure]
        public static ImplicitLine2D GetCentralLine(ImplicitLine2D line0, ImplicitLine2D line1, double parallelTolerance = 1e-6)
        {
            // Both lines are normalized first so that averaging the coefficients weighs them
            // equally.
            ImplicitLine2D l0 = line0.Get1Normalized();
            ImplicitLine2D l1 = line1.Get1Normalized();

            // Ensure the normal directions are pointing the same way. (Compare with dot product that should be positive for aligned vectors.)
            bool reversed = l0.Normal.Dot(l1.Normal) < 0;
            // If the normals point apart, l0 is reversed. Otherwise averaging could cancel the
            // normals, for example (0, 1) and (0, -1) would sum to zero.
            if (reversed)
                l0 = l0.GetReversed();

            // Get the intersection of the two lines.
            Point2D? xstar = l0.GetIntersection(l1, parallelTolerance);

            // The average of two unit normals bisects the angle between them. When the lines
            // cross, C puts the bisector through the crossing point. When they are parallel,
            // averaging C gives the midline: y = 0 and y = 2 give 0x + 1y - 1 = 0, i.e. y = 1.
            double a = (l0.A + l1.A) * 0.5;
            double b = (l0.B + l1.B) * 0.5;
            double c = xstar == null
                ? (l0.C + l1.C) * 0.5
                : -a * xstar.Value.X - b * xstar.Value.Y;

            return new ImplicitLine2D(a, b, c);
        }

        /// <summary>
        /// <para>https://gamedev.stackexchange.com/a/131910</para>
        /// </summary>
        [Pure]
        public Line2D GetLineArea(Point2D centralPt, double maxDistance)
        {
            var paraLine = ParametricLine2D.CreateNormalizedFromClosestPoint(centralPt, this);

            // The segment runs from parameter -maxDistance to +maxDistance on the normalized
            // parametric line built from centralPt.
            Point2D pt0 = paraLine.GetPoint(-maxDistance);
            Point2D pt1 = paraLine.GetPoint(+maxDistance);

            return new Line2D(pt0, pt1);
        }

        [Pure]
        public Rectangle2D GetRectangleArea(Point2D centralPt, double maxDistance)
        {
            Line2D line = GetLineArea(centralPt, maxDistance);
            // The rectangle is built from just the two segment endpoints.
            return Rectangle2D.CreateFromPoints(new[] { line.Pt0, line.Pt1 });
        }

        [Pure]
        public double ComputeRmse(IEnumerable<Point2D> pts0)
        {
            double sum = 0;
            double count = 0;
            foreach (var p in pts0)
            {
                sum += GetSquaredDistanceToPoint(p);
                count++;
            }

            // An empty sequence gives 0/0, so the result is NaN.
            return Math.Sqrt(sum / count);
        }

        public override string ToString() => $"{A:g3}x + {B:g3}y + {C:g3} = 0";
    }
}
