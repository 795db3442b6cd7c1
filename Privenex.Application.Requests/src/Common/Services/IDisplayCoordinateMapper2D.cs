/*
 * Extends the display coordinates mapper with a check on whether a world point falls on the camera
 * overlap.
 */
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Common.Services
{
    public interface IDisplayCoordinateMapper2D : IDisplayCoordinatesMapper
    {
        bool IsPointOnCameraOverlap(Point3D worldPhysicalPoint);
    }
}
