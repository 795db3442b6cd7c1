/*
 * Describes a 2D line as point A0 plus multiples of vector V, with GetPoint(d) returning A0 + V *
 * d.
 */
using System.ComponentModel;
using JetBrains.Annotations;

namespace GalriNor.Types
{
    [ImmutableObject(true)]
    public class ParametricLine2D
    {
        public ParametricLine2D(Point2D a0, Vector2D v, bool normalize)
        {
            A0 = a0;
            // With normalize false, d counts multiples of the raw vector, not a distance.
            V = normalize ? v.Get1Normalized() : v;
        }

        /// <summary>
        /// With normalize false, GetPoint(0) gives pt0 and GetPoint(1) gives pt1.
        /// </summary>
        public ParametricLine2D(Point2D pt0, Point2D pt1, bool normalize)
            : this(pt0, (Vector2D)(pt1 - pt0), normalize)
        {
        }

        /// <summary>
        ///     Returns the <see cref="Line2D.Pt0" />, and a vector to <see cref="Line2D.Pt1"/>.
        /// </summary>
        [PublicAPI]
        [Pure]
        public static ParametricLine2D FromLine2D(Line2D line2D, bool normalize)
        {
            return new ParametricLine2D(line2D.Pt0, line2D.GetVector(), normalize);
        }

        [PublicAPI]
        [Pure]
        public static ParametricLine2D CreateNormalizedFromClosestPoint(Point2D pt, ImplicitLine2D line)
        {
            // The new line starts at the point that GetProjectedPoint finds for pt on the implicit
            // line, and its direction comes from that line's Normal through GetNormalCw,
            // normalized by the constructor.
            var ptProjected = line.GetProjectedPoint(pt);
            var lineDirection = line.Normal;
            var direction = lineDirection.GetNormalCw();

            return new ParametricLine2D(ptProjected, direction, true);
        }

        public Point2D A0 { get; }
        public Vector2D V { get; }

        [PublicAPI]
        [Pure]
        public ImplicitLine2D ToImplicitLine2D()
        {
            return ImplicitLine2D.FromParametricLine2D(this);
        }

        [PublicAPI]
        [Pure]
        public Point2D GetPoint(double d)
        {
            return A0 + V * d;
        }

        public override string ToString()
        {
            return $"{A0} -> {V}";
        }
    }
}
