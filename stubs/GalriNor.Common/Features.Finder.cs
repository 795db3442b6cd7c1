// Stand-in for GalriNor.Common, which no registry here serves: feature points for pairing two images of a camera pair, handed on to OpenCvSharp (ORB features matched by ratio test; corner key points by GoodFeaturesToTrack, Harris corners for FeatureKind.Harris).
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using OpenCvSharp;

namespace GalriNor.Common.Features
{
    /// <summary>How feature points are found: key points keep half a template side away from the image border.</summary>
    public class FeatureFinder
    {
        internal FeatureFinder(FeatureKind kind, int maxPointCount, int templateSide, int minDistancePx, double maxDescriptorDistance)
        {
            Kind = kind; MaxPointCount = maxPointCount; TemplateSide = templateSide; MinDistancePx = minDistancePx; MaxDescriptorDistance = maxDescriptorDistance;
        }

        public FeatureKind Kind { get; }
        /// <summary>0 means no limit.</summary>
        public int MaxPointCount { get; }
        public int TemplateSide { get; }
        public int MinDistancePx { get; }
        public double MaxDescriptorDistance { get; }
    }

    public static partial class FeatureFactory
    {
        public static FeatureFinder Create(FeatureKind kind, int maxPointCount, int templateSide, int minDistancePx = 10, double maxDescriptorDistance = 200) =>
            new FeatureFinder(kind, maxPointCount, templateSide, minDistancePx, maxDescriptorDistance);
    }

    public static class FeatureExtensions
    {
        /// <summary>ORB features of both images; a match is kept when it is closer than matchRatio times the second best and within the descriptor distance.</summary>
        public static MatchedFeatures DetectAndMatchFeatures(this FeatureFinder finder, ImageB image0, ImageB image1, float matchRatio = 0.8f)
        {
            using var orb = ORB.Create(finder.MaxPointCount > 0 ? finder.MaxPointCount : 5000);
            using Mat m0 = image0.ToSharedMat(), m1 = image1.ToSharedMat(), d0 = new(), d1 = new();
            orb.DetectAndCompute(m0, null, out var k0, d0);
            orb.DetectAndCompute(m1, null, out var k1, d1);
            if (k0.Length == 0 || k1.Length < 2) return new MatchedFeatures(k0, k1, Array.Empty<DMatch>());
            using var matcher = new BFMatcher(NormTypes.Hamming);
            var matches = matcher.KnnMatch(d0, d1, 2)
                .Where(m => m.Length == 2 && m[0].Distance <= finder.MaxDescriptorDistance && m[0].Distance < matchRatio * m[1].Distance)
                .Select(m => m[0]);
            return new MatchedFeatures(k0, k1, matches);
        }

        /// <summary>Corner points, strongest first, at least MinDistancePx apart.</summary>
        public static Point2D[] DetectPoints(this FeatureFinder finder, ImageB image)
        {
            using var mat = image.ToSharedMat();
            var corners = Cv2.GoodFeaturesToTrack(mat, finder.MaxPointCount, 0.01, Math.Max(1, finder.MinDistancePx), null, 3, finder.Kind == FeatureKind.Harris, 0.04);
            int border = finder.TemplateSide / 2 + 1;
            return corners.Where(c => c.X >= border && c.Y >= border && c.X < image.Width - border && c.Y < image.Height - border)
                .Select(c => new Point2D(c.X, c.Y)).ToArray();
        }
    }
}
