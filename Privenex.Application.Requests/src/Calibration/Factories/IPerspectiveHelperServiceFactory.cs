/*
 * Builds an IPerspectiveHelperService for a camera model from the points pt0, ptX, ptY and ptXy
 * and the lengths worldXLength and worldYLength.
 */
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Types;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Calibration.Factories;

public interface IPerspectiveHelperServiceFactory
{
    IPerspectiveHelperService Create(
        IComputedCalibration cameraModel,
        Point2D pt0,
        Point2D ptX,
        Point2D ptY,
        Point2D ptXy,
        double worldXLength,
        double worldYLength);
}
