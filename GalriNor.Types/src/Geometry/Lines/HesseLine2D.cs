/*
 * Holds a 2D line in Hesse normal form rho = x·cos(theta) + y·sin(theta), storing only Rho and
 * Theta and deriving the implicit coefficients A, B and C from Theta and Rho on every access.
 * Lines come from raw values, from a Line2D through its unit normal, or as axis-aligned lines.
 * Normalize rewrites the pair in place into a canonical form. Conversions and distance queries
 * read the current Rho and Theta, so they reflect any earlier Normalize call.
 */
using System;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Estimation;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

#pragma warning disable 1591 // Missing XML Documentation on members

namespace GalriNor.Types.Geometry.Lines
{
    /// <summary>
    /// <para>https://en.wikipedia.org/wiki/Linear_equation#Two-point_form</para>
    /// </summary>
    public class HesseLine2D : IRansacShapeModel<Point2D>
    {
        public double Rho { get; private set; }

        public double Theta { get; private set; }

        public bool IsNormalized { get; private set; }

        /// <summary>
        /// Because A and B are the cosine and sine of one angle, the normal (A, B) always has unit
        /// length.
        /// </summary>
        private double A => Math.Cos(Theta);

        private double B => Math.Sin(Theta);

        private double C => -Rho;

        public HesseLine2D(double rho, double theta, bool normalize = false)
        {
            Rho = rho;
            Theta = theta;

            if (normalize)
                Normalize();
        }

        /// <summary>
        /// <para>theta = [-90°;+270°)</para>
        /// </summary>
        [Pure]
        public static HesseLine2D CreateFrom(Line2D line, bool normalize = false)
        {
            // Rho is the projection of Pt0 onto the unit normal, which is the same for every point
            // of the line, so any point on it would give the same rho.
            Vector2D n1 = line.GetVector().GetNormal().Get1Normalized();
            double theta = n1.GetAngleRad();
            return new HesseLine2D(n1.Dot((Vector2D)line.Pt0), theta, normalize);
        }

        [Pure]
        public static HesseLine2D CreateHorizontal(double rho) => new HesseLine2D(rho, Math.PI / 2, false);

        [Pure]
        public static HesseLine2D CreateVertical(double rho) => new HesseLine2D(rho, 0, false);

        public void Normalize()
        {
            double rho = Rho;
            double theta = Theta;

            // The pairs (-rho, theta) and (rho, theta + PI) describe the same line, since cos and
            // sin both change sign; for example rho = -2, theta = 0 becomes rho = 2, theta = PI,
            // both the line x = -2.
            if (rho < 0)
            {
                rho = -rho;
                theta += Math.PI;
            }

            // With the default center PI, NormalizeAngle maps theta into [0, 2·PI); for example
            // theta = -PI/2 gives floor(-0.25) = -1 and so theta = 3·PI/2.
            if (theta < 0 || theta >= (2 * Math.PI))
                theta = NormalizeAngle(theta);

            // A line through the origin is the same for theta and theta - PI, so angles above PI
            // are folded back to keep one representation.
            if (rho == 0 && theta > Math.PI)
                theta -= Math.PI;

            Rho = rho;
            Theta = theta;

            // Only Normalize sets this flag, and nothing clears it.
            IsNormalized = true;
        }

        [Pure]
        public HesseLine2D Copy(bool normalize = false) => new HesseLine2D(Rho, Theta, normalize);

        /// <summary>
        /// <para>The nearest control point (a, b) to the line.</para>
        /// <para>http://planetmath.org/hessenormalform</para>
        /// <para>https://en.wikipedia.org/wiki/Hesse_normal_form</para>
        /// </summary>
        [Pure]
        public Point2D GetControlPoint() => new Point2D(Rho*A, Rho*B);

        /// <summary>
        /// The coefficients are cos, sin and -rho, so the resulting implicit line already has a
        /// unit normal.
        /// </summary>
        [Pure]
        public ImplicitLine2D ToImplicitLine2D() => new ImplicitLine2D(A, B, C);

        [Pure]
        public double GetAbsDistanceToPoint(Point2D pi) => Math.Abs((pi.X * A) + (pi.Y * B) + C); // Distance is in pixel space - the abs value correspond to the abs value of the original derived vectors.

        public override string ToString() => $"{Rho:g3} = x*cos({Theta:g3}) + y*sin({Theta:g3})";

        /// <summary>
        /// <para>-PI/2+k*PI where k=0,1,...</para>
        /// <para>Use for the normal here - not the line.</para>
        /// </summary>
        [Pure]
        internal static double NormalizeAngle(double theta, double center = Math.PI)
            => theta - (2 * Math.PI) * Math.Floor((theta + Math.PI - center) / (2 * Math.PI));
    }
}
