/*
 * Maps one Point2D to another through Transform.
 */
using GalriNor.Types;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Calibration.Services;

public interface IPerspectiveHelperService
{
    Point2D Transform(Point2D point);
}
