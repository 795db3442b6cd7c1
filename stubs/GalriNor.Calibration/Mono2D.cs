// Stand-in for GalriNor.Calibration, which no registry here serves: single-camera plane calibration (an affine image-to-plane mapping, scaled by the world scale factor), its mappers and its zip file format.
using System.IO.Compression;
using System.Runtime.Serialization;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D.LegacyInfo;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;

namespace GalriNor.Calibration.Mono2D
{
    [DataContract(Name = "CsPose", Namespace = "")]
    public class CsPose
    {
        [DataMember] public double WorkingDistance { get; set; }
    }

    /// <summary>
    /// The camera's plane coordinate system: world = (A x + B y + C, D x + E y + F) * WorldScale for a
    /// full-image pixel (x, y).
    /// </summary>
    [DataContract(Name = "MonoCoordinates", Namespace = "")]
    public class MonoCoordinates
    {
        [DataMember] public double A { get; set; } = 1;
        [DataMember] public double B { get; set; }
        [DataMember] public double C { get; set; }
        [DataMember] public double D { get; set; }
        [DataMember] public double E { get; set; } = 1;
        [DataMember] public double F { get; set; }
        [DataMember] public double WorldScale { get; set; } = 1;
        [DataMember] public string WorldUnitName { get; set; } = "mm";
        [DataMember] public CsPose CsPose { get; set; } = new CsPose();
        [DataMember] public double ProjectionErrorPx { get; set; }
        public double MaxProjectionError => ProjectionErrorPx;
        public object CalibrationSetup { get; set; }
        /// <summary>The detected grid the coordinate system was fitted to; null when it was given by hand.</summary>
        public GridDetection.CalibrationGridPoints GridPoints { get; set; }

        /// <summary>World position of the image's top-left pixel.</summary>
        public Point2D WorldOrigin { get => new Point2D(C * WorldScale, F * WorldScale); set { C = value.X / WorldScale; F = value.Y / WorldScale; } }
    }

    [DataContract(Name = "MonoCalibration", Namespace = "")]
    public class MonoCalibration
    {
        public MonoCalibration(CameraModel model, MonoCoordinates coordinates)
        {
            Model = model ?? throw new ArgumentNullException(nameof(model));
            Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates));
        }

        [DataMember] public CameraModel Model { get; private set; }
        [DataMember] public MonoCoordinates Coordinates { get; private set; }

        /// <summary>Six affine coefficients (sx, sxy, tx, syx, sy, ty) of the world correction; null: none.</summary>
        [DataMember] private double[] _worldCorrection;

        /// <summary>World correction (rod calibration) applied after the plane mapping; null: none.</summary>
        public Types.Geometry.Transforms.ITransform2D WorldCorrectiveTransform
        {
            get => _worldCorrection == null ? null : Types.Geometry.Transforms.AffineTransform2D.FromCoeffs(_worldCorrection[0], _worldCorrection[1], _worldCorrection[2], _worldCorrection[3], _worldCorrection[4], _worldCorrection[5]);
            set => _worldCorrection = value == null ? null : new[] { value.Sx, value.Sxy, value.Tx, value.Syx, value.Sy, value.Ty };
        }

        /// <summary>A mapper for the camera's region of interest (the full image when null).</summary>
        public MonoMapper ToMapper(Rectangle2I? calibrationRect0Px, CoordinateSystemOffset calibOffset)
        {
            var roi = calibrationRect0Px ?? new Rectangle2I(0, 0, Model.FullImageSizePx.Width, Model.FullImageSizePx.Height);
            double wd = Coordinates.CsPose.WorkingDistance;
            // A plane moved towards the camera is seen larger: world lengths shrink by the distance ratio.
            double offsetFactor = wd > 0 ? (wd - calibOffset.DistanceTowardsCamera) / wd : 1;
            return new MonoMapper(this, roi, offsetFactor);
        }
    }

    /// <summary>Maps between one camera's region-of-interest pixels and world (plane) coordinates.</summary>
    public partial class MonoMapper
    {
        private readonly MonoCoordinates _cs;
        private readonly double _offsetFactor;

        public MonoMapper(MonoCalibration calibration, Rectangle2I roiPx, double offsetFactor)
        {
            Calibration = calibration;
            _cs = calibration.Coordinates;
            RoiPx = roiPx;
            _offsetFactor = offsetFactor;
        }

        public MonoCalibration Calibration { get; }
        public string CameraId => Calibration.Model.CameraId;
        public Rectangle2I RoiPx { get; }
        private double Scale => _cs.WorldScale * _offsetFactor;

        /// <summary>World length of one pixel, averaged over both image axes.</summary>
        public double AveragePixelSize => Math.Sqrt(Math.Abs((_cs.A * _cs.E - _cs.B * _cs.D) * (Calibration.WorldCorrectiveTransform is { } t ? t.Sx * t.Sy - t.Sxy * t.Syx : 1))) * Scale;

        public Point2D ImageToWorld(Point2D roiPx)
        {
            double x = roiPx.X + RoiPx.X, y = roiPx.Y + RoiPx.Y;
            var world = new Point2D((_cs.A * x + _cs.B * y + _cs.C) * Scale, (_cs.D * x + _cs.E * y + _cs.F) * Scale);
            return Calibration.WorldCorrectiveTransform?.Map(world) ?? world;
        }

        public Point2D WorldToImage(Point2D world)
        {
            if (Calibration.WorldCorrectiveTransform is { } t)
            {
                double tDet = t.Sx * t.Sy - t.Sxy * t.Syx, ux = world.X - t.Tx, uy = world.Y - t.Ty;
                world = new Point2D((t.Sy * ux - t.Sxy * uy) / tDet, (-t.Syx * ux + t.Sx * uy) / tDet);
            }
            double wx = world.X / Scale - _cs.C, wy = world.Y / Scale - _cs.F;
            double det = _cs.A * _cs.E - _cs.B * _cs.D;
            double x = (_cs.E * wx - _cs.B * wy) / det, y = (-_cs.D * wx + _cs.A * wy) / det;
            return new Point2D(x - RoiPx.X, y - RoiPx.Y);
        }

        /// <summary>World rectangle spanned by the region of interest.</summary>
        public Rectangle2D? ValidWorldRect
        {
            get
            {
                var corners = new[] { new Point2D(0, 0), new Point2D(RoiPx.Width, 0), new Point2D(0, RoiPx.Height), new Point2D(RoiPx.Width, RoiPx.Height) }.Select(ImageToWorld).ToArray();
                return new Rectangle2D(new Point2D(corners.Min(c => c.X), corners.Min(c => c.Y)), new Point2D(corners.Max(c => c.X), corners.Max(c => c.Y)));
            }
        }

        public bool IsInRoi(Point2D roiPx) => roiPx.X >= 0 && roiPx.Y >= 0 && roiPx.X < RoiPx.Width && roiPx.Y < RoiPx.Height;
    }

    /// <summary>
    /// All cameras of a 2D calibration mapped into one world plane; a world point maps to the first
    /// camera whose region of interest holds it.
    /// </summary>
    public partial class JoinedMonoMapper
    {
        public JoinedMonoMapper(IReadOnlyList<MonoMapper> mappers)
        {
            if (mappers.Count == 0) throw new ArgumentException("At least one camera needed.", nameof(mappers));
            Mappers = mappers;
            PrimaryCameraMapper = new PrimaryCameraMonoMapper(this);
        }

        public IReadOnlyList<MonoMapper> Mappers { get; }
        public int CameraCount => Mappers.Count;
        public string WorldUnitName => Mappers[0].Calibration.Coordinates.WorldUnitName;
        public string UnitName => WorldUnitName;
        public IReadOnlyList<string> UniqueCameraIds => Mappers.Select(m => m.CameraId).ToArray();
        public PrimaryCameraMonoMapper PrimaryCameraMapper { get; }

        public int GetCameraIndex(string cameraId) => UniqueCameraIds.ToList().IndexOf(cameraId);

        public PrimaryCameraMonoMapper CreatePrimaryCameraMapper() => new PrimaryCameraMonoMapper(this);
    }

    /// <summary>Maps camera points and world points for a joined 2D calibration.</summary>
    public class PrimaryCameraMonoMapper : IDisplayCoordinatesMapper
    {
        private readonly JoinedMonoMapper _joined;

        public PrimaryCameraMonoMapper(JoinedMonoMapper joined) { _joined = joined; }

        public bool Is3D => false;
        public string UnitName => _joined.WorldUnitName;
        public int CameraCount => _joined.CameraCount;

        public bool PrioritizeMappingToFirstCameraOrPair { get; set; }

        public double GetAveragePixelSize(int cameraIndex) => _joined.Mappers[cameraIndex].AveragePixelSize;

        public (Point3D wPt, bool is3D)? SingleImageToWorld(CameraPointPx pt)
        {
            if (pt.CameraIndex < 0 || pt.CameraIndex >= _joined.CameraCount) return null;
            var w = _joined.Mappers[pt.CameraIndex].ImageToWorld(pt.PointPx);
            return (new Point3D(w.X, w.Y, 0), false);
        }

        public CameraPointPx? WorldToSingleImage(Point3D world)
        {
            int first = -1;
            for (int i = 0; i < _joined.CameraCount; i++)
            {
                var px = _joined.Mappers[i].WorldToImage(world.ToPoint2DNoZ());
                if (_joined.Mappers[i].IsInRoi(px)) return new CameraPointPx(i, px);
                if (first < 0) first = i;
            }
            return null;
        }

        public CameraPointPx? WorldToCameraImage(Point3D world, int cameraIndex) =>
            new CameraPointPx(cameraIndex, _joined.Mappers[cameraIndex].WorldToImage(world.ToPoint2DNoZ()));

        /// <summary>True when the world line runs more along the image x axis than along y.</summary>
        public bool IsWorldLineMoreHorizontalInImage(Line2D worldLine)
        {
            var m = _joined.Mappers[0];
            var p0 = m.WorldToImage(worldLine.Pt0);
            var p1 = m.WorldToImage(worldLine.Pt1);
            return Math.Abs(p1.X - p0.X) >= Math.Abs(p1.Y - p0.Y);
        }
    }

    public static class MonoCalibrationExtensions
    {
        public static JoinedMonoMapper ToJoinedMapper(this IReadOnlyList<MonoCalibration> calibrations, IReadOnlyList<Rectangle2I> cameraRoIs, CoordinateSystemOffset csOffset) =>
            new JoinedMonoMapper(calibrations.Select((c, i) => c.ToMapper(cameraRoIs?[i], csOffset)).ToArray());
    }

    /// <summary>
    /// The 2D calibration file: a zip holding one XML entry per camera and an optional legacy info entry.
    /// </summary>
    public static class MonoCalibrationSerializer
    {
        private const string LegacyEntryName = "legacy.xml";

        public static void ToZipFile(IReadOnlyList<MonoCalibration> calibrations, string filePath, LegacyCalibrationInfo legacyInfo = null)
        {
            using var zip = new ZipArchive(File.Create(filePath), ZipArchiveMode.Create);
            for (int i = 0; i < calibrations.Count; i++) ZipXml.Write(zip, $"camera{i}.xml", calibrations[i]);
            if (legacyInfo != null) ZipXml.Write(zip, LegacyEntryName, legacyInfo);
        }

        public static IReadOnlyList<MonoCalibration> FromZipFile(string filePath, out LegacyCalibrationInfo legacyInfo)
        {
            using var zip = ZipFile.OpenRead(filePath);
            legacyInfo = zip.GetEntry(LegacyEntryName) is { } e ? ZipXml.Read<LegacyCalibrationInfo>(e) : null;
            return zip.Entries.Where(x => x.Name.StartsWith("camera")).OrderBy(x => int.Parse(x.Name[6..^4]))
                .Select(ZipXml.Read<MonoCalibration>).ToArray();
        }
    }

    /// <summary>Data-contract XML entries of a calibration zip.</summary>
    public static class ZipXml
    {
        public static void Write<T>(ZipArchive zip, string name, T value)
        {
            using var s = zip.CreateEntry(name).Open();
            new DataContractSerializer(typeof(T)).WriteObject(s, value);
        }

        public static T Read<T>(ZipArchiveEntry entry)
        {
            using var s = entry.Open();
            return (T)new DataContractSerializer(typeof(T)).ReadObject(s);
        }
    }
}
