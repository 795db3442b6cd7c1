/*
 * Represents a 2D line in Hesse normal form, Rho = x*cos(Theta) + y*sin(Theta), and converts it to
 * a control point, an implicit line or a point distance. CreateFrom takes the unit normal of a
 * segment's direction as Theta, and the projection of Pt0 onto that normal as Rho. Normalize
 * rewrites Rho and Theta in place into one canonical pair and sets IsNormalized.
 */
using System;
using JetBrains.Annotations;
using GalriNor.Types.Mathematics;

namespace GalriNor.Types {
    public class HesseLine2D {
        public double Rho { get; private set; }
        public double Theta { get; private set; }
        public bool IsNormalized { get; private set; }

        /// <summary>
        /// A and B form a unit normal, so A*x + B*y + C is the signed distance, and
        /// GetDistanceToPoint takes its absolute value.
        /// </summary>
        private double A => Math.Cos(Theta);
        private double B => Math.Sin(Theta);
        private double C => -Rho;

        public HesseLine2D(double rho, double theta, bool normalize = false) {
            Rho = rho;
            Theta = theta;
            if (normalize) Normalize();
        }

        [Pure]
        public static HesseLine2D CreateFrom(Line2D line, bool normalize = false) {
            var normal = line.GetVector().GetNormal().Get1Normalized();
            double theta = normal.GetAngleRad();
            double dist = normal.Dot((Vector2D)line.Pt0);
            return new HesseLine2D(dist, theta, normalize);
        }

        [Pure]
        public static HesseLine2D CreateHorizontal(double rho) => new HesseLine2D(rho, Constants.Rad90, normalize: false);

        [Pure]
        public static HesseLine2D CreateVertical(double rho) => new HesseLine2D(rho, 0, normalize: false);

        /// <summary>
        /// Changes representation of the same line if theta is outside range [0;360) or rho is negative.
        /// </summary>
        public void Normalize() {
            var (rho, theta) = (Rho, Theta);
            // A negative Rho names the same line as a positive Rho with the normal turned by
            // Constants.Rad180.
            if (rho < 0) {
                rho = -rho;
                theta += Constants.Rad180;
            }

            if (theta < 0 || theta >= Constants.Rad360) {
                theta = NormalizeAngle(theta, Constants.Rad180);
            }

            // remove the ambiguity of 'line == -line'
            if (rho == 0 && theta > Constants.Rad180) {
                theta -= Constants.Rad180;
            }

            this.Rho = rho;
            this.Theta = theta;
            IsNormalized = true;
        }

        [Pure]
        public HesseLine2D Copy(bool normalize = false) => new HesseLine2D(Rho, Theta, normalize);

        [Pure]
        public Point2D GetControlPoint() => new Point2D(Rho * A, Rho * B);

        [Pure]
        public ImplicitLine2D ToImplicitLine2D() => new ImplicitLine2D(A, B, C);

        [Pure]
        public double GetDistanceToPoint(Point2D pt) => Math.Abs(pt.X * A + pt.Y * B + C);

        [Pure]
        internal static double NormalizeAngle(double theta, double center = Constants.Rad180) {
            // With the default center, the result falls in [0; Constants.Rad360) and equals theta
            // - Rad360 * floor(theta / Rad360). An angle of minus a quarter turn therefore becomes
            // three quarters of a turn.
            return theta - Constants.Rad360 * Math.Floor((theta + Constants.Rad180 - center) / Constants.Rad360);
        }

        public override string ToString() => string.Format("{0:g3} = x*cos({1:g3}) + y*sin({1:g3})", Rho, Theta);
    }
}
