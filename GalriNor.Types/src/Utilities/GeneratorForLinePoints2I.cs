using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Generator for line points using Bresenham's algorithms.
    /// </summary>
    public static class GeneratorForLinePoints2I
    {
        /// <summary>
        /// Gets the 4-connected points of the given <paramref name="line"/>, starting at <see cref="Line2I.Pt0"/>.
        /// </summary>
        /// <param name="line">Line for getting position.</param>
        [SuppressMessage("ReSharper", "IdentifierTypo", Justification = "Hmm")]
        [Pure]
        [PublicAPI]
        public static IEnumerable<Point2I> Get4Connected(Line2I line)
        {
            int x0 = line.Pt0.X;
            int x1 = line.Pt1.X;
            int y0 = line.Pt0.Y;
            int y1 = line.Pt1.Y;
            int dx = Math.Abs(x1 - x0);
            int dy = Math.Abs(y1 - y0);
            int sgnX = x0 < x1 ? 1 : -1;
            int sgnY = y0 < y1 ? 1 : -1;
            int err = 0;
            // A 4-connected path takes one step along exactly one axis each time, so it has dx +
            // dy + 1 points including both ends.
            for (int c = 0; c < dx + dy + 1; c++)
            {
                yield return new Point2I(x0, y0);
                int ej = err + dy;
                int eb = err - dx;
                // The axis whose step leaves the smaller error is taken; a tie steps along y.
                if (Math.Abs(ej) < Math.Abs(eb))
                {
                    x0 = x0 + sgnX;
                    err = ej;
                }
                else
                {
                    y0 = y0 + sgnY;
                    err = eb;
                }
            }
        }

        /// <summary>
        /// Gets the 8 connected points between the given <paramref name="line"/>.
        /// </summary>
        /// <param name="line">The line between which to get the points.</param>
        /// <param name="preserveOrder">
        /// A value indicating whether to enumerate the result starting at <see cref="Line2I.Pt0"/> (<c>true</c>);
        /// default <c>false</c> uses the order that suits Bresenham's algorithm best;
        /// also, the <c>false</c> does not require to collect the data and reverse it.
        /// </param>
        /// <returns>The 8 connected points.</returns>
        [Pure]
        [PublicAPI]
        public static IEnumerable<Point2I>
            Get8Connected(Line2I line, bool preserveOrder)
        {
            int x0 = line.Pt0.X;
            int y0 = line.Pt0.Y;
            int x1 = line.Pt1.X;
            int y1 = line.Pt1.Y;

            // Mostly horizontal lines step along x, steep ones (including |dx| == |dy|) along y,
            // so each step in the main axis yields exactly one point.
            if (Math.Abs(y1 - y0) < Math.Abs(x1 - x0))
            {
                if (x0 > x1)
                {
                    // The endpoints are swapped so the main loop always counts upward; the points
                    // then start at Pt1.
                    var reversed = PlotLineLow(x1, y1, x0, y0);
                    // Reverse buffers all points before yielding, so preserveOrder costs memory
                    // proportional to the line length.
                    return preserveOrder ? reversed.Reverse() : reversed;
                }

                return PlotLineLow(x0, y0, x1, y1);
            }

            if (y0 > y1)
            {
                var reversed = PlotLineHigh(x1, y1, x0, y0);
                return preserveOrder ? reversed.Reverse() : reversed;
            }

            return PlotLineHigh(x0, y0, x1, y1);
        }

        [Pure]
        private static IEnumerable<Point2I> PlotLineLow(int x0, int y0, int x1, int y1)
        {
            int dx = x1 - x0;
            int dy = y1 - y0;
            var yi = 1;
            if (dy < 0)
            {
                yi = -1;
                dy = -dy;
            }

            // D is the doubled decision value; when it is positive the minor coordinate moves by
            // one.
            int D = 2*dy - dx;
            int y = y0;

            for (int x = x0; x <= x1; x++)
            {
                yield return new Point2I(x, y);
                if (D > 0)
                {
                    y += yi;
                    D += 2*(dy - dx);
                }
                else
                {
                    D += 2*dy;
                }
            }
        }

        [Pure]
        private static IEnumerable<Point2I> PlotLineHigh(int x0, int y0, int x1, int y1)
        {
            int dx = x1 - x0;
            int dy = y1 - y0;
            var xi = 1;
            if (dx < 0)
            {
                xi = -1;
                dx = -dx;
            }

            // Same scheme as PlotLineLow with the roles of x and y swapped.
            int D = 2*dx - dy;
            int x = x0;

            for (int y = y0; y <= y1; y++)
            {
                yield return new Point2I(x, y);
                if (D > 0)
                {
                    x += xi;
                    D += 2*(dx - dy);
                }
                else
                {
                    D += 2*dx;
                }
            }
        }
    }
}
