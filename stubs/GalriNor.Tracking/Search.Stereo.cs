// Stand-in for GalriNor.Tracking, which no registry here serves: stereo estimates and a stereo tracker that follows each world point by template matching in both cameras of its pair and triangulating.
using System.Runtime.Serialization;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Common.PointSearchers;
using GalriNor.Tracking.Options;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Tracking.Search;

namespace GalriNor.Tracking.Search.Stereo
{
    public enum CorrespondenceFinderComputationMethod { Distorted, Undistorted, D1 }

    public partial class MatcherOptions
    {
        public int TemplateSide { get; set; }
        public double MaxFinalEpipolarUndistPx { get; set; } = 1;
    }

    [DataContract(Name = "CorrespondenceFinderOptions", Namespace = "")]
    public partial class CorrespondenceFinderOptions
    {
        public CorrespondenceFinderOptions(int templateSide) { MatcherOptions = new MatcherOptions { TemplateSide = templateSide }; }

        [DataMember] public CorrespondenceFinderComputationMethod ComputationMethod { get; set; }
        [DataMember] public MatcherOptions MatcherOptions { get; set; }
    }

    /// <summary>A point seen by both cameras of a pair: its position in the first image and in the world.</summary>
    public interface IStereoEstimate : ILocated
    {
        Point3D WorldPoint { get; }
    }

    [DataContract(Name = "ComputedStereoPoint", Namespace = "")]
    public partial class ComputedStereoPoint : IStereoEstimate
    {
        public ComputedStereoPoint(Point2D location, Point3D worldPoint) { Location = location; WorldPoint = worldPoint; }
        [DataMember] public Point2D Location { get; private set; }
        [DataMember] public Point3D WorldPoint { get; private set; }
    }

    [DataContract(Name = "ComputedLocation", Namespace = "")]
    public class ComputedLocation : IStereoEstimate
    {
        public ComputedLocation(Point2D location, Point3D worldPoint) { Location = location; WorldPoint = worldPoint; }
        [DataMember] public Point2D Location { get; private set; }
        [DataMember] public Point3D WorldPoint { get; private set; }
    }

    /// <summary>Refines reference world points before tracking starts.</summary>
    public interface IPositionConfirmer3D
    {
        void Confirm(IReadOnlyList<ImageB> images, Point3D?[] referencePoints, IReadOnlyList<IDynamicGridSearcher<IStereoEstimate>> estimates, IProgress<int> progress, CancellationToken ct);
    }

    /// <summary>Moves each reference point to the nearest stereo estimate when estimates exist; otherwise keeps it.</summary>
    public class PositionConfirmer3D : IPositionConfirmer3D
    {
        public PositionConfirmer3D(JoinedStereoMapper mapper, StereoCameraIndexMapper indexMapper, CorrespondenceFinderOptions options) { }

        public void Confirm(IReadOnlyList<ImageB> images, Point3D?[] referencePoints, IReadOnlyList<IDynamicGridSearcher<IStereoEstimate>> estimates, IProgress<int> progress, CancellationToken ct)
        {
            var all = estimates?.SelectMany(e => e.GetAll()).ToList();
            for (int i = 0; i < referencePoints.Length; i++)
            {
                ct.ThrowIfCancellationRequested();
                if (referencePoints[i] is { } p && all is { Count: > 0 })
                    referencePoints[i] = all.OrderBy(e => e.WorldPoint.DistanceTo(p)).First().WorldPoint;
                progress?.Report((i + 1) * 100 / Math.Max(1, referencePoints.Length));
            }
        }
    }

    /// <summary>Keeps reference points on a plane or cylinder by dropping them onto it.</summary>
    public class ShapePositionConfirmer3D : IPositionConfirmer3D
    {
        private readonly Func<Point3D, Point3D> _toShape;

        private ShapePositionConfirmer3D(Func<Point3D, Point3D> toShape) { _toShape = toShape; }

        public static ShapePositionConfirmer3D CreatePlanar(JoinedStereoMapper mapper) => new(p => new Point3D(p.X, p.Y, 0));

        public static ShapePositionConfirmer3D CreateCylindricalX(JoinedStereoMapper mapper, double radius) =>
            new(p =>
            {
                double r = Math.Sqrt(p.Y * p.Y + p.Z * p.Z);
                return r == 0 ? p : new Point3D(p.X, p.Y * radius / r, p.Z * radius / r);
            });

        public void Confirm(IReadOnlyList<ImageB> images, Point3D?[] referencePoints, IReadOnlyList<IDynamicGridSearcher<IStereoEstimate>> estimates, IProgress<int> progress, CancellationToken ct)
        {
            for (int i = 0; i < referencePoints.Length; i++)
                if (referencePoints[i] is { } p) referencePoints[i] = _toShape(p);
        }
    }

    /// <summary>
    /// Tracks world points of a joined 3D calibration: each point is followed in both images of the
    /// first pair that sees it, by template matching, and triangulated.
    /// </summary>
    public class JoinedStereoTracker : IDisposable
    {
        private readonly JoinedStereoMapper _mapper;
        private readonly StereoCameraIndexMapper _indexMapper;
        private readonly OptionsGroupManager _options;
        private readonly (int pair, Point2D p0, Point2D p1, byte[] t0, byte[] t1)?[] _state;

        private JoinedStereoTracker(JoinedStereoMapper mapper, StereoCameraIndexMapper indexMapper, OptionsGroupManager options)
        {
            _mapper = mapper;
            _indexMapper = indexMapper;
            _options = options;
            PointCount = options.GetTotalPointCount();
            _state = new (int, Point2D, Point2D, byte[], byte[])?[PointCount];
        }

        public int PointCount { get; }

        public static JoinedStereoTracker CreateDefault(JoinedStereoMapper mapper, StereoCameraIndexMapper indexMapper, OptionsGroupManager options) =>
            new JoinedStereoTracker(mapper, indexMapper, options);

        public void ResetReferencesMt(IReadOnlyList<CameraImageB> images, IReadOnlyList<Point3D?> worldPoints, bool fullReset)
        {
            for (int i = 0; i < PointCount; i++)
            {
                if (worldPoints[i] is not { } w) { if (fullReset) _state[i] = null; continue; }
                _state[i] = null;
                for (int pair = 0; pair < _mapper.PairCount && _state[i] == null; pair++)
                {
                    var m = _mapper.Mappers[pair];
                    if (m.WorldToImage(w, true) is not { } p0 || m.WorldToImage(w, false) is not { } p1) continue;
                    var size = _options.GetGroupOfPoint(i).Common.TemplateSize;
                    var t0 = TemplateMatcher.Cut(Image(images, pair, true), p0, size);
                    var t1 = TemplateMatcher.Cut(Image(images, pair, false), p1, size);
                    if (t0 != null && t1 != null) _state[i] = (pair, p0, p1, t0, t1);
                }
            }
        }

        public void TrackWorldPointsMt(IReadOnlyList<CameraImageB> images, Point3D?[] worldPoints)
        {
            for (int i = 0; i < PointCount; i++)
            {
                if (_state[i] is not { } s) { worldPoints[i] = null; continue; }
                var g = _options.GetGroupOfPoint(i);
                var p0 = TemplateMatcher.Search(Image(images, s.pair, true), s.t0, s.p0, g.Common.TemplateSize, g.Translation.MaxSearchDistance);
                var p1 = TemplateMatcher.Search(Image(images, s.pair, false), s.t1, s.p1, g.Common.TemplateSize, g.Translation.MaxSearchDistance);
                if (p0 == null || p1 == null) { worldPoints[i] = null; continue; }
                _state[i] = (s.pair, p0.Value, p1.Value, s.t0, s.t1);
                worldPoints[i] = _mapper.Mappers[s.pair].Triangulate(p0.Value, p1.Value);
            }
        }

        public void SetUpdatedPositionsMt(IReadOnlyList<Point3D?> worldPoints)
        {
            for (int i = 0; i < PointCount; i++)
            {
                if (worldPoints[i] is not { } w || _state[i] is not { } s) continue;
                var m = _mapper.Mappers[s.pair];
                if (m.WorldToImage(w, true) is { } p0 && m.WorldToImage(w, false) is { } p1) _state[i] = (s.pair, p0, p1, s.t0, s.t1);
            }
        }

        public void ClearReference(int index) => _state[index] = null;

        public void Dispose() { }

        private ImageB Image(IReadOnlyList<CameraImageB> images, int pair, bool first) => images[_indexMapper.GetCameraIndex(pair, first)].Image;
    }
}
