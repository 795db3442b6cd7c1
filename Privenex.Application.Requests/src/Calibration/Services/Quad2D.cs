/*
 * Holds four 2D points as public, mutable fields of a value type.
 */
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Calibration.Services
{
    public struct Quad2D
    {
        public Point2D Pt0, PtX, PtY, PtXy;
    }
}
