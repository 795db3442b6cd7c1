/*
 * Extracts keypoints and descriptors from byte grid images and matches two such sets.
 * FeatureDetector creates a detector and a descriptor computer once from an IFeature and reuses
 * them; Compute returns a ComputedFeatures that owns its descriptor matrix and must be disposed by
 * the caller. MatchFeatures pairs camera and scene features, either with an approximate FLANN
 * search filtered by a distance ratio, or with exact cross-checked brute force when no ratio is
 * given.
 */
using System;
using System.Collections.Generic;
using GalriNor.Common.Features;
using GalriNor.Types.Grid;
using OpenCvSharp;
using OpenCvSharp.Flann;

namespace Privenex.Domain.Computation
{
    public sealed class ComputedFeatures : IDisposable
    {
        internal KeyPoint[] KPts { get; }

        internal Mat Desc { get; }

        private ComputedFeatures(KeyPoint[] kPts, Mat desc)
        {
            KPts = kPts;
            Desc = desc;
        }

        public static ComputedFeatures Compute(IFeatureDetector detector, IFeatureComputer computer, IGridView<byte> image)
        {
            // The image wrapper is disposed when Compute returns; keypoints and descriptors are
            // produced before that.
            using var mat = image.ToSharedMat();
            var kPts = detector.Detect(mat);
            var desc = new Mat();
            // Passed by ref because descriptor computation can drop keypoints it cannot describe,
            // keeping the keypoint array aligned with descriptor rows.
            computer.Compute(mat, ref kPts, desc);
            return new ComputedFeatures(kPts, desc);
        }

        /// <summary>
        /// Only the descriptor matrix holds native memory; the keypoint array is managed.
        /// </summary>
        public void Dispose()
        {
            Desc.Dispose();
        }
    }

    public sealed class FeatureDetector : IDisposable
    {
        public const float DefaultThreshold0To1 = 0.65f;

        private readonly IFeature _feature;
        private readonly IFeatureDetector _detector;
        private readonly IFeatureComputer _computer;

        public FeatureDetector(IFeature feature)
        {
            _feature = feature;
            _detector = feature.CreateDetector();
            _computer = feature.CreateComputer();
        }

        public ComputedFeatures Compute(IGridView<byte> image) => ComputedFeatures.Compute(_detector, _computer, image);

        public MatchedFeatures MatchFeatures(ComputedFeatures cameraFeatures, ComputedFeatures sceneFeatures, float? threshold0To1 = DefaultThreshold0To1)
        {
            // A null threshold selects brute-force matching; any value selects the approximate
            // matcher with that ratio.
            return threshold0To1 == null ? MatchFeaturesBruteForce(cameraFeatures, sceneFeatures) : MatchFeaturesApproximate(cameraFeatures, sceneFeatures, threshold0To1.Value);
        }

        private MatchedFeatures MatchFeaturesApproximate(ComputedFeatures cameraFeatures, ComputedFeatures sceneFeatures, float threshold0To1)
        {
            // L2 descriptors use a single KD-tree, binary Hamming descriptors use LSH; any other
            // norm throws before matching starts.
            using var indexParams = _feature.Norm switch
            {
                NormTypes.L2 => (IndexParams) new KDTreeIndexParams(1),
                NormTypes.Hamming => new LshIndexParams(20, 10, 2),
                var _ => throw new NotSupportedException($"Norm={_feature.Norm} is not supported for approximate matching.")
            };

            using var searchParams = new SearchParams(128, 0f, true);
            using var matcher = new FlannBasedMatcher(indexParams, searchParams);

            // Two nearest scene neighbours are requested for each camera descriptor so their
            // distances can be compared.
            var matchKnn = matcher.KnnMatch(cameraFeatures.Desc, sceneFeatures.Desc, 2);
            var good = new List<DMatch>(matchKnn.Length);
            foreach (var match in matchKnn)
            {
                // A query with fewer than two neighbours, for example when the scene has a single
                // descriptor, cannot be ratio-tested and is dropped.
                if (match.Length < 2)
                {
                    continue;
                }

                var first = match[0];
                // Ratio test with 0.65: distances 30 and 50 give 30 < 32.5, so the match is kept;
                // 40 and 50 fail and are dropped.
                if (first.Distance < threshold0To1 * match[1].Distance)
                {
                    good.Add(first);
                }
            }

            return new MatchedFeatures(cameraFeatures.KPts, sceneFeatures.KPts, good);
        }

        private MatchedFeatures MatchFeaturesBruteForce(ComputedFeatures cameraFeatures, ComputedFeatures sceneFeatures)
        {
            // Cross-check keeps only pairs that are each other's best match in both directions.
            using var matcher = new BFMatcher(_feature.Norm, true);
            var matches = matcher.Match(cameraFeatures.Desc, sceneFeatures.Desc);
            return new MatchedFeatures(cameraFeatures.KPts, sceneFeatures.KPts, matches);
        }

        public void Dispose()
        {
            _detector.Dispose();
            _computer.Dispose();
        }
    }
}
