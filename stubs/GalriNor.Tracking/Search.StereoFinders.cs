// Stand-in for GalriNor.Tracking, which no registry here serves: the finders that pair a point of a stereo pair's first image with the second image. The correlation finder follows the nearest stored stereo estimate (no image correlation here); the shape finders put the point on the plane z = 0 or z = distance and project it into the second camera.
using System.Collections.Generic;
using System.Linq;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;

namespace GalriNor.Tracking.Search.Stereo
{
    /// <summary>The stereo estimates (known point pairs) of one camera pair.</summary>
    public class StereoEstimateProvider
    {
        private readonly List<IStereoEstimate> _estimates = new List<IStereoEstimate>();

        public List<IStereoEstimate> GetAll() => _estimates.ToList();

        public void SetFrom(IReadOnlyList<IStereoEstimate> estimates)
        {
            _estimates.Clear();
            _estimates.AddRange(estimates);
        }
    }

    public class StereoPairPointFinder : IStereoPairPointFinder
    {
        private readonly StereoCalibrationMapper _mapper;

        public StereoPairPointFinder(int pairIndex, StereoCalibrationMapper mapper, CorrespondenceFinderOptions options)
        {
            PairIndex = pairIndex;
            _mapper = mapper;
            Options = options;
        }

        public static StereoPairPointFinder[] CreateAll(JoinedStereoMapper joinedMapper, IStereoCameraAccessor stereoCameraAccessor, CorrespondenceFinderOptions options) =>
            joinedMapper.Mappers.Select((m, i) => new StereoPairPointFinder(i, m, options)).ToArray();

        public int PairIndex { get; }
        public CorrespondenceFinderOptions Options { get; set; }
        public StereoEstimateProvider EstimateProvider { get; } = new StereoEstimateProvider();
        public bool HasCorrelationOptions => Options != null;
        public bool UseEstimates { get; set; } = true;

        public void ClearEstimates() => EstimateProvider.SetFrom(new IStereoEstimate[0]);

        public (Point2D PtPx, bool Valid)? FindPointPx(Point2D imagePointPx)
        {
            var nearest = EstimateProvider.GetAll().OrderBy(e => e.Location.DistanceTo(imagePointPx)).FirstOrDefault();
            if (!UseEstimates || nearest == null || _mapper.WorldToImage(nearest.WorldPoint, false) is not { } estimate1Px) return null;
            // The point keeps its offset from the estimate in the second image.
            return (new Point2D(estimate1Px.X + imagePointPx.X - nearest.Location.X, estimate1Px.Y + imagePointPx.Y - nearest.Location.Y), true);
        }
    }
}

namespace GalriNor.Tracking.Search.Probing
{
    /// <summary>Pairs a first-image point by putting it on a world plane z = const and projecting it into the second camera.</summary>
    public class ShapeStereoPairPointFinder : IStereoPairPointFinder
    {
        private readonly StereoCalibrationMapper _mapper;
        private readonly double _z;

        public ShapeStereoPairPointFinder(int pairIndex, StereoCalibrationMapper mapper, double z)
        {
            PairIndex = pairIndex;
            _mapper = mapper;
            _z = z;
        }

        public static ShapeStereoPairPointFinder[] CreateAllForPlanar(JoinedStereoMapper joinedMapper) =>
            joinedMapper.Mappers.Select((m, i) => new ShapeStereoPairPointFinder(i, m, 0)).ToArray();

        /// <summary>A cylinder along x seen from above: its top line lies at z = radius (the distance to the measuring plane).</summary>
        public static ShapeStereoPairPointFinder[] CreateAllForCylindricalX(JoinedStereoMapper joinedMapper, decimal distanceToMeasuringPlane) =>
            joinedMapper.Mappers.Select((m, i) => new ShapeStereoPairPointFinder(i, m, (double)distanceToMeasuringPlane)).ToArray();

        public int PairIndex { get; }
        public bool HasCorrelationOptions => false;
        public bool UseEstimates { get; set; }
        public void ClearEstimates() { }

        public (Point2D PtPx, bool Valid)? FindPointPx(Point2D imagePointPx)
        {
            // Gauss-Newton on (x, y) of the world point at z = const until it projects onto the first-image point.
            double x = 0, y = 0;
            for (int it = 0; it < 20; it++)
            {
                if (_mapper.WorldToImage(new Point3D(x, y, _z), true) is not { } p
                    || _mapper.WorldToImage(new Point3D(x + 1e-3, y, _z), true) is not { } px
                    || _mapper.WorldToImage(new Point3D(x, y + 1e-3, _z), true) is not { } py) return null;
                double a = (px.X - p.X) / 1e-3, b = (py.X - p.X) / 1e-3, c = (px.Y - p.Y) / 1e-3, d = (py.Y - p.Y) / 1e-3;
                double ex = imagePointPx.X - p.X, ey = imagePointPx.Y - p.Y, det = a * d - b * c;
                if (det == 0) return null;
                x += (d * ex - b * ey) / det;
                y += (a * ey - c * ex) / det;
            }
            return _mapper.WorldToImage(new Point3D(x, y, _z), false) is { } pt1 ? (pt1, true) : null;
        }
    }

    /// <summary>Pairs a first-image point with the second image through the calibration alone (the plane z = 0).</summary>
    public static class ClosestStereoPairPointFinder
    {
        public static ShapeStereoPairPointFinder[] CreateAll(JoinedStereoMapper joinedMapper) => ShapeStereoPairPointFinder.CreateAllForPlanar(joinedMapper);
    }
}
