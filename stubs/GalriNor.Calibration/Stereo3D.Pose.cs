// Stand-in for GalriNor.Calibration, which no registry here serves: the relative pose of two calibrated cameras from matched points (essential matrix by RANSAC and its decomposition, handed on to OpenCvSharp), epipolar distances, coordinate systems from grids or picked points (least-squares rigid fit) and camera layouts applied to camera-pair calibrations.
using System.Runtime.Serialization;
using GalriNor.Calibration.Common.CameraLayout;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using OpenCvSharp;

namespace GalriNor.Calibration.Stereo3D
{
    /// <summary>Tells how far a pair of image points lies from being the same world point.</summary>
    public interface IEpipolarRegionProvider
    {
        /// <summary>Distance (px) of the second point from the epipolar line of the first.</summary>
        double GetEpipolarDistancePx(Point2D pt0Px, Point2D pt1Px);
        Point3D TriangulateWorldPosition(Point2D imagePt0, Point2D imagePt1);
    }

    /// <summary>
    /// The world frame of a camera pair: with a pose, world = Pose(camera-0 frame × world scale);
    /// without one, the camera-0 frame shifted by the working distance.
    /// </summary>
    public partial class StereoCoordinateSystem
    {
        [DataMember] public RigidPose3D? Pose { get; set; }
        public bool HasValue => Pose.HasValue;
        public RigidPose3D Value => Pose.Value;

        /// <summary>A coordinate system given as a pose; its working distance is the camera's height above the world XY plane.</summary>
        public static implicit operator StereoCoordinateSystem(RigidPose3D? pose) =>
            new StereoCoordinateSystem { Pose = pose, WorkingDistance = pose is { } p ? Math.Abs(p.TVec3.Z) : 0 };
    }

    public partial class StereoCalibration
    {
        [DataMember] public bool HasExplicitCoordinateSystem { get; set; }

        /// <summary>Mapper in the camera-0 frame (no coordinate system) over the full images.</summary>
        public StereoCalibrationMapper RawMapper => ToRawMapper(default, default);

        public StereoCalibrationMapper ToRawMapper(Rectangle2I roi0Px, Rectangle2I roi1Px)
        {
            var raw = CreateShallowCopy();
            raw.CoordinateSystem = (RigidPose3D?)RigidPose3D.Identity;
            return raw.ToMapper(default, (roi0Px, roi1Px));
        }

        public IStereoPointMapperExt CreateMapperFull() => ToMapper();

        public StereoCalibration CreateShallowCopy() => (StereoCalibration)MemberwiseClone();

        /// <summary>Origin on camera 0's optical axis at the working distance, axes along camera 0's (right-handed: x right, y down, z away from the camera).</summary>
        public RigidTransform3D TryCreateDefaultRightHandedCoordinateSystem() => RigidTransform3D.Translation(0, 0, -CoordinateSystem.WorkingDistance);
    }

    public partial class StereoCalibrationMapper : IEpipolarRegionProvider
    {
        public double GetEpipolarDistancePx(Point2D pt0Px, Point2D pt1Px)
        {
            var c = Calibration;
            var m0 = c.CameraModel0.Matrix; var m1 = c.CameraModel1.Matrix;
            var u0 = c.CameraModel0.Undistort(new Point2D(pt0Px.X + _roi0.X, pt0Px.Y + _roi0.Y));
            var u1 = c.CameraModel1.Undistort(new Point2D(pt1Px.X + _roi1.X, pt1Px.Y + _roi1.Y));
            // Epipolar line of the first point in normalized camera-1 coordinates: l = t × (R n0), then in pixels.
            var l = c.StereoPose.TVec3.Cross(c.StereoPose.Mat3X3 * new Vector3D((u0.X - m0.Cx) / m0.Fx, (u0.Y - m0.Cy) / m0.Fy, 1));
            double a = l.X / m1.Fx, b = l.Y / m1.Fy, d = l.Z - a * m1.Cx - b * m1.Cy;
            double n = Math.Sqrt(a * a + b * b);
            return n == 0 ? 0 : Math.Abs(a * u1.X + b * u1.Y + d) / n;
        }

        public double ComputeEpipolarErrorUndist(IReadOnlyList<Point2D> pts0Px, IReadOnlyList<Point2D> pts1Px) =>
            pts0Px.Select((p, i) => GetEpipolarDistancePx(p, pts1Px[i])).DefaultIfEmpty(0).Max();

        public double ComputeEpipolarErrorUndist(IEnumerable<ImagePointPairPx> pairs) =>
            pairs.Select(p => GetEpipolarDistancePx(p.Pt0Px, p.Pt1Px)).DefaultIfEmpty(0).Max();
    }

    public partial class StereoCalibrator
    {
        /// <summary>The grid views as the point pairs both cameras saw, in view order.</summary>
        public IReadOnlyList<StereoGridPoints> StereoGrids => Enumerable.Range(0, _grids0.Length)
            .Select(v => { var p = Pairs(v).ToArray(); return new StereoGridPoints(p.Select(x => x.P0).ToArray(), p.Select(x => x.P1).ToArray()); }).ToArray();
    }

    public partial class StereoGridPoints
    {
        public StereoGridPoints(IReadOnlyList<Point2D> imagePointsPx0, IReadOnlyList<Point2D> imagePointsPx1) { ImagePointsPx0 = imagePointsPx0; ImagePointsPx1 = imagePointsPx1; }
        public IReadOnlyList<Point2D> ImagePointsPx0 { get; }
        public IReadOnlyList<Point2D> ImagePointsPx1 { get; }
    }

    /// <summary>Coordinate systems of a camera pair from a grid both cameras see or from picked points.</summary>
    public static class CoordinateSystemDetector3D
    {
        /// <summary>World positions (grid position × unit distance) of the grid points both cameras found, with their image points.</summary>
        public static List<Point3D> ExtractCommonPoints(CalibrationGridPoints grid0, CalibrationGridPoints grid1, out List<Point2D> firstPts, out List<Point2D> secondPts)
        {
            double unit = grid0.GridInfo?.GridUnitDistance ?? 1;
            var second = grid1.GridPositions.Select((p, i) => (p, i)).ToDictionary(x => x.p, x => grid1.ImagePointsPx[x.i]);
            var world = new List<Point3D>(); firstPts = new List<Point2D>(); secondPts = new List<Point2D>();
            for (int i = 0; i < grid0.GridPositions.Count; i++)
            {
                if (!second.TryGetValue(grid0.GridPositions[i], out var p1)) continue;
                world.Add(new Point3D(grid0.GridPositions[i].X * unit, grid0.GridPositions[i].Y * unit, 0));
                firstPts.Add(grid0.ImagePointsPx[i]); secondPts.Add(p1);
            }
            return world;
        }

        /// <summary>World length of successive point steps over their image length, averaged over both cameras.</summary>
        public static double ComputeAveragePixelSize(List<Point3D> worldPts, List<Point2D> firstPts, List<Point2D> secondPts)
        {
            double w = 0, px = 0;
            for (int i = 1; i < worldPts.Count; i++)
            {
                w += 2 * worldPts[i].DistanceTo(worldPts[i - 1]);
                px += firstPts[i].DistanceTo(firstPts[i - 1]) + secondPts[i].DistanceTo(secondPts[i - 1]);
            }
            return px == 0 ? throw new InvalidOperationException("Too few common grid points to compute a pixel size.") : w / px;
        }

        /// <summary>
        /// Triangulates the common grid points and fits the transform from the camera-0 frame to the grid
        /// frame (origin at grid position 0,0, grid plane as XY); the grid unit distance is measured.
        /// </summary>
        public static RigidTransform3D DetectMt(StereoCalibration calibration, CalibrationGridPoints grid0, CalibrationGridPoints grid1,
            out double gridUnitDist, out double avgPixelSize, out Point3D[] worldPts)
        {
            var gridPts = ExtractCommonPoints(grid0, grid1, out var p0, out var p1);
            if (gridPts.Count < 3) throw new InvalidOperationException("At least three grid points seen by both cameras are needed.");
            double unit = grid0.GridInfo?.GridUnitDistance ?? 1;
            var raw = calibration.RawMapper.TriangulateWorldPositionsMt(p0.ToArray(), p1.ToArray());
            double rawLen = 0, gridLen = 0;
            for (int i = 1; i < raw.Length; i++) { rawLen += raw[i].DistanceTo(raw[i - 1]); gridLen += gridPts[i].DistanceTo(gridPts[i - 1]) / unit; }
            gridUnitDist = rawLen / gridLen;
            double k = gridUnitDist / unit;
            var target = gridPts.Select(p => p * k).ToList();
            var transform = RigidFit.Fit(raw, target);
            worldPts = raw.Select(transform.Map).ToArray();
            avgPixelSize = ComputeAveragePixelSize(target, p0, p1);
            return transform;
        }

        /// <summary>
        /// The transform into a system with its origin at pt0, X along startX→endX and Y in the plane
        /// of X and startY→endY (a missing start is pt0). Axes already in axisPoints (X, Y, Z) are reused; else they are computed and stored there.
        /// </summary>
        public static RigidTransform3D ComputeFromPoints(ref Point3D pt0, ref Point3D? startPtX, ref Point3D endPtX, ref Point3D? startPtY, ref Point3D endPtY, ref Vector3D[] axisPoints)
        {
            if (axisPoints == null)
            {
                var x = (endPtX - (startPtX ?? pt0)).GetNormalizedVector();
                var z = x.Cross(endPtY - (startPtY ?? pt0)).GetNormalizedVector();
                axisPoints = new[] { x, z.Cross(x), z };
            }
            var rt = new Mat3D(axisPoints[0], axisPoints[1], axisPoints[2]).Transpose();
            return new RigidTransform3D(RotationMat3D.FromMat3D(rt, false), -(rt * (Vector3D)pt0));
        }
    }

    /// <summary>Places the world of each camera pair where the layout puts its camera unit.</summary>
    public static class JoinedStereoConfigurator
    {
        public static void ConfigureCalibrations(ICameraLayout layout, IReadOnlyList<StereoCalibration> calibrations)
        {
            var units = ((CameraUnitLayout)layout).Units;
            if (units.Count != calibrations.Count) throw new ArgumentException("The layout must hold one camera unit per calibration.", nameof(layout));
            for (int i = 0; i < calibrations.Count; i++)
            {
                var c = calibrations[i];
                var pose = c.CoordinateSystem.Pose?.ToRigidTransform3D() ?? RigidTransform3D.Translation(0, 0, -c.CoordinateSystem.WorkingDistance * c.WorldScale);
                c.CoordinateSystem = (RigidPose3D?)(RigidTransform3D.Translation(units[i].Offset.X, units[i].Offset.Y, 0) * pose).ToRigidPose();
                c.IsIndependent = layout is FreeformCameraLayout { CamerasIndependent: true };
            }
        }
    }

    /// <summary>Least-squares rigid transform between point sets (Kabsch).</summary>
    internal static class RigidFit
    {
        public static RigidTransform3D Fit(IReadOnlyList<Point3D> from, IReadOnlyList<Point3D> to)
        {
            var cf = Centroid(from); var ct = Centroid(to);
            var h = new double[3, 3];
            for (int i = 0; i < from.Count; i++)
            {
                var a = from[i] - cf; var b = to[i] - ct;
                for (int r = 0; r < 3; r++) for (int c = 0; c < 3; c++) h[r, c] += a[r] * b[c];
            }
            using Mat hm = Mat.FromArray(h), w = new(), u = new(), vt = new();
            Cv2.SVDecomp(hm, w, u, vt);
            using Mat v = vt.T(), ut = u.T();
            using Mat r0 = v * ut;
            double det = Cv2.Determinant(r0);
            using Mat d = Mat.FromArray(new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, det < 0 ? -1 : 1 } });
            using Mat rm = v * d * ut;
            var rot = new double[3, 3];
            for (int r = 0; r < 3; r++) for (int c = 0; c < 3; c++) rot[r, c] = rm.Get<double>(r, c);
            var m = Mat3D.FromArray3X3(rot);
            return new RigidTransform3D(RotationMat3D.FromMat3D(m, false), (Vector3D)ct - m * (Vector3D)cf);
        }

        private static Point3D Centroid(IReadOnlyList<Point3D> pts) =>
            new Point3D(pts.Average(p => p.X), pts.Average(p => p.Y), pts.Average(p => p.Z));
    }
}

namespace GalriNor.Calibration.Stereo3D.EpipolarRegion
{
    public static class EpipolarRegionExtensions
    {
        public static IEpipolarRegionProvider CreateRegionProvider(this StereoCalibrationMapper mapper) => mapper;
    }
}

namespace GalriNor.Calibration.Stereo3D.Pose
{
    /// <summary>Which point pairs the pose estimate kept.</summary>
    public class InlierMask
    {
        public InlierMask(IReadOnlyList<bool> valuesMask) { ValuesMask = valuesMask; }
        public IReadOnlyList<bool> ValuesMask { get; }
    }

    /// <summary>Relative pose of two calibrated cameras from point pairs given relative to their regions (empty: whole image).</summary>
    public class PoseEstimator
    {
        public double ThresholdPx { get; set; } = 1;
        public double Probability { get; set; } = 0.999;

        public PoseResult FindCameraPose(IReadOnlyList<ImagePointPairPx> pointPairs, ref Rectangle2I roi0Px, ICameraModelExt model0, ref Rectangle2I roi1Px, ICameraModelExt model1) =>
            PoseResult.Estimate(pointPairs, roi0Px, (CameraModel)model0, roi1Px, (CameraModel)model1, ThresholdPx, Probability);
    }

    /// <summary>
    /// The essential matrix of the undistorted pairs by RANSAC and the rotation and unit-length
    /// translation it holds (OpenCV FindEssentialMat/RecoverPose); the pose maps camera-0 to camera-1 coordinates.
    /// </summary>
    public class PoseResult
    {
        private readonly CameraModel _model0, _model1;
        private readonly Rectangle2I _roi0, _roi1;
        private readonly IReadOnlyList<ImagePointPairPx> _pairs;

        protected PoseResult(PoseResult other) : this(other._pairs, other._roi0, other._model0, other._roi1, other._model1, other.Pose, other.MaskArray) { }

        private PoseResult(IReadOnlyList<ImagePointPairPx> pairs, Rectangle2I roi0, CameraModel model0, Rectangle2I roi1, CameraModel model1, RigidTransform3D pose, InlierMask mask)
        {
            _pairs = pairs; _roi0 = roi0; _model0 = model0; _roi1 = roi1; _model1 = model1; Pose = pose; MaskArray = mask;
        }

        public RigidTransform3D Pose { get; }
        public InlierMask MaskArray { get; }

        internal static PoseResult Estimate(IReadOnlyList<ImagePointPairPx> pairs, Rectangle2I roi0, CameraModel model0, Rectangle2I roi1, CameraModel model1, double thresholdPx, double probability)
        {
            if (pairs.Count < 5) throw new InvalidOperationException("At least five point pairs are needed to estimate a camera pose.");
            var n0 = pairs.Select(p => Normalized(model0, p.Pt0Px, roi0)).ToArray();
            var n1 = pairs.Select(p => Normalized(model1, p.Pt1Px, roi1)).ToArray();
            double f = (model0.Matrix.Fx + model0.Matrix.Fy + model1.Matrix.Fx + model1.Matrix.Fy) / 4;
            using var mask = new Mat();
            using var e = Cv2.FindEssentialMat(InputArray.Create(n0), InputArray.Create(n1), 1.0, new Point2d(0, 0), EssentialMatMethod.Ransac, probability, thresholdPx / f, mask);
            if (e.Empty()) throw new InvalidOperationException("No camera pose fits the point pairs.");
            using var e3 = e.RowRange(0, 3);
            using Mat r = new(), t = new();
            Cv2.RecoverPose(e3, InputArray.Create(n0), InputArray.Create(n1), r, t, 1.0, new Point2d(0, 0), mask);
            var rot = new double[3, 3];
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) rot[i, j] = r.Get<double>(i, j);
            var pose = new RigidTransform3D(RotationMat3D.FromMat3D(Mat3D.FromArray3X3(rot), false), new Vector3D(t.Get<double>(0), t.Get<double>(1), t.Get<double>(2)));
            var inliers = Enumerable.Range(0, pairs.Count).Select(i => mask.Get<byte>(i) != 0).ToArray();
            return new PoseResult(pairs, roi0, model0, roi1, model1, pose, new InlierMask(inliers));
        }

        private static Point2d Normalized(CameraModel model, Point2D roiPx, Rectangle2I roi)
        {
            var u = model.Undistort(new Point2D(roiPx.X + roi.X, roiPx.Y + roi.Y));
            return new Point2d((u.X - model.Matrix.Cx) / model.Matrix.Fx, (u.Y - model.Matrix.Cy) / model.Matrix.Fy);
        }

        /// <summary>The point pairs the estimate kept.</summary>
        public IReadOnlyList<ImagePointPairPx> GetValidPointsPx() => _pairs.Where((p, i) => MaskArray.ValuesMask[i]).ToArray();

        /// <summary>Share (%) of the region covered by the convex hull of the kept first-camera points.</summary>
        public double ComputeCoveragePercent(Size2I roiSizePx)
        {
            var area = CalibrationGridPoints.ComputeConvexHullAndAreaPx(GetValidPointsPx().Select(p => p.Pt0Px).ToArray()).Item2;
            return roiSizePx.Width * roiSizePx.Height == 0 ? 0 : 100.0 * area / (roiSizePx.Width * roiSizePx.Height);
        }

        /// <summary>
        /// The calibration of the pair, scaled so that a pixel at the median depth of the kept points has
        /// avgPixelSize; the world is camera 0's frame or, else, has its origin on camera 0's axis at that depth.
        /// </summary>
        public StereoCalibration GetCalibration(string unitName, double avgPixelSize, bool assumeSquarePixels, bool coordSysAtCam0, out double maxEpipolarErrorPx)
        {
            var calibration = new StereoCalibration(_model0, _model1, Pose) { WorldUnitName = unitName };
            var valid = GetValidPointsPx();
            var unitMapper = calibration.ToRawMapper(_roi0, _roi1);
            var depths = valid.Select(p => unitMapper.TriangulateWorldPosition(p.Pt0Px, p.Pt1Px).Z).Where(z => z > 0).OrderBy(z => z).ToArray();
            if (depths.Length == 0) throw new InvalidOperationException("No kept point lies in front of the cameras.");
            double depth = depths[depths.Length / 2];
            var m = _model0.Matrix;
            double unitPixelSize = assumeSquarePixels ? depth / m.Fx : depth * (1 / m.Fx + 1 / m.Fy) / 2;
            calibration.WorldScale = avgPixelSize / unitPixelSize;
            calibration.AvgPixelSize = avgPixelSize;
            double workingDistance = depth * calibration.WorldScale;
            calibration.CoordinateSystem = coordSysAtCam0
                ? new StereoCoordinateSystem { Pose = RigidPose3D.Identity, WorkingDistance = workingDistance }
                : (RigidPose3D?)RigidTransform3D.Translation(0, 0, -workingDistance).ToRigidPose();
            maxEpipolarErrorPx = unitMapper.ComputeEpipolarErrorUndist(valid);
            return calibration;
        }
    }
}

namespace GalriNor.Calibration.Pose
{
    using GalriNor.Calibration.Stereo3D;
    using GalriNor.Calibration.Stereo3D.Pose;

    /// <summary>Relative pose of two calibrated cameras from point pairs in full-image pixels.</summary>
    public class StereoPoseEstimator
    {
        public double ThresholdPx { get; set; } = 1;
        public double Probability { get; set; } = 0.999;

        public StereoPoseEstimatorResult FindCameraPose(IReadOnlyList<ImagePointPairPx> pointPairs, CameraModel model0, CameraModel model1) =>
            new StereoPoseEstimatorResult(PoseResult.Estimate(pointPairs, default, model0, default, model1, ThresholdPx, Probability));
    }

    public class StereoPoseEstimatorResult : PoseResult
    {
        internal StereoPoseEstimatorResult(PoseResult result) : base(result) { }

        /// <summary>The calibration in pixel units (a pixel at the points' depth has size 1), world at camera 0.</summary>
        public StereoCalibration GetCalibration(string unitName) => GetCalibration(unitName, 1, true, true, out _);
    }
}

namespace GalriNor.Calibration.Intrinsics
{
    public partial interface ICameraModelExt
    {
        Size2I FullImageSizePx { get; }
    }
}
