/*
 * Settable description of a perspective: a pixel quad, its width and height in millimetres, and a
 * world origin.
 */
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Calibration.Services
{
    public class SimplePerspectiveInfo
    {
        public Quad2D RectanglePx { get; set; }

        public double WidthMm { get; set; }

        public double HeightMm { get; set; }

        public Point2D WorldOrigin { get; set; }
    }
}
