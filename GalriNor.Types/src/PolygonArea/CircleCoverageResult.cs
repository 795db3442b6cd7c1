/*
 * Lays circle centers over a bounding box in a staggered hexagonal pattern and tests whether a
 * point lies inside a circle by squared distance. Columns are √3·r apart and rows are 1.5·r apart,
 * and every odd row is shifted right by half a column.
 */
using GalriNor.Types.Geometry;
using System;
using System.Collections.Generic;

namespace GalriNor.Types.PolygonArea
{
    /// <summary>
    /// Coverage result with circles.
    /// </summary>
    public class CircleCoverageResult : ICoverageResult
    {
        public Rectangle2D BoundingBox { get; }
        public double SearchRadius => Radius;

        /// <summary>
        /// Radius of individual inscribed circles.
        /// </summary>
        public double Radius { get; }

        /// <summary>
        /// Space between columns.
        /// </summary>
        public double StepX => Math.Sqrt(3) * Radius;

        /// <summary>
        /// Space between rows.
        /// </summary>
        public double StepY => 1.5f * Radius;

        public CircleCoverageResult(Rectangle2D boundingBox, double radius)
        {
            BoundingBox = boundingBox;
            Radius = radius;
        }

        /// <summary>
        /// Yields centers lazily, starting with the bottom row. The radius must be positive: with
        /// zero, both steps are zero and the loops never advance.
        /// </summary>
        public IEnumerable<Point2D> GetCenters()
        {
            var startX = BoundingBox.X;
            // Example: Y=0, YMax=6 and r=2 give endY=8, so rows sit at y=1, 4 and 7.
            var startY = BoundingBox.Y + 0.5f * Radius;
            var endX = BoundingBox.XMax + 0.5f * StepX;
            var endY = BoundingBox.YMax + Radius;

            var rowIndex = 0;
            for (var y = startY; y < endY; y += StepY, rowIndex++)
            {
                // rowIndex % 2 is 0 or 1, so only odd rows start half a step further right.
                var currOffsetX = rowIndex % 2 * (0.5f * StepX);
                for (var x = startX + currOffsetX; x < endX; x += StepX)
                {
                    yield return new Point2D(x, y);
                }
            }
        }

        /// <inheritdoc />
        public bool IsInside(Point2D center, Point2D pt) => center.SquaredDistanceTo(pt) < Radius * Radius;
    }
}
