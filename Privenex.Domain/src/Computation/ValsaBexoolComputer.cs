/*
 * Fits a bent rectangle chain to image points to get 3D chain positions, and maps tracked 3D
 * points onto planes through reference points. EstimatePositions undistorts the image points, fits
 * the chain with the camera model, decides orientation from the first two fitted points and
 * rotates all points by the gamma angle. ComputeDeformedPositions projects each tracked point into
 * the image, undistorts it, casts a camera ray, rotates the ray direction by gamma and intersects
 * it with a plane through the matching reference point. Both methods share the gamma rotations
 * cached in the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Intrinsics.Distorter;
using GalriNor.Calibration.Pose;
using GalriNor.Calibration.Pose.Projection;
using GalriNor.Tracking.ShapeFitting;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Planes;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Computation
{
    /// <summary>
    ///     Estimates the bridge tool pose from chain points estimated from the live view,
    ///     and computes the deformed positions from points tracked in the 3D scene.
    /// </summary>
    public class ValsaBexoolComputer
    {
        /// <summary>
        /// Rotation angle in degrees, applied to fitted chain points and to ray directions.
        /// </summary>
        private readonly double _gammaAngleDeg;
        /// <summary>
        /// Undistorts pixel points for the given camera model and area of interest; its camera
        /// model is also used for the chain fit.
        /// </summary>
        private readonly RoiPointDistorter _distorter;
        /// <summary>
        /// Built from the camera matrix only, so rays must be cast from points already undistorted
        /// by _distorter.
        /// </summary>
        private readonly CameraRayTracer _tracer;

        /// <summary>
        /// Filled on first use and then reused for the lifetime of the instance.
        /// </summary>
        private AffineTransform3D? _gammaTransform;
        private AffineTransform3D? _inverseGammaTransform;

        public ValsaBexoolComputer(CameraModel cameraModel, Rectangle2I aoi, double gammaAngleDeg)
        {
            _gammaAngleDeg = gammaAngleDeg;
            _distorter = new RoiPointDistorter(cameraModel, aoi);
            _tracer = new CameraRayTracer(new RawCameraProjection("dummy", cameraModel.Matrix));
        }

        public (Point3D[] chainPoints3D, double[] offsets, double rms, bool isOrientedHorizontally) EstimatePositions(Point2D[] imagePointsPx, double width, double length, bool tryOptimize)
        {
            // Two image points per rung: 8 points give 8 / 2 - 1 = 3 rectangles; integer division
            // makes 9 points also give 3.
            var shape = new BentRectangleChain(nRects: imagePointsPx.Length / 2 - 1, length, width);
            var undistortedPoints = imagePointsPx.ConvertAllToArray(ptPx => ptPx.ToUndistortedPoint(_distorter));
            // tryOptimize is passed through to the fit unchanged.
            var shapeObjectPose = PositionEstimator.EstimatePositions3D(_distorter.CameraModel, shape, undistortedPoints, tryOptimize).GetBestPose();
            var line = new Line3D(shapeObjectPose.RigidPose.WorldPoints[0], shapeObjectPose.RigidPose.WorldPoints[1]);
            // True when the first two fitted points differ more in Y than in X: (0,0,z) and
            // (1,5,z) give 1 < 5, so true.
            bool isOrientedHorizontally = Math.Abs(line.Pt0.X - line.Pt1.X) < Math.Abs(line.Pt0.Y - line.Pt1.Y);

            var gammaTransform = GetGammaTransform(isOrientedHorizontally);
            // Only the returned points are rotated; offsets and RMS come from the unrotated fit.
            var chainPositions = shapeObjectPose.RigidPose.WorldPoints.ConvertAllToArray(pt => gammaTransform.Map(pt));

            return (chainPoints3D: chainPositions,
                    offsets: shapeObjectPose.OffsetData.RectangleOffsets,
                    rms: shapeObjectPose.RigidPose.ErrorRms,
                    isOrientedHorizontally: isOrientedHorizontally);
        }

        /// <summary>
        /// All required arguments are checked and output sizes must equal the input count; the two
        /// optional outputs are checked only when given.
        /// </summary>
        public void ComputeDeformedPositions(IDisplayCoordinatesMapper calibration, IReadOnlyList<Point3D?> referenceEstimatedPoints, IReadOnlyList<Point3D?> trackedPoints, Point3D?[] deformedPointsWithRotation, bool isOrientedHorizontally, Point3D?[] deformedPointsNoRotation = null, Vector3D?[] directionVectorsNoRotation = null)
        {
            if (calibration == null)
            {
                throw new ArgumentNullException(nameof(calibration));
            }

            if (referenceEstimatedPoints == null)
            {
                throw new ArgumentNullException(nameof(referenceEstimatedPoints));
            }

            if (trackedPoints == null)
            {
                throw new ArgumentNullException(nameof(trackedPoints));
            }

            if (referenceEstimatedPoints.Count != trackedPoints.Count)
            {
                throw new ArgumentException("The number of input points does not match.");
            }

            if (deformedPointsWithRotation == null)
            {
                throw new ArgumentNullException(nameof(deformedPointsWithRotation));
            }

            if (referenceEstimatedPoints.Count != deformedPointsWithRotation.Length)
            {
                throw new ArgumentException("The number of output points does not match.");
            }

            if (deformedPointsNoRotation != null && referenceEstimatedPoints.Count != deformedPointsNoRotation.Length)
            {
                throw new ArgumentException("The number of output points does not match.");
            }

            if (directionVectorsNoRotation != null && referenceEstimatedPoints.Count != directionVectorsNoRotation.Length)
            {
                throw new ArgumentException("The number of output vectors does not match.");
            }

            var gammaTransform = GetGammaTransform(isOrientedHorizontally);
            var inverseGammaTransform = GetInverseGammaTransform(isOrientedHorizontally);

            for (int curIndex = 0; curIndex < referenceEstimatedPoints.Count; curIndex++)
            {
                var referencePoint = referenceEstimatedPoints[curIndex];
                var trackedPoint = trackedPoints[curIndex];

                // A missing reference or tracked point gives null at that index in every output
                // array and no exception.
                if (referencePoint == null || trackedPoint == null)
                {
                    deformedPointsWithRotation[curIndex] = null;
                    if (deformedPointsNoRotation != null)
                    {
                        deformedPointsNoRotation[curIndex] = null;
                    }
                    if (directionVectorsNoRotation != null)
                    {
                        directionVectorsNoRotation[curIndex] = null;
                    }
                    continue;
                }

                // A point that does not map into the camera throws, leaving outputs before this
                // index already written.
                var cameraPointOpt = calibration.WorldToSingleImage(trackedPoint.Value);
                if (cameraPointOpt == null)
                {
                    throw new InvalidOperationException("Some of the bridge tool tracked points does not map to camera.");
                }

                var undistortedPointOpt = cameraPointOpt.Value.PointPx.ToUndistortedPointNullable(_distorter);
                if (undistortedPointOpt == null)
                {
                    throw new InvalidOperationException("Undistorted point is mapped out of image.");
                }

                // The ray starts at its L0 point with direction L; only the direction is rotated
                // by gamma, the start point is kept.
                var ray0 = _tracer.GetRay3D(undistortedPointOpt.Value);
                var vect = gammaTransform.Map(ray0.L);
                var ray = new ParametricLine3D(ray0.L0, vect);
                // Plane through the reference point, built with UnitZ.
                var plane = new ParametricPlane3D(referencePoint.Value, Vector3D.UnitZ);
                deformedPointsWithRotation[curIndex] = plane.GetIntersection(ray, out _);

                if (deformedPointsNoRotation != null)
                {
                    // Works in the unrotated frame: the reference point is rotated back by the
                    // inverse gamma and intersected with the unrotated ray.
                    var planeNoRotation = new ParametricPlane3D(inverseGammaTransform.Map(referencePoint.Value), Vector3D.UnitZ);
                    deformedPointsNoRotation[curIndex] = planeNoRotation.GetIntersection(ray0, out _);
                }

                if (directionVectorsNoRotation != null)
                {
                    // The unrotated ray direction, before gamma is applied.
                    directionVectorsNoRotation[curIndex] = ray0.L;
                }
            }
        }

        /// <summary>
        /// The rotation is built on the first call and reused afterwards, so its axis, Y when
        /// horizontal and X otherwise, comes from the orientation passed on that first call.
        /// </summary>
        private AffineTransform3D GetGammaTransform(bool isOrientedHorizontally)
        {
            var gammaTransform = _gammaTransform ?? AffineTransform3D.RotationDeg(isOrientedHorizontally ? Axis3D.Y : Axis3D.X, _gammaAngleDeg);
            _gammaTransform = gammaTransform;
            return _gammaTransform.Value;
        }

        /// <summary>
        /// Rotates by the negated angle and is cached on its own, so its axis comes from the
        /// orientation passed on its own first call.
        /// </summary>
        private AffineTransform3D GetInverseGammaTransform(bool isOrientedHorizontally)
        {
            var inverseGammaTransform = _inverseGammaTransform ?? AffineTransform3D.RotationDeg(isOrientedHorizontally ? Axis3D.Y : Axis3D.X, -_gammaAngleDeg);
            _inverseGammaTransform = inverseGammaTransform;
            return _inverseGammaTransform.Value;
        }
    }
}
