// Stand-in for GalriNor.Tracking, which no registry here serves: follows points of joined 2D cameras from image to image by plain template matching (sum of squared differences within the search distance).
using GalriNor.Calibration.Mono2D;
using GalriNor.Tracking.Options;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

namespace GalriNor.Tracking.Search
{
    public class TrackingResult
    {
        public Point2D?[] TrackedPointPositionsPx { get; set; } = Array.Empty<Point2D?>();
    }

    /// <summary>
    /// Tracks world points of a joined 2D calibration: each point's template is cut from the
    /// reference image of its camera and searched for in each new image around its last position.
    /// </summary>
    public class JoinedCamerasTracker : IDisposable
    {
        private readonly JoinedMonoMapper _mapper;
        private readonly OptionsGroupManager _options;
        private readonly byte[][] _templates;
        private readonly CameraPointPx?[] _positions;

        private JoinedCamerasTracker(JoinedMonoMapper mapper, OptionsGroupManager options)
        {
            _mapper = mapper;
            _options = options;
            PointCount = options.GetTotalPointCount();
            _templates = new byte[PointCount][];
            _positions = new CameraPointPx?[PointCount];
            Result = new TrackingResult { TrackedPointPositionsPx = new Point2D?[PointCount] };
        }

        public int PointCount { get; }
        public TrackingResult Result { get; }

        public static JoinedCamerasTracker CreateDefault(JoinedMonoMapper mapper, OptionsGroupManager options, IReadOnlyList<MonoCalibration> calibrationsForScaleCorrection) =>
            new JoinedCamerasTracker(mapper, options);

        /// <summary>Takes new templates at the given world points; null points are left as they are unless fullReset.</summary>
        public void ResetReferencesMt(IReadOnlyList<CameraImageB> images, IReadOnlyList<Point2D?> worldPoints, bool fullReset)
        {
            for (int i = 0; i < PointCount; i++)
            {
                if (worldPoints[i] == null)
                {
                    if (fullReset) ClearReference(i);
                    continue;
                }
                var cam = _mapper.PrimaryCameraMapper.WorldToSingleImage(new Point3D(worldPoints[i].Value.X, worldPoints[i].Value.Y, 0));
                _positions[i] = cam;
                _templates[i] = cam is { } c ? TemplateMatcher.Cut(images[c.CameraIndex].Image, c.PointPx, TemplateSize(i)) : null;
            }
        }

        /// <summary>Finds each point in the new images; a point not found (or cleared) becomes null.</summary>
        public void TrackWorldPointsMt(IReadOnlyList<CameraImageB> images, Point2D?[] worldPoints)
        {
            for (int i = 0; i < PointCount; i++)
            {
                if (_positions[i] is not { } last || _templates[i] == null)
                {
                    worldPoints[i] = null;
                    Result.TrackedPointPositionsPx[i] = null;
                    continue;
                }
                var found = TemplateMatcher.Search(images[last.CameraIndex].Image, _templates[i], last.PointPx, TemplateSize(i), _options.GetGroupOfPoint(i).Translation.MaxSearchDistance);
                _positions[i] = found is { } f ? new CameraPointPx(last.CameraIndex, f) : null;
                Result.TrackedPointPositionsPx[i] = found;
                worldPoints[i] = _positions[i] is { } p ? _mapper.PrimaryCameraMapper.SingleImageToWorld(p)?.wPt.ToPoint2DNoZ() : null;
            }
        }

        /// <summary>Moves points to new world positions, keeping their templates.</summary>
        public void SetUpdatedPositionsMt(IReadOnlyList<Point2D?> worldPoints)
        {
            for (int i = 0; i < PointCount; i++)
            {
                if (worldPoints[i] is { } w) _positions[i] = _mapper.PrimaryCameraMapper.WorldToSingleImage(new Point3D(w.X, w.Y, 0));
            }
        }

        public void ClearReference(int index)
        {
            _positions[index] = null;
            _templates[index] = null;
        }

        public void Dispose() { }

        private Size2I TemplateSize(int index) => _options.GetGroupOfPoint(index).Common.TemplateSize;
    }

    /// <summary>Cuts templates and finds them again by the least sum of squared differences.</summary>
    public static class TemplateMatcher
    {
        public static byte[] Cut(ImageB image, Point2D center, Size2I size)
        {
            int x0 = (int)Math.Round(center.X) - size.Width / 2, y0 = (int)Math.Round(center.Y) - size.Height / 2;
            if (x0 < 0 || y0 < 0 || x0 + size.Width > image.Width || y0 + size.Height > image.Height) return null;
            var t = new byte[size.Width * size.Height];
            for (int y = 0; y < size.Height; y++)
                for (int x = 0; x < size.Width; x++)
                    t[y * size.Width + x] = image[x0 + x, y0 + y];
            return t;
        }

        public static Point2D? Search(ImageB image, byte[] template, Point2D last, Size2I size, int maxDistance)
        {
            int cx = (int)Math.Round(last.X), cy = (int)Math.Round(last.Y);
            long best = long.MaxValue;
            Point2D? bestPt = null;
            for (int dy = -maxDistance; dy <= maxDistance; dy++)
                for (int dx = -maxDistance; dx <= maxDistance; dx++)
                {
                    int x0 = cx + dx - size.Width / 2, y0 = cy + dy - size.Height / 2;
                    if (x0 < 0 || y0 < 0 || x0 + size.Width > image.Width || y0 + size.Height > image.Height) continue;
                    long ssd = 0;
                    for (int y = 0; y < size.Height && ssd < best; y++)
                        for (int x = 0; x < size.Width; x++)
                        {
                            int d = image[x0 + x, y0 + y] - template[y * size.Width + x];
                            ssd += d * d;
                        }
                    if (ssd < best) { best = ssd; bestPt = new Point2D(last.X + dx, last.Y + dy); }
                }
            return bestPt;
        }
    }
}
