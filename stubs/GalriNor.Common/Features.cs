// Stand-in for GalriNor.Common, which no registry here serves: image feature detection and matching handed on to OpenCvSharp (ORB, AKAZE, BRISK, SIFT; SURF where the OpenCV build has it).
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using OpenCvSharp;

namespace GalriNor.Common.Features
{
    public enum FeatureKind { ORB, AKAZE, BRISK, SIFT, SURF, AcceleratedMatching, AcceleratedKeyPoints, Density, Harris, GoodFeaturesToTrack }

    public interface IFeatureDetector : IDisposable
    {
        KeyPoint[] Detect(Mat image);
    }

    public interface IFeatureComputer : IDisposable
    {
        void Compute(Mat image, ref KeyPoint[] keyPoints, Mat descriptors);
    }

    /// <summary>A kind of feature: how to detect and describe it and how descriptors are compared.</summary>
    public interface IFeature
    {
        NormTypes Norm { get; }
        IFeatureDetector CreateDetector();
        IFeatureComputer CreateComputer();
    }

    /// <summary>Detects and describes with one OpenCV Feature2D algorithm.</summary>
    public class Feature2DFeature : IFeature
    {
        private readonly Func<Feature2D> _create;

        public Feature2DFeature(Func<Feature2D> create, NormTypes norm) { _create = create; Norm = norm; }

        public NormTypes Norm { get; }
        public virtual IFeatureDetector CreateDetector() => new Algorithm(Create());
        public virtual IFeatureComputer CreateComputer() => new Algorithm(Create());
        protected virtual Feature2D Create() => _create();

        private sealed class Algorithm : IFeatureDetector, IFeatureComputer
        {
            private readonly Feature2D _feature;
            public Algorithm(Feature2D feature) { _feature = feature; }
            public KeyPoint[] Detect(Mat image) => _feature.Detect(image);
            public void Compute(Mat image, ref KeyPoint[] keyPoints, Mat descriptors) => _feature.Compute(image, ref keyPoints, descriptors);
            public void Dispose() => _feature.Dispose();
        }
    }

    public class SurfFeature : Feature2DFeature
    {
        public SurfFeature() : base(null, NormTypes.L2) { }
        public double HessianThreshold { get; set; } = 100;
        protected override Feature2D Create() => OpenCvSharp.XFeatures2D.SURF.Create(HessianThreshold);
    }

    public static partial class FeatureFactory
    {
        public static IFeature Create(FeatureKind kind) => kind switch
        {
            FeatureKind.ORB => new Feature2DFeature(() => ORB.Create(), NormTypes.Hamming),
            FeatureKind.AKAZE => new Feature2DFeature(() => AKAZE.Create(), NormTypes.Hamming),
            FeatureKind.BRISK => new Feature2DFeature(() => BRISK.Create(), NormTypes.Hamming),
            FeatureKind.SIFT => new Feature2DFeature(() => OpenCvSharp.Features2D.SIFT.Create(), NormTypes.L2),
            FeatureKind.SURF => new SurfFeature(),
            _ => throw new ArgumentOutOfRangeException(nameof(kind)),
        };
    }

    /// <summary>Key points of two images and the matches between them (query index into Pts0, train index into Pts1).</summary>
    public class MatchedFeatures
    {
        public MatchedFeatures(IReadOnlyList<KeyPoint> pts0, IReadOnlyList<KeyPoint> pts1, IEnumerable<DMatch> matches)
        {
            Pts0 = pts0;
            Pts1 = pts1;
            Matches = matches.ToArray();
        }

        public IReadOnlyList<KeyPoint> Pts0 { get; }
        public IReadOnlyList<KeyPoint> Pts1 { get; }
        public IReadOnlyList<DMatch> Matches { get; }

        public ImagePointPairPx[] GetMatchedPoints() => Matches
            .Select(m => new ImagePointPairPx(new Point2D(Pts0[m.QueryIdx].Pt.X, Pts0[m.QueryIdx].Pt.Y), new Point2D(Pts1[m.TrainIdx].Pt.X, Pts1[m.TrainIdx].Pt.Y)))
            .ToArray();
    }

    public static class GridMatExtensions
    {
        /// <summary>An 8-bit single-channel Mat holding a copy of the grid's pixels.</summary>
        public static Mat ToSharedMat(this IGridView<byte> grid)
        {
            var mat = new Mat(grid.Height, grid.Width, MatType.CV_8UC1);
            for (int y = 0; y < grid.Height; y++)
            {
                var row = grid.GetRowCopy(y);
                System.Runtime.InteropServices.Marshal.Copy(row, 0, mat.Ptr(y), grid.Width);
            }
            return mat;
        }
    }
}
