// Stand-in for GalriNor.Calibration, which no registry here serves: the relative pose of two calibrated cameras from grids both saw, handed on to OpenCvSharp's StereoCalibrate (intrinsics kept).
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using OpenCvSharp;

namespace GalriNor.Calibration.Stereo3D
{
    /// <summary>
    /// Computes the relative pose of two already calibrated cameras from grid views both saw.
    /// Compute pairs view v of camera 0 with view v of camera 1, keeping only grid positions found
    /// in both, and scales them by the view's grid unit distance (1 when unset) into planar object
    /// points. These go with each camera's matrix and five distortion coefficients to OpenCvSharp's
    /// StereoCalibrate with the intrinsics fixed. The rotation becomes a Rodrigues vector for the
    /// pose, and the fundamental matrix and RMS error go into the returned calibration.
    /// </summary>
    public class FundamentalMatrix
    {
        public FundamentalMatrix(double[,] matrix3X3) { Matrix3X3 = matrix3X3; }
        public double[,] Matrix3X3 { get; }
    }

    public partial class StereoCalibration
    {
        public ICameraModelExt CameraModel0Ext => CameraModel0;
        public ICameraModelExt CameraModel1Ext => CameraModel1;
        /// <summary>The fundamental matrix of a computed calibration (camera 0 to camera 1 pixels); not stored in files.</summary>
        public FundamentalMatrix FMat3X3 { get; set; }
    }

    /// <summary>Grid view i of camera 0 pairs with view i of camera 1; the pose maps camera-0 coordinates to camera-1 coordinates.</summary>
    public partial class StereoCalibrator
    {
        private readonly CameraModel _model0, _model1;
        private readonly CalibrationGridPoints[] _grids0, _grids1;
        private readonly string _unitName;

        private StereoCalibrator(CameraModel model0, IReadOnlyCollection<CalibrationGridPoints> grids0, CameraModel model1, IReadOnlyCollection<CalibrationGridPoints> grids1, string unitName)
        {
            _model0 = model0; _model1 = model1; _grids0 = grids0.ToArray(); _grids1 = grids1.ToArray(); _unitName = unitName;
            if (_grids0.Length != _grids1.Length || _grids0.Length == 0) throw new ArgumentException("Both cameras need the same, non-zero number of grid views.");
        }

        public static StereoCalibrator CreateForCameras(CameraModel model0, IReadOnlyCollection<CalibrationGridPoints> grids0, CameraModel model1, IReadOnlyCollection<CalibrationGridPoints> grids1, string unitName) =>
            new StereoCalibrator(model0, grids0, model1, grids1, unitName);

        public StereoCalibration Compute()
        {
            var obj = new List<Point3f[]>(); var img0 = new List<Point2f[]>(); var img1 = new List<Point2f[]>();
            for (int v = 0; v < _grids0.Length; v++)
            {
                var pairs = Pairs(v).ToArray();
                double unit = _grids0[v].GridInfo?.GridUnitDistance ?? 1;
                obj.Add(pairs.Select(p => new Point3f((float)(p.Pos.X * unit), (float)(p.Pos.Y * unit), 0)).ToArray());
                img0.Add(pairs.Select(p => new Point2f((float)p.P0.X, (float)p.P0.Y)).ToArray());
                img1.Add(pairs.Select(p => new Point2f((float)p.P1.X, (float)p.P1.Y)).ToArray());
            }
            using Mat r = new(), t = new(), e = new(), f = new();
            var size = _model0.FullImageSizePx;
            double rms = Cv2.StereoCalibrate(obj, img0, img1, K(_model0), D(_model0), K(_model1), D(_model1), new Size(size.Width, size.Height),
                r, t, e, f, CalibrationFlags.FixIntrinsic);
            using var rVec = new Mat();
            Cv2.Rodrigues(r, rVec);
            var pose = RigidTransform3D.FromRVecTVec(new Vector3D(rVec.Get<double>(0), rVec.Get<double>(1), rVec.Get<double>(2)),
                new Vector3D(t.Get<double>(0), t.Get<double>(1), t.Get<double>(2)));
            var fm = new double[3, 3];
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) fm[i, j] = f.Get<double>(i, j);
            return new StereoCalibration(_model0, _model1, pose) { WorldUnitName = _unitName, RmsReprojectionErrorPx = rms, FMat3X3 = new FundamentalMatrix(fm) };
        }

        /// <summary>RMS distance (px) of the camera-1 points from the epipolar lines of their camera-0 points, per view.</summary>
        public double[] ComputeImagePairEpipolarErrorsPx(double[,] f) =>
            Enumerable.Range(0, _grids0.Length).Select(v =>
            {
                var d = Pairs(v).Select(p =>
                {
                    double a = f[0, 0] * p.P0.X + f[0, 1] * p.P0.Y + f[0, 2], b = f[1, 0] * p.P0.X + f[1, 1] * p.P0.Y + f[1, 2], c = f[2, 0] * p.P0.X + f[2, 1] * p.P0.Y + f[2, 2];
                    double dist = (a * p.P1.X + b * p.P1.Y + c) / Math.Sqrt(a * a + b * b);
                    return dist * dist;
                }).ToArray();
                return d.Length == 0 ? 0 : Math.Sqrt(d.Average());
            }).ToArray();

        private IEnumerable<(Point2I Pos, Point2D P0, Point2D P1)> Pairs(int view)
        {
            var g1 = _grids1[view].GridPositions.Select((p, i) => (p, i)).ToDictionary(x => x.p, x => _grids1[view].ImagePointsPx[x.i]);
            var g0 = _grids0[view];
            for (int i = 0; i < g0.GridPositions.Count; i++)
                if (g1.TryGetValue(g0.GridPositions[i], out var p1)) yield return (g0.GridPositions[i], g0.ImagePointsPx[i], p1);
        }

        private static double[,] K(CameraModel m) => new double[,] { { m.Matrix.Fx, 0, m.Matrix.Cx }, { 0, m.Matrix.Fy, m.Matrix.Cy }, { 0, 0, 1 } };
        private static double[] D(CameraModel m) => new[] { m.Distortions.K1, m.Distortions.K2, m.Distortions.P1, m.Distortions.P2, m.Distortions.K3 };
    }
}
