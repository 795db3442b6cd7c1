/*
 * Settable description of a simple coordinate system: an x axis line in pixels, a pixel size, a
 * world origin and a handedness flag.
 */
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;

namespace Privenex.Application.Requests.Calibration.Services
{
    public class SimpleCoordSystemInfo
    {
        public Line2D XAxis0Px { get; set; }

        public double PixelSize { get; set; }
        public Point2D WorldOrigin { get; set; }
        public bool IsLeftHanded { get; set; }
    }
}
