// Stand-in for GalriNor.Tracking, which no registry here serves: point correspondences between the two images of a camera pair: local affine estimates from matched features, a template search (least squared difference) around the estimated position, and an epipolar check.
using GalriNor.Calibration.Stereo3D;
using GalriNor.Common.PointSearchers;
using GalriNor.Tracking.Search.Stereo;
using GalriNor.Tracking.TransformEstimation;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using OpenCvSharp;

namespace GalriNor.Tracking.TransformEstimation
{
    /// <summary>A local affine map from first-image to second-image positions, at the centre of the matches it was fitted to; it has no world point.</summary>
    public class AffineStereoEstimate : IStereoEstimate
    {
        private readonly double[] _c;

        public AffineStereoEstimate(Point2D location, double[] coefficients) { Location = location; _c = coefficients; }

        public Point2D Location { get; }
        public Point3D WorldPoint => Point3D.NaN;

        /// <summary>x1 = c0 x0 + c1 y0 + c2, y1 = c3 x0 + c4 y0 + c5.</summary>
        public Point2D Map(Point2D pt0) => new Point2D(_c[0] * pt0.X + _c[1] * pt0.Y + _c[2], _c[3] * pt0.X + _c[4] * pt0.Y + _c[5]);
    }

    /// <summary>Fits one estimate per image cell (four template sides square) from the matches in it.</summary>
    public class StereoEstimatesGenerator
    {
        private readonly Size2I _imageSize;
        private readonly int _cellSide;

        public StereoEstimatesGenerator(Size2I imageSize, int templateSide) { _imageSize = imageSize; _cellSide = Math.Max(16, 4 * templateSide); }

        /// <summary>A cell with three or more matches gets a least-squares affine map, one with fewer the mean shift.</summary>
        public List<IStereoEstimate> ComputeAffineTransformEstimates(IReadOnlyList<ImagePointPairPx> pointPairs)
        {
            int cols = (_imageSize.Width + _cellSide - 1) / _cellSide;
            return pointPairs.GroupBy(p => (int)(p.Pt0Px.Y / _cellSide) * cols + (int)(p.Pt0Px.X / _cellSide))
                .Select(g => (IStereoEstimate)Fit(g.ToArray())).ToList();
        }

        private static AffineStereoEstimate Fit(ImagePointPairPx[] pairs)
        {
            var centre = new Point2D(pairs.Average(p => p.Pt0Px.X), pairs.Average(p => p.Pt0Px.Y));
            double dx = pairs.Average(p => p.Pt1Px.X - p.Pt0Px.X), dy = pairs.Average(p => p.Pt1Px.Y - p.Pt0Px.Y);
            var c = new[] { 1, 0, dx, 0, 1, dy };
            if (pairs.Length >= 3)
            {
                using var a = new Mat(pairs.Length, 3, MatType.CV_64FC1);
                using var b = new Mat(pairs.Length, 2, MatType.CV_64FC1);
                for (int i = 0; i < pairs.Length; i++)
                {
                    a.Set(i, 0, pairs[i].Pt0Px.X); a.Set(i, 1, pairs[i].Pt0Px.Y); a.Set(i, 2, 1.0);
                    b.Set(i, 0, pairs[i].Pt1Px.X); b.Set(i, 1, pairs[i].Pt1Px.Y);
                }
                using var x = new Mat();
                if (Cv2.Solve(a, b, x, DecompTypes.SVD))
                    c = new[] { x.Get<double>(0, 0), x.Get<double>(1, 0), x.Get<double>(2, 0), x.Get<double>(0, 1), x.Get<double>(1, 1), x.Get<double>(2, 1) };
            }
            return new AffineStereoEstimate(centre, c);
        }
    }
}

namespace GalriNor.Tracking.Search.Stereo
{
    public partial class CorrespondenceFinderOptions
    {
        /// <summary>How far (px) around the estimated position the second image is searched.</summary>
        public int LocalTranslationSearchRangePx { get; set; } = 16;
    }

    public partial class ComputedStereoPoint
    {
        public ComputedStereoPoint(ImagePointPairPx pointPair, Point3D worldPoint) : this(pointPair.Pt0Px, worldPoint) { PointPair = pointPair; }

        /// <summary>The point in both images.</summary>
        public ImagePointPairPx PointPair { get; private set; }
    }

    /// <summary>Finds where points of the first image are in the second.</summary>
    public sealed class CorrespondenceFinder : IDisposable
    {
        private readonly CorrespondenceFinderOptions _options;
        private readonly IEpipolarRegionProvider _regionProvider;
        private readonly ImageB _image0, _image1;

        private CorrespondenceFinder(CorrespondenceFinderOptions options, IEpipolarRegionProvider regionProvider, ImageB image0, ImageB image1)
        {
            _options = options; _regionProvider = regionProvider; _image0 = image0; _image1 = image1;
        }

        public static CorrespondenceFinder Create(CorrespondenceFinderOptions options, IEpipolarRegionProvider regionProvider, ImageB image0, ImageB image1) =>
            new CorrespondenceFinder(options, regionProvider, image0, image1);

        /// <summary>
        /// One entry per key point, null where no match lies within the epipolar limit. The nearest estimate
        /// (of the searcher, or of extraEstimates when given) predicts where to search.
        /// Stops early, leaving the rest out, when the token is cancelled.
        /// </summary>
        public List<ComputedStereoPoint> TryFindPoints(IReadOnlyList<Point2D> keyPoints, IDynamicGridSearcher<IStereoEstimate> estimates,
            IReadOnlyList<IStereoEstimate> extraEstimates = null, IProgress<int> progress = null, CancellationToken cancellationToken = default)
        {
            var all = extraEstimates ?? estimates.GetAll();
            int side = _options.MatcherOptions.TemplateSide;
            var size = new Size2I(side, side);
            var result = new List<ComputedStereoPoint>();
            for (int i = 0; i < keyPoints.Count && !cancellationToken.IsCancellationRequested; i++)
            {
                result.Add(TryFind(keyPoints[i], all, size));
                progress?.Report((i + 1) * 100 / keyPoints.Count);
            }
            return result;
        }

        private ComputedStereoPoint TryFind(Point2D pt0, IReadOnlyList<IStereoEstimate> estimates, Size2I size)
        {
            if (estimates.Count == 0) return null;
            var nearest = estimates.OrderBy(e => e.Location.DistanceTo(pt0)).First();
            var predicted = nearest is AffineStereoEstimate a ? a.Map(pt0)
                : nearest is ComputedStereoPoint p ? new Point2D(pt0.X + p.PointPair.Pt1Px.X - p.PointPair.Pt0Px.X, pt0.Y + p.PointPair.Pt1Px.Y - p.PointPair.Pt0Px.Y) : pt0;
            var template = TemplateMatcher.Cut(_image0, pt0, size);
            if (template == null) return null;
            var found = TemplateMatcher.Search(_image1, template, new Point2D(Math.Round(predicted.X), Math.Round(predicted.Y)), size, _options.LocalTranslationSearchRangePx);
            if (found is not { } pt1 || _regionProvider.GetEpipolarDistancePx(pt0, pt1) > _options.MatcherOptions.MaxFinalEpipolarUndistPx) return null;
            return new ComputedStereoPoint(new ImagePointPairPx(pt0, pt1), _regionProvider.TriangulateWorldPosition(pt0, pt1));
        }

        public void Dispose() { }
    }
}
