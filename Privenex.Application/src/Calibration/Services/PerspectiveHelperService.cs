/*
 * Maps image points into a planar world coordinate system defined by four reference points and the
 * world lengths of both axes. The constructor computes one perspective transform, optionally using
 * the camera model, and Transform applies it to each point.
 */
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Plane2D;
using GalriNor.Common.LinearAlgebra;
using GalriNor.Tracking;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using static GalriNor.Common.Helpers;

namespace Privenex.Application.Calibration.Services
{
    public class PerspectiveHelperService : IPerspectiveHelperService
    {
        private readonly PerspectiveTransform2D _transform;

        internal PerspectiveHelperService(IComputedCalibration cameraModel,
            Point2D pt0,
            Point2D ptX,
            Point2D ptY,
            Point2D ptXy,
            double worldXLength,
            double worldYLength)
        {
            var coordinates = new PerspectiveCoordinates
            {
                Origin = pt0,
                XAxis = ptX,
                YAxis = ptY,
                XyAxis = ptXy
            };

            // A null camera model gives a null extension through the null-conditional operator; a
            // non-null model of another type than CameraModelCalibration makes the explicit cast
            // throw InvalidCastException.
            ICameraModelExt? cameraModelExt = ((CameraModelCalibration?)cameraModel)?.CameraModel;

            _transform = PerspectiveCoordSystemInfo.ComputeTransform(coordinates, worldXLength, worldYLength, false, cameraModelExt);
        }

        public Point2D Transform(Point2D point)
        {
            return _transform.Map(point);
        }
    }
}
