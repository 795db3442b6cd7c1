using System;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Calibration.Services;

public partial class DetailCameraAlignmentService2D
{
    /// <summary>
    /// The detail camera's plane coordinates are the similarity that puts its marked origin and X-axis points
    /// onto the world positions of the same points marked in the scene camera.
    /// </summary>
    private static IComputedCalibration2D AlignDetailCameraManually(
        MonoCalibration sceneCalibration,
        MonoCalibration detailCalibration,
        CoordinateSystemPointsDto sceneCsDto,
        CoordinateSystemPointsDto detailCsDto
    )
    {
        (Point2D w0, Point2D wX) = MapCoordinateSystemToWorld(sceneCalibration.ToMapper(), sceneCsDto);
        Point2D p0 = detailCsDto.ImagePt0Px, pX = detailCsDto.ImagePtXPx;

        // w = s * p + t in complex numbers, s = (wX - w0) / (pX - p0).
        double ix = pX.X - p0.X, iy = pX.Y - p0.Y, wx = wX.X - w0.X, wy = wX.Y - w0.Y, den = ix * ix + iy * iy;
        if (den == 0)
            throw new ArgumentException("The detail camera's origin and X-axis points must differ.");
        double a = (wx * ix + wy * iy) / den, b = (wy * ix - wx * iy) / den;

        var cs = new MonoCoordinates
        {
            A = a, B = -b, C = w0.X - a * p0.X + b * p0.Y,
            D = b, E = a, F = w0.Y - b * p0.X - a * p0.Y,
            WorldUnitName = sceneCalibration.Coordinates.WorldUnitName,
        };
        cs.CsPose.WorkingDistance = detailCalibration.Model.Matrix.Fx * Math.Sqrt(a * a + b * b);
        return new ComputedCalibration2D(new MonoCalibration(detailCalibration.Model, cs));
    }
}
