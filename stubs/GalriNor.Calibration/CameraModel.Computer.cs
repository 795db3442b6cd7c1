// Stand-in for GalriNor.Calibration, which no registry here serves: computing a camera model (pinhole matrix and distortions) from detected calibration grids, handed on to OpenCvSharp's CalibrateCamera.
using GalriNor.Calibration.Common.CalibrationSetup;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Pose;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Geometry;
using OpenCvSharp;

namespace GalriNor.Calibration.GridDetection
{
    public partial class CalibrationGridPoints
    {
        public CalibrationGridPoints(Size2I imageSize, CalibrationGridInfo gridInfo, IReadOnlyList<Point2D> imagePointsPx, IReadOnlyList<Point2I> gridPositions)
            : this(imagePointsPx, gridPositions)
        {
            ImageSize = imageSize;
            GridInfo = gridInfo;
        }

        public Size2I ImageSize { get; }
        public CalibrationGridInfo GridInfo { get; }
    }
}

namespace GalriNor.Calibration.Intrinsics
{
    public partial class UndistortionCriteria
    {
        public static UndistortionCriteria DefaultOpenCv => CreateForMaxDistancePx(0.01);
    }

    public partial class PointUndistortTerminationCriteria
    {
        public static PointUndistortTerminationCriteria DefaultOpenCv => CreateForMaxDistancePx(0.01);
    }

    public partial class CameraModel
    {
        /// <summary>A distortion-free model with the principal point at the image centre.</summary>
        public static SingleCameraModel CreateCentered(CameraInfo cameraInfo, Size2I imageSize, double focalLengthPx) =>
            new SingleCameraModel(cameraInfo.CameraId, imageSize, new CameraMatrix(focalLengthPx, focalLengthPx, imageSize.Width / 2.0, imageSize.Height / 2.0))
            {
                Info = new CameraModelInfo { Camera = cameraInfo }
            };
    }

    /// <summary>Computes a camera model from two or more views of a plane grid (OpenCV's calibration of a planar target).</summary>
    public class CameraModelComputer
    {
        public bool HaveComplexDistortions { get; set; }
        public object UndistortCriteria { get; set; }

        /// <summary>The grid's pose seen through the (distortion-free) camera matrix, and the RMS reprojection error in pixels.</summary>
        public void ComputeDistortions(CameraMatrix matrix, CalibrationGridPoints grid, out ObjectPose pose, out double avgErrorPx) =>
            pose = SolvePose(grid, new double[,] { { matrix.Fx, 0, matrix.Cx }, { 0, matrix.Fy, matrix.Cy }, { 0, 0, 1 } }, out avgErrorPx);

        /// <summary>The grid's pose through a guessed camera (focal length = longer image side, centred principal point).</summary>
        public static ObjectPose EstimatePoseWithError(CalibrationGridPoints grid, out double avgErrorPx)
        {
            double f = Math.Max(grid.ImageSize.Width, grid.ImageSize.Height);
            return SolvePose(grid, new double[,] { { f, 0, grid.ImageSize.Width / 2.0 }, { 0, f, grid.ImageSize.Height / 2.0 }, { 0, 0, 1 } }, out avgErrorPx);
        }

        private static ObjectPose SolvePose(CalibrationGridPoints grid, double[,] k, out double avgErrorPx)
        {
            double unit = grid.GridInfo?.GridUnitDistance ?? 1;
            var obj = grid.GridPositions.Select(p => new Point3f((float)(p.X * unit), (float)(p.Y * unit), 0)).ToArray();
            var img = grid.ImagePointsPx.Select(p => new Point2f((float)p.X, (float)p.Y)).ToArray();
            using var objMat = Mat.FromArray(obj); using var imgMat = Mat.FromArray(img);
            using var kMat = Mat.FromArray(k); using var dist = new Mat(); using var rVec = new Mat(); using var tVec = new Mat();
            Cv2.SolvePnP(objMat, imgMat, kMat, dist, rVec, tVec);
            using var projected = new Mat();
            Cv2.ProjectPoints(objMat, rVec, tVec, kMat, dist, projected);
            projected.GetArray(out Point2f[] proj);
            avgErrorPx = Math.Sqrt(proj.Select((p, i) => Math.Pow(p.X - img[i].X, 2) + Math.Pow(p.Y - img[i].Y, 2)).Average());
            return new ObjectPose(RigidTransform3D.FromRVecTVec(new Vector3D(rVec.Get<double>(0), rVec.Get<double>(1), rVec.Get<double>(2)),
                new Vector3D(tVec.Get<double>(0), tVec.Get<double>(1), tVec.Get<double>(2))));
        }

        /// <summary>The image size is the grids' own, or the camera's full resolution.</summary>
        public SingleCameraModel Compute(CameraInfo cameraInfo, IReadOnlyCollection<CalibrationGridPoints> grids)
        {
            var views = grids.ToArray();
            if (views.Length == 0) throw new ArgumentException("At least one grid is required.", nameof(grids));
            var size = views[0].ImageSize.Width > 0 ? views[0].ImageSize : cameraInfo.FullResolutionPx;
            var objectPoints = views.Select(g => g.GridPositions.Select(p =>
                new Point3f((float)(p.X * (g.GridInfo?.GridUnitDistance ?? 1)), (float)(p.Y * (g.GridInfo?.GridUnitDistance ?? 1)), 0)).ToArray()).ToArray();
            var imagePoints = views.Select(g => g.ImagePointsPx.Select(p => new Point2f((float)p.X, (float)p.Y)).ToArray()).ToArray();
            double f = Math.Max(size.Width, size.Height);
            var matrix = new double[3, 3] { { f, 0, size.Width / 2.0 }, { 0, f, size.Height / 2.0 }, { 0, 0, 1 } };
            var dist = new double[5];
            // Few views fix only the focal length: the principal point stays central and, unless asked, distortion stays off.
            var flags = CalibrationFlags.UseIntrinsicGuess | CalibrationFlags.FixPrincipalPoint | CalibrationFlags.FixAspectRatio
                        | (HaveComplexDistortions ? CalibrationFlags.None : CalibrationFlags.FixK1 | CalibrationFlags.FixK2 | CalibrationFlags.FixK3 | CalibrationFlags.ZeroTangentDist);
            double rms = Cv2.CalibrateCamera(objectPoints, imagePoints, new Size(size.Width, size.Height), matrix, dist, out _, out _, flags);
            return new SingleCameraModel(cameraInfo.CameraId, size, new CameraMatrix(matrix[0, 0], matrix[1, 1], matrix[0, 2], matrix[1, 2]),
                new Distortions { K1 = dist[0], K2 = dist[1], P1 = dist[2], P2 = dist[3], K3 = dist[4] })
            {
                FocalLengthCalibrated = true,
                Info = new CameraModelInfo { Camera = cameraInfo, ReprojectionErrorPx = rms, DetectedImageCount = views.Length }
            };
        }
    }
}
