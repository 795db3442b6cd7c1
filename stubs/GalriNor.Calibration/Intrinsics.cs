// Stand-in for GalriNor.Calibration, which no registry here serves: the pinhole camera model (camera matrix, distortion coefficients, image size, camera id).
using System.Runtime.Serialization;
using GalriNor.Types.Geometry;

namespace GalriNor.Calibration.Intrinsics
{
    [DataContract(Name = "CameraMatrix", Namespace = "")]
    public partial class CameraMatrix
    {
        public CameraMatrix(double fx, double fy, double cx, double cy) { Fx = fx; Fy = fy; Cx = cx; Cy = cy; }

        [DataMember] public double Fx { get; set; }
        [DataMember] public double Fy { get; set; }
        [DataMember] public double Cx { get; set; }
        [DataMember] public double Cy { get; set; }
        public Point2D PrincipalPointPx => new Point2D(Cx, Cy);
    }

    [DataContract(Name = "Distortions", Namespace = "")]
    public class Distortions
    {
        [DataMember] public double K1 { get; set; }
        [DataMember] public double K2 { get; set; }
        [DataMember] public double K3 { get; set; }
        [DataMember] public double P1 { get; set; }
        [DataMember] public double P2 { get; set; }
    }

    [DataContract(Name = "CameraInfo", Namespace = "")]
    public partial class CameraInfo
    {
        [DataMember] public string CameraModelName { get; set; }
    }

    [DataContract(Name = "CameraModelInfo", Namespace = "")]
    public partial class CameraModelInfo
    {
        [DataMember] public double ReprojectionErrorPx { get; set; }
        [DataMember] public double CoveredAreaPercent { get; set; }
        [DataMember] public int DetectedImageCount { get; set; }
        [DataMember] public CameraInfo Camera { get; set; } = new CameraInfo();
    }

    /// <summary>
    /// A pinhole camera with radial (K1..K3) and tangential (P1, P2) distortion.
    /// </summary>
    [DataContract(Name = "CameraModel", Namespace = "")]
    [KnownType(typeof(SingleCameraModel))]
    public partial class CameraModel
    {
        public CameraModel(string cameraId, Size2I fullImageSizePx, CameraMatrix matrix, Distortions distortions = null)
        {
            CameraId = cameraId;
            FullImageSizePx = fullImageSizePx;
            Matrix = matrix;
            Distortions = distortions ?? new Distortions();
        }

        [DataMember] public string CameraId { get; set; }
        [DataMember] public Size2I FullImageSizePx { get; set; }
        [DataMember] public CameraMatrix Matrix { get; set; }
        [DataMember] public Distortions Distortions { get; set; }
        [DataMember] public CameraModelInfo Info { get; set; } = new CameraModelInfo();
        [DataMember] public bool FocalLengthCalibrated { get; set; }
        public string CameraModelName => Info.Camera.CameraModelName;

        /// <summary>Largest shift (px) that distortion gives a point of the image.</summary>
        public double MaxDistortionMovement => MaxShiftPx();

        public double MaxDistortionErrorPx => Info.ReprojectionErrorPx;

        /// <summary>The ideal (undistorted) position of a distorted image point, by fixed-point iteration.</summary>
        public Point2D Undistort(Point2D distortedPx)
        {
            var d = ToNormalized(distortedPx);
            var u = d;
            for (int i = 0; i < 10; i++)
            {
                var shifted = DistortNormalized(u);
                u = new Point2D(u.X + d.X - shifted.X, u.Y + d.Y - shifted.Y);
            }
            return FromNormalized(u);
        }

        public Point2D Distort(Point2D undistortedPx) => FromNormalized(DistortNormalized(ToNormalized(undistortedPx)));

        private Point2D ToNormalized(Point2D px) => new Point2D((px.X - Matrix.Cx) / Matrix.Fx, (px.Y - Matrix.Cy) / Matrix.Fy);
        private Point2D FromNormalized(Point2D n) => new Point2D(n.X * Matrix.Fx + Matrix.Cx, n.Y * Matrix.Fy + Matrix.Cy);

        private Point2D DistortNormalized(Point2D n)
        {
            double r2 = n.X * n.X + n.Y * n.Y;
            double radial = 1 + Distortions.K1 * r2 + Distortions.K2 * r2 * r2 + Distortions.K3 * r2 * r2 * r2;
            double x = n.X * radial + 2 * Distortions.P1 * n.X * n.Y + Distortions.P2 * (r2 + 2 * n.X * n.X);
            double y = n.Y * radial + Distortions.P1 * (r2 + 2 * n.Y * n.Y) + 2 * Distortions.P2 * n.X * n.Y;
            return new Point2D(x, y);
        }

        private double MaxShiftPx()
        {
            var corners = new[] { new Point2D(0, 0), new Point2D(FullImageSizePx.Width, 0), new Point2D(0, FullImageSizePx.Height), new Point2D(FullImageSizePx.Width, FullImageSizePx.Height) };
            return corners.Max(c => { var d = Distort(c); return Math.Sqrt((d.X - c.X) * (d.X - c.X) + (d.Y - c.Y) * (d.Y - c.Y)); });
        }
    }

    /// <summary>A camera model stored on its own (camera model files).</summary>
    [DataContract(Name = "SingleCameraModel", Namespace = "")]
    public class SingleCameraModel : CameraModel
    {
        public SingleCameraModel(string cameraId, Size2I fullImageSizePx, CameraMatrix matrix, Distortions distortions = null)
            : base(cameraId, fullImageSizePx, matrix, distortions) { }
    }

    /// <summary>When undistorting by iteration counts as converged.</summary>
    public partial class UndistortionCriteria
    {
        private UndistortionCriteria(double maxDistancePx) { MaxDistancePx = maxDistancePx; }
        public double MaxDistancePx { get; }
        public static UndistortionCriteria CreateForMaxDistancePx(double maxDistancePx) => new UndistortionCriteria(maxDistancePx);
    }
}
