// Stand-in for GalriNor.Calibration, which no registry here serves: the plane (2D) system calibrator: circle-grid detection as dark (or light) blob centroids sorted into rows, and per camera a least-squares affine image-to-grid-plane fit.
using GalriNor.Calibration.Common.CalibrationSetup;
using GalriNor.Calibration.Common.CameraLayout;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using IntrinsicsModel = GalriNor.Calibration.Intrinsics.CameraModel;

namespace GalriNor.Calibration.GridDetection
{
    /// <summary>Result of a marker detection; Ok, Valid and Success name the same value.</summary>
    public enum MarkerDetectionResult { UnknownError = 0, Ok = 1, Valid = 1, Success = 1, Successful = 1, NotFound = 2, TooFewKeyPointsDetected = 3 }

    /// <summary>Finds the circles of a regular grid: blob centroids, rows from top to bottom, each row left to right; (0,0) is the top-left circle.</summary>
    public class CircleGridPointFinder
    {
        private readonly CalibrationGridInfo _gridInfo;

        public CircleGridPointFinder(CalibrationGridInfo gridInfo) { _gridInfo = gridInfo ?? throw new ArgumentNullException(nameof(gridInfo)); }

        public MarkerDetectionResult TryFindPoints(ImageB image, out CalibrationGridPoints gridPoints)
        {
            gridPoints = null;
            var centroids = FindBlobCentroids(image, _gridInfo.LightBackground);
            int w = _gridInfo.GridSize.Width, h = _gridInfo.GridSize.Height;
            if (centroids.Count == 0) return MarkerDetectionResult.NotFound;
            if (centroids.Count != w * h) return MarkerDetectionResult.TooFewKeyPointsDetected;
            var rows = centroids.OrderBy(p => p.Y).Chunk(w).Select(r => r.OrderBy(p => p.X).ToArray()).ToArray();
            var pts = new List<Point2D>(); var pos = new List<Point2I>();
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) { pts.Add(rows[y][x]); pos.Add(new Point2I(x, _gridInfo.MirrorY ? h - 1 - y : y)); }
            gridPoints = new CalibrationGridPoints(image.Size, _gridInfo, pts, pos);
            return MarkerDetectionResult.Ok;
        }

        /// <summary>Centroids of the 4-connected regions darker (light background) or lighter than the mid grey of the image, blobs touching the border left out.</summary>
        private static List<Point2D> FindBlobCentroids(ImageB image, bool lightBackground)
        {
            int width = image.Width, height = image.Height;
            var data = image.ToArray();
            int min = data.Min(b => (int)b), max = data.Max(b => (int)b);
            var res = new List<Point2D>();
            if (max - min < 32) return res;
            int threshold = (min + max) / 2;
            var seen = new bool[data.Length];
            var stack = new Stack<int>();
            for (int start = 0; start < data.Length; start++)
            {
                if (seen[start] || (data[start] < threshold) != lightBackground) continue;
                double sx = 0, sy = 0; int n = 0; bool border = false;
                seen[start] = true; stack.Push(start);
                while (stack.Count > 0)
                {
                    int i = stack.Pop(), x = i % width, y = i / width;
                    sx += x; sy += y; n++;
                    if (x == 0 || y == 0 || x == width - 1 || y == height - 1) border = true;
                    foreach (int j in new[] { x > 0 ? i - 1 : -1, x < width - 1 ? i + 1 : -1, y > 0 ? i - width : -1, y < height - 1 ? i + width : -1 })
                        if (j >= 0 && !seen[j] && (data[j] < threshold) == lightBackground) { seen[j] = true; stack.Push(j); }
                }
                if (!border && n > 2) res.Add(new Point2D(sx / n, sy / n));
            }
            return res;
        }
    }
}

namespace GalriNor.Calibration.Common.CameraLayout
{
    public enum GridXAxisOrientation { Unknown, LeftToRight, RightToLeft, TopToBottom, BottomToTop }

    /// <summary>Cameras placed at world offsets in the grid plane.</summary>
    public abstract class CameraUnitLayout : ICameraLayout
    {
        private readonly List<(CameraInfo Camera, Point2D Offset)> _units = new();
        public IReadOnlyList<(CameraInfo Camera, Point2D Offset)> Units => _units;
        protected void Add(CameraInfo camInfo, Point2D offset) => _units.Add((camInfo, offset));
    }

    public partial class FreeformCameraLayout : CameraUnitLayout
    {
        public FreeformCameraLayout(bool camerasIndependent) { CamerasIndependent = camerasIndependent; }
        public bool CamerasIndependent { get; }
        public void AddCameraUnit(CameraInfo camInfo, Point2D offset) => Add(camInfo, offset);
    }

    public class PlanarCameraLayout : CameraUnitLayout
    {
        /// <summary>Camera i stands i * distance along the world X axis.</summary>
        public static PlanarCameraLayout CreateHorizontal(double distance, IReadOnlyList<CameraInfo> camInfos)
        {
            var layout = new PlanarCameraLayout();
            for (int i = 0; i < camInfos.Count; i++) layout.Add(camInfos[i], new Point2D(i * distance, 0));
            return layout;
        }
    }
}

namespace GalriNor.Calibration.Intrinsics
{
    /// <summary>A camera model that a calibration may be given instead of computing one.</summary>
    public partial interface ICameraModelExt
    {
        bool FocalLengthCalibrated { get; }
        double ReprojectionErrorPx { get; }
        IReadOnlyList<double> RmsReprojectionErrorsPx { get; }
    }

    public partial class CameraModel : ICameraModelExt
    {
        public double ReprojectionErrorPx => Info.ReprojectionErrorPx;
        public IReadOnlyList<double> RmsReprojectionErrorsPx => Info.ImageReprojectionErrorsPx;
    }

    public partial class CameraInfo
    {
        public Size2I FullResolutionPx { get; set; }
    }

    /// <summary>When undistorting a point by iteration counts as converged.</summary>
    public partial class PointUndistortTerminationCriteria
    {
        private PointUndistortTerminationCriteria(double maxDistancePx) { MaxDistancePx = maxDistancePx; }
        public double MaxDistancePx { get; }
        public static PointUndistortTerminationCriteria CreateForMaxDistancePx(double maxDistancePx) => new PointUndistortTerminationCriteria(maxDistancePx);
    }
}

namespace GalriNor.Calibration.Plane2D
{
    public class SystemCalibrationResult
    {
        public SystemCalibrationResult(MarkerDetectionResult detectionResult, CalibrationGridPoints gridPoints, IntrinsicsModel cameraModel)
        {
            DetectionResult = detectionResult; GridPoints = gridPoints; CameraModel = cameraModel;
        }

        public MarkerDetectionResult DetectionResult { get; }
        public CalibrationGridPoints GridPoints { get; }
        public IntrinsicsModel CameraModel { get; }
    }

    /// <summary>
    /// Collects one detected grid per camera and grid distance. The camera model is a distortion-free pinhole
    /// (focal length = longer image side, principal point = image centre) unless one is given; the plane mapping
    /// is the least-squares affine fit of the image points to their grid positions times the unit distance.
    /// </summary>
    public class SystemCalibrator
    {
        private readonly IReadOnlyList<CameraInfo> _cameras;
        private readonly CalibrationGridInfo _gridInfo;
        private readonly Dictionary<(int, decimal), (CalibrationGridPoints Points, IntrinsicsModel Model)> _grids = new();

        public SystemCalibrator(IReadOnlyList<CameraInfo> cameras, CalibrationGridInfo gridInfo, bool camerasIndependent)
        {
            _cameras = cameras ?? throw new ArgumentNullException(nameof(cameras));
            _gridInfo = gridInfo ?? throw new ArgumentNullException(nameof(gridInfo));
            CamerasIndependent = camerasIndependent;
        }

        public bool CamerasIndependent { get; }
        public PointUndistortTerminationCriteria UndistortCriteria { get; set; }
        public GridXAxisOrientation GridXAxisOrientation { get; private set; } = GridXAxisOrientation.Unknown;

        public SystemCalibrationResult AddOrReplaceCalibration(int cameraIndex, decimal gridDistance, ImageB image, ICameraModelExt cameraModel)
        {
            var result = new CircleGridPointFinder(_gridInfo).TryFindPoints(image, out var points);
            if (result != MarkerDetectionResult.Ok) return new SystemCalibrationResult(result, null, null);
            var cam = _cameras[cameraIndex];
            var model = cameraModel as IntrinsicsModel ?? new IntrinsicsModel(cam.CameraId, image.Size,
                new CameraMatrix(Math.Max(image.Width, image.Height), Math.Max(image.Width, image.Height), image.Width / 2.0, image.Height / 2.0));
            model.Info.Camera = cam;
            var coords = Fit(points);
            model.Info.ReprojectionErrorPx = coords.ProjectionErrorPx;
            model.Info.DetectedImageCount = 1;
            lock (_grids)
            {
                _grids[(cameraIndex, gridDistance)] = (points, model);
                if (GridXAxisOrientation == GridXAxisOrientation.Unknown)
                    GridXAxisOrientation = points.GetXAxisOrientation() switch
                    {
                        VectorOrientation.Right => GridXAxisOrientation.LeftToRight,
                        VectorOrientation.Left => GridXAxisOrientation.RightToLeft,
                        VectorOrientation.Up => GridXAxisOrientation.TopToBottom,
                        VectorOrientation.Down => GridXAxisOrientation.BottomToTop,
                        _ => GridXAxisOrientation.Unknown
                    };
            }
            return new SystemCalibrationResult(result, points, model);
        }

        public bool TryRemoveCalibration(int cameraIndex, decimal gridDistance)
        {
            lock (_grids) return _grids.Remove((cameraIndex, gridDistance));
        }

        /// <summary>The plane calibration of the first camera of the layout that holds a grid, at its smallest grid distance, shifted by the camera's layout offset.</summary>
        public SystemCalibration GetSystemCalibration(ICameraLayout layout, bool computeCameraModels)
        {
            var units = (layout as CameraUnitLayout)?.Units;
            lock (_grids)
            {
                var key = _grids.Keys.OrderBy(k => k.Item1).ThenBy(k => k.Item2).FirstOrDefault(k => true);
                if (!_grids.ContainsKey(key)) throw new InvalidOperationException("No calibration grid detected yet.");
                var (points, model) = _grids[key];
                var coords = Fit(points);
                var offset = units != null && key.Item1 < units.Count ? units[key.Item1].Offset : new Point2D(0, 0);
                coords.C += offset.X; coords.F += offset.Y;
                coords.CsPose.WorkingDistance = (double)key.Item2;
                return new SystemCalibration(new MonoCalibration(model, coords));
            }
        }

        private MonoCoordinates Fit(CalibrationGridPoints points)
        {
            var cs = PlaneFit.Affine(points.ImagePointsPx, points.GridPositions.Select(p => new Point2D(p.X * _gridInfo.GridUnitDistance, p.Y * _gridInfo.GridUnitDistance)).ToArray(), _gridInfo.UnitName);
            cs.GridPoints = points;
            return cs;
        }
    }
}

namespace GalriNor.Calibration.Plane2D
{
    /// <summary>The plane calibration of a camera system, handed on as the mono calibration it holds.</summary>
    public class SystemCalibration
    {
        public SystemCalibration(MonoCalibration calibration) { Calibration = calibration ?? throw new ArgumentNullException(nameof(calibration)); }
        public MonoCalibration Calibration { get; }
        public static implicit operator MonoCalibration(SystemCalibration calibration) => calibration?.Calibration;
    }

    /// <summary>A coordinate system given by a pixel size and the image line of its X axis (origin at the line start).</summary>
    public class SimilarityCoordSystemInfo
    {
        public SimilarityCoordSystemInfo(double pixelSize, Line2D xAxis0Px) { PixelSize = pixelSize; XAxis0Px = xAxis0Px; }
        public double PixelSize { get; }
        public Line2D XAxis0Px { get; }
        public bool IsLeftHanded { get; set; }
    }

    public class PerspectiveCoordinates
    {
        public Point2D Origin { get; set; }
        public Point2D XAxis { get; set; }
        public Point2D YAxis { get; set; }
        public Point2D XyAxis { get; set; }
    }

    /// <summary>A coordinate system given by the image corners of a rectangle of known size.</summary>
    public partial class PerspectiveCoordSystemInfo
    {
        public PerspectiveCoordSystemInfo(PerspectiveCoordinates coordinates, double width, double height) { Coordinates = coordinates; Width = width; Height = height; }
        public PerspectiveCoordinates Coordinates { get; }
        public double Width { get; }
        public double Height { get; }
    }

    /// <summary>
    /// Calibrates from hand-given coordinate systems: the plane mapping is the affine fit of the given image
    /// points to their world positions; the camera model is a distortion-free pinhole unless one is given.
    /// The result is the calibration of the layout's first camera, shifted by its world origin.
    /// </summary>
    public class SimpleCalibrator
    {
        private readonly decimal _gridDistance;
        private readonly CameraUnitLayout _layout;
        private readonly string _unitName;

        public SimpleCalibrator(decimal gridDistanceToReferencePlane, ICameraLayout layout, string unitName)
        {
            _gridDistance = gridDistanceToReferencePlane;
            _layout = layout as CameraUnitLayout ?? throw new ArgumentException("Unknown camera layout.", nameof(layout));
            _unitName = unitName;
        }

        public SystemCalibration Calibrate(IReadOnlyList<SimilarityCoordSystemInfo> csInfos, IReadOnlyList<ICameraModelExt> cameraModels)
        {
            var cs = csInfos[0];
            var p0 = cs.XAxis0Px.Pt0;
            double len = Math.Sqrt(Math.Pow(cs.XAxis0Px.Pt1.X - p0.X, 2) + Math.Pow(cs.XAxis0Px.Pt1.Y - p0.Y, 2));
            double ux = (cs.XAxis0Px.Pt1.X - p0.X) / len, uy = (cs.XAxis0Px.Pt1.Y - p0.Y) / len, sign = cs.IsLeftHanded ? -1 : 1;
            // Image points at the origin, one pixel along X and one pixel along the perpendicular.
            var img = new[] { p0, new Point2D(p0.X + ux, p0.Y + uy), new Point2D(p0.X - uy * sign, p0.Y + ux * sign) };
            var world = new[] { new Point2D(0, 0), new Point2D(cs.PixelSize, 0), new Point2D(0, cs.PixelSize) };
            return Create(PlaneFit.Affine(img, world, _unitName), cameraModels);
        }

        public SystemCalibration Calibrate(IReadOnlyList<PerspectiveCoordSystemInfo> csInfos, IReadOnlyList<ICameraModelExt> cameraModels)
        {
            var c = csInfos[0];
            var img = new[] { c.Coordinates.Origin, c.Coordinates.XAxis, c.Coordinates.YAxis, c.Coordinates.XyAxis };
            var world = new[] { new Point2D(0, 0), new Point2D(c.Width, 0), new Point2D(0, c.Height), new Point2D(c.Width, c.Height) };
            return Create(PlaneFit.Affine(img, world, _unitName), cameraModels);
        }

        private SystemCalibration Create(MonoCoordinates cs, IReadOnlyList<ICameraModelExt> cameraModels)
        {
            var (cam, offset) = _layout.Units[0];
            var size = cam.FullResolutionPx;
            var model = cameraModels?[0] as IntrinsicsModel ?? new IntrinsicsModel(cam.CameraId, size,
                new CameraMatrix(Math.Max(size.Width, size.Height), Math.Max(size.Width, size.Height), size.Width / 2.0, size.Height / 2.0));
            model.Info.Camera = cam;
            cs.C += offset.X; cs.F += offset.Y;
            cs.CsPose.WorkingDistance = (double)_gridDistance;
            return new SystemCalibration(new MonoCalibration(model, cs));
        }
    }

    public static class PlaneFit
    {
        /// <summary>Least-squares affine mapping of the image points onto their world points; the error is the RMS residual in pixels.</summary>
        public static MonoCoordinates Affine(IReadOnlyList<Point2D> img, IReadOnlyList<Point2D> world, string unitName)
        {
            // Normal equations of world = a x + b y + c, solved for X and Y by Cramer's rule.
            double sxx = 0, sxy = 0, syy = 0, sx = 0, sy = 0, n = img.Count;
            double bx0 = 0, bx1 = 0, bx2 = 0, by0 = 0, by1 = 0, by2 = 0;
            for (int i = 0; i < img.Count; i++)
            {
                double x = img[i].X, y = img[i].Y;
                sxx += x * x; sxy += x * y; syy += y * y; sx += x; sy += y;
                bx0 += x * world[i].X; bx1 += y * world[i].X; bx2 += world[i].X;
                by0 += x * world[i].Y; by1 += y * world[i].Y; by2 += world[i].Y;
            }
            var m = new[,] { { sxx, sxy, sx }, { sxy, syy, sy }, { sx, sy, n } };
            var px = Solve(m, bx0, bx1, bx2); var py = Solve(m, by0, by1, by2);
            var cs = new MonoCoordinates { A = px[0], B = px[1], C = px[2], D = py[0], E = py[1], F = py[2], WorldUnitName = unitName };
            double pixelSize = Math.Sqrt(Math.Abs(cs.A * cs.E - cs.B * cs.D));
            double sq = 0;
            for (int i = 0; i < img.Count; i++)
            {
                double dx = cs.A * img[i].X + cs.B * img[i].Y + cs.C - world[i].X, dy = cs.D * img[i].X + cs.E * img[i].Y + cs.F - world[i].Y;
                sq += dx * dx + dy * dy;
            }
            cs.ProjectionErrorPx = pixelSize > 0 ? Math.Sqrt(sq / n) / pixelSize : 0;
            return cs;
        }

        private static double[] Solve(double[,] m, double b0, double b1, double b2)
        {
            double d = Mat3D.FromArray3X3(m).Determinant();
            if (Math.Abs(d) < 1e-12) throw new InvalidOperationException("Grid points are degenerate.");
            var res = new double[3];
            for (int c = 0; c < 3; c++)
            {
                var a = (double[,])m.Clone();
                a[0, c] = b0; a[1, c] = b1; a[2, c] = b2;
                res[c] = Mat3D.FromArray3X3(a).Determinant() / d;
            }
            return res;
        }
    }
}
