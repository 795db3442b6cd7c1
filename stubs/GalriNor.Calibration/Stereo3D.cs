// Stand-in for GalriNor.Calibration, which no registry here serves: camera-pair calibration (pinhole cameras and their relative pose), its mappers (projection and midpoint triangulation) and its zip file format.
using System.IO.Compression;
using System.Runtime.Serialization;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Mono2D.LegacyInfo;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace GalriNor.Calibration.Stereo3D
{
    [DataContract(Name = "StereoCoordinateSystem", Namespace = "")]
    public partial class StereoCoordinateSystem
    {
        [DataMember] public double WorkingDistance { get; set; }

        /// <summary>Unit vector from the measuring plane towards the cameras (world -Z, cameras look along +Z).</summary>
        public Vector3D TowardsCameraDirection => Pose is { } p ? p.ToRigidTransform3D().Map(new Vector3D(0, 0, -1)) : new Vector3D(0, 0, -1);
    }

    /// <summary>
    /// Two pinhole cameras: world coordinates are camera 0's frame (z along its axis), scaled by
    /// WorldScale; StereoPose maps camera 0's frame into camera 1's.
    /// </summary>
    [DataContract(Name = "StereoCalibration", Namespace = "")]
    public partial class StereoCalibration
    {
        public StereoCalibration(CameraModel cameraModel0, CameraModel cameraModel1, RigidTransform3D stereoPose)
        {
            CameraModel0 = cameraModel0;
            CameraModel1 = cameraModel1;
            StereoPose = stereoPose;
        }

        [DataMember] public CameraModel CameraModel0 { get; private set; }
        [DataMember] public CameraModel CameraModel1 { get; private set; }
        [DataMember] public RigidTransform3D StereoPose { get; private set; }
        [DataMember] public double WorldScale { get; set; } = 1;
        [DataMember] public string WorldUnitName { get; set; } = "mm";
        [DataMember] public StereoCoordinateSystem CoordinateSystem { get; set; } = new StereoCoordinateSystem();
        [DataMember] public double RmsReprojectionErrorPx { get; set; }
        [DataMember] public double GridUnitDistance { get; set; } = 1;
        [DataMember] public bool IsIndependent { get; set; }
        public string UnitName => WorldUnitName;
        public string CameraId0 => CameraModel0.CameraId;
        public string CameraId1 => CameraModel1.CameraId;
        public Point3D WorldOrigin => new Point3D(0, 0, 0);

        public StereoCalibrationMapper ToMapper(CoordinateSystemOffset csOffset = default, (Rectangle2I, Rectangle2I)? rois = null) => new StereoCalibrationMapper(this, csOffset, rois);
    }

    /// <summary>
    /// Projects world points into both cameras of a pair and triangulates pairs of image points;
    /// image points are relative to each camera's region of interest when regions are given.
    /// </summary>
    public partial class StereoCalibrationMapper
    {
        private readonly double _offset;
        private readonly Rectangle2I _roi0, _roi1;

        public StereoCalibrationMapper(StereoCalibration calibration, CoordinateSystemOffset csOffset, (Rectangle2I, Rectangle2I)? rois = null)
        {
            Calibration = calibration;
            _offset = csOffset.DistanceTowardsCamera;
            (_roi0, _roi1) = rois ?? default;
        }

        public StereoCalibration Calibration { get; }

        /// <summary>Regions of interest of the two cameras that image points are relative to.</summary>
        public Rectangle2I Roi0Px => _roi0;
        public Rectangle2I Roi1Px => _roi1;

        /// <summary>World size of a pixel of camera 0 at the working distance.</summary>
        public double AveragePixelSize => Calibration.CoordinateSystem.WorkingDistance / Calibration.CameraModel0.Matrix.Fx * Calibration.WorldScale;

        /// <summary>World area camera 0 sees at the working distance.</summary>
        public Rectangle2D? ValidWorldRect
        {
            get
            {
                var size = Calibration.CameraModel0.FullImageSizePx;
                double p = AveragePixelSize;
                return new Rectangle2D(-Calibration.CameraModel0.Matrix.Cx * p, -Calibration.CameraModel0.Matrix.Cy * p, size.Width * p, size.Height * p);
            }
        }

        private Point3D ToCamera0(Point3D world) => Calibration.CoordinateSystem.Pose is { } p ? p.Invert().Map(world + Calibration.CoordinateSystem.TowardsCameraDirection * _offset) / Calibration.WorldScale : new Point3D(world.X / Calibration.WorldScale, world.Y / Calibration.WorldScale, world.Z / Calibration.WorldScale + Calibration.CoordinateSystem.WorkingDistance - _offset);
        private Point3D FromCamera0(Point3D cam) => Calibration.CoordinateSystem.Pose is { } p ? p.Map(cam * Calibration.WorldScale) - Calibration.CoordinateSystem.TowardsCameraDirection * _offset : new Point3D(cam.X * Calibration.WorldScale, cam.Y * Calibration.WorldScale, (cam.Z - Calibration.CoordinateSystem.WorkingDistance + _offset) * Calibration.WorldScale);

        /// <summary>Image point of a world point in the first or second camera; null behind the camera.</summary>
        public Point2D? WorldToImage(Point3D world, bool firstCamera)
        {
            var c = ToCamera0(world);
            if (!firstCamera) c = Calibration.StereoPose.Map(c);
            if (c.Z <= 0) return null;
            var m = (firstCamera ? Calibration.CameraModel0 : Calibration.CameraModel1).Matrix;
            var roi = firstCamera ? _roi0 : _roi1;
            return new Point2D(m.Fx * c.X / c.Z + m.Cx - roi.X, m.Fy * c.Y / c.Z + m.Cy - roi.Y);
        }

        /// <summary>World point nearest to both viewing rays (midpoint of their common perpendicular).</summary>
        public Point3D Triangulate(Point2D pt0Px, Point2D pt1Px)
        {
            var m0 = Calibration.CameraModel0.Matrix; var m1 = Calibration.CameraModel1.Matrix;
            pt0Px = new Point2D(pt0Px.X + _roi0.X, pt0Px.Y + _roi0.Y);
            pt1Px = new Point2D(pt1Px.X + _roi1.X, pt1Px.Y + _roi1.Y);
            var d0 = new Vector3D((pt0Px.X - m0.Cx) / m0.Fx, (pt0Px.Y - m0.Cy) / m0.Fy, 1);
            // Camera 1's centre and ray direction in camera 0's frame: X0 = R^T (X1 - t).
            var rt = Calibration.StereoPose.Mat3X3.Transpose();
            var o1 = (Point3D)(rt * (-Calibration.StereoPose.TVec3));
            var d1 = rt * new Vector3D((pt1Px.X - m1.Cx) / m1.Fx, (pt1Px.Y - m1.Cy) / m1.Fy, 1);
            var w = -(Vector3D)o1;
            double a = d0.Dot(d0), b = d0.Dot(d1), c = d1.Dot(d1), d = d0.Dot(w), e = d1.Dot(w);
            double den = a * c - b * b;
            double s = (b * e - c * d) / den, t = (a * e - b * d) / den;
            var p0 = d0 * s; var p1 = (Vector3D)o1 + d1 * t;
            var mid = (p0 + p1) * 0.5;
            return FromCamera0(new Point3D(mid.X, mid.Y, mid.Z));
        }
    }

    /// <summary>All camera pairs of a 3D calibration; a world point maps to the first pair that sees it.</summary>
    public partial class JoinedStereoMapper
    {
        private JoinedStereoMapper(IReadOnlyList<StereoCalibrationMapper> mappers) { Mappers = mappers; }

        public IReadOnlyList<StereoCalibrationMapper> Mappers { get; }
        public int PairCount => Mappers.Count;
        public string WorldUnitName => Mappers[0].Calibration.WorldUnitName;

        public static JoinedStereoMapper Create(CoordinateSystemOffset csOffset, IReadOnlyList<StereoCalibration> calibrations, IReadOnlyList<(Rectangle2I, Rectangle2I)> roisPairs = null) =>
            new JoinedStereoMapper(calibrations.Select((c, i) => c.ToMapper(csOffset, roisPairs?[i])).ToArray());

        public static JoinedStereoMapper CreateRaw(IReadOnlyList<StereoCalibration> calibrations) => Create(CoordinateSystemOffset.Zero, calibrations);

        public StereoCameraIndexMapper CreateCameraIndexMapper() => Mappers.Select(m => m.Calibration).ToArray().CreateCameraIndexMapper();

        /// <summary>
        /// The first pair whose first camera sees the point, with the point in both its images;
        /// with requireBothCameras the second camera must see it too.
        /// </summary>
        public (int imageIndex, ImagePointPairPx imagePointPair)? WorldToPrimaryImagePx(Point3D world, bool requireBothCameras = false)
        {
            for (int i = 0; i < Mappers.Count; i++)
            {
                var m = Mappers[i];
                if (m.WorldToImage(world, true) is { } p0 && Inside(p0, m.Calibration.CameraModel0) && m.WorldToImage(world, false) is { } p1
                    && (!requireBothCameras || Inside(p1, m.Calibration.CameraModel1)))
                    return (i, new ImagePointPairPx(p0, p1));
            }
            return null;
        }

        private static bool Inside(Point2D p, CameraModel model) =>
            p.X >= 0 && p.Y >= 0 && p.X < model.FullImageSizePx.Width && p.Y < model.FullImageSizePx.Height;
    }

    public static class StereoCalibrationListExtensions
    {
        public static StereoCameraIndexMapper CreateCameraIndexMapper(this IReadOnlyList<StereoCalibration> calibrations) =>
            new StereoCameraIndexMapper(calibrations.Select(c => new StereoCameraPair(c.CameraId0, c.CameraId1)).ToArray());

        public static void ToZipFile(this IReadOnlyList<StereoCalibration> calibrations, string filePath) =>
            StereoCalibrationSerializer.ToZipFile(calibrations, filePath);
    }

    /// <summary>The 3D calibration file: a zip holding one XML entry per camera pair and an optional legacy info entry.</summary>
    public static class StereoCalibrationSerializer
    {
        private const string LegacyEntryName = "legacy.xml";

        public static void ToZipFile(IReadOnlyList<StereoCalibration> calibrations, string filePath, LegacyCalibrationInfo legacyInfo = null)
        {
            using var zip = new ZipArchive(File.Create(filePath), ZipArchiveMode.Create);
            for (int i = 0; i < calibrations.Count; i++) ZipXml.Write(zip, $"pair{i}.xml", calibrations[i]);
            if (legacyInfo != null) ZipXml.Write(zip, LegacyEntryName, legacyInfo);
        }

        public static IReadOnlyList<StereoCalibration> FromZipFile(string filePath, out LegacyCalibrationInfo legacyInfo)
        {
            using var zip = ZipFile.OpenRead(filePath);
            legacyInfo = zip.GetEntry(LegacyEntryName) is { } e ? ZipXml.Read<LegacyCalibrationInfo>(e) : null;
            return zip.Entries.Where(x => x.Name.StartsWith("pair")).OrderBy(x => int.Parse(x.Name[4..^4]))
                .Select(ZipXml.Read<StereoCalibration>).ToArray();
        }
    }
}
