using GalriNor.Types.Geometry;
using System;
using System.Collections.Generic;

namespace GalriNor.Types.PolygonArea
{
    /// <summary>
    /// Coverage result with squares.
    /// </summary>
    public class SquareCoverageResult : ICoverageResult
    {
        public Rectangle2D BoundingBox { get; }
        /// <summary>
        /// The half diagonal, the farthest a square's corner lies from its center.
        /// </summary>
        public double SearchRadius => Math.Sqrt(2) * HalfSide;

        /// <summary>
        /// Half of the side length of individual squares.
        /// </summary>
        public double HalfSide { get; }

        /// <summary>
        /// Side length of individual squares.
        /// </summary>
        public double Side => 2 * HalfSide;

        /// <summary>
        /// Space between columns.
        /// </summary>
        public double StepX => Side;

        /// <summary>
        /// Space between rows.
        /// </summary>
        public double StepY => Side;

        public SquareCoverageResult(Rectangle2D boundingBox, double halfSide)
        {
            BoundingBox = boundingBox;
            HalfSide = halfSide;
        }

        public IEnumerable<Point2D> GetCenters()
        {
            // Centers start half a side inside the box, so the first square touches the box edge.
            var startX = BoundingBox.X + HalfSide;
            var startY = BoundingBox.Y + HalfSide;
            var endX = BoundingBox.XMax + HalfSide;
            var endY = BoundingBox.YMax + HalfSide;
            for (var y = startY; y < endY; y += StepY)
            {
                for (var x = startX; x < endX; x += StepX)
                {
                    yield return new Point2D(x, y);
                }
            }
        }

        /// <summary>
        /// Chebyshev distance: a point is inside when both axis offsets are under half the side,
        /// with edges excluded.
        /// </summary>
        public bool IsInside(Point2D center, Point2D pt)
        {
            var dif = center - pt;
            var dist = Math.Max(Math.Abs(dif.X), Math.Abs(dif.Y));
            return dist < HalfSide;
        }
    }
}
