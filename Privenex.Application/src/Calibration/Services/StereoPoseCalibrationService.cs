/*
 * Computes stereo pose calibrations either from pairs of detected calibration grids or from one
 * image pair by feature matching. The image path runs in stages on a worker thread. Dense matches
 * first yield a coarse pose, an epipolar search region and local affine estimates. Harris key
 * points from the first image are then matched into the second within that region, and a final
 * pose is estimated from those correspondences. Both paths cast the camera models to
 * ComputedCameraModel, so any other implementation throws InvalidCastException.
 */
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Calibration.Common.CalibrationSetup;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Pose;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Calibration.Stereo3D.EpipolarRegion;
using GalriNor.Common.Features;
using GalriNor.Common.PointSearchers;
using GalriNor.Tracking.Search.Stereo;
using GalriNor.Tracking.TransformEstimation;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.Calibration.Services
{
    public class StereoPoseCalibrationService : IStereoPoseCalibrationService
    {
        public IComputedCalibration3D Compute(IReadOnlyList<(DetectedGridDto, DetectedGridDto)> gridDtos, CalibrationGridInfoDto gridInfoDto, IComputedCameraModel firstCameraModel, IComputedCameraModel secondCameraModel, Size2I firstImageSize, Size2I secondImageSize)
        {
            // An empty list would leave the calibrator with no grids, so it is rejected before any
            // work is done.
            if (gridDtos.Count == 0)
                throw new ArgumentException("At least one pair of grids is required for calibration.");

            var gridInfo = CalibrationInfoAssembler.CreateDomainCalibrationInfo(gridInfoDto);

            var c0Cal3Ds = new CalibrationGridPoints[gridDtos.Count];
            var c1Cal3Ds = new CalibrationGridPoints[gridDtos.Count];
            // Entry i of each array comes from the same grid pair, keeping the first and second
            // camera data aligned by index for the calibrator.
            for (int i = 0; i < gridDtos.Count; i++)
            {
                var (dto0, dto1) = gridDtos[i];
                c0Cal3Ds[i] = new CalibrationGridPoints(firstImageSize, gridInfo, dto0.GridPoints, dto0.GridPositions);
                c1Cal3Ds[i] = new CalibrationGridPoints(secondImageSize, gridInfo, dto1.GridPoints, dto1.GridPositions);
            }

            var calibrator = StereoCalibrator.CreateForCameras(((ComputedCameraModel)firstCameraModel).CameraModel, c0Cal3Ds, ((ComputedCameraModel)secondCameraModel).CameraModel, c1Cal3Ds, gridInfoDto.UnitName);
            var calibration = calibrator.Compute();
            
            // One undistorted epipolar error is computed per stereo grid the calibrator holds, and
            // these are stored as the per-image reprojection errors.
            double[] imgReErrors = calibrator.StereoGrids
                .Select(g => calibration.RawMapper.ComputeEpipolarErrorUndist(g.ImagePointsPx0, g.ImagePointsPx1))
                .ToArray();

            return new StandardCalibration3D(calibration) { ImageReprojectionErrorsPx = imgReErrors };
        }

        public async Task<(StereoPoseDetectionResultDto, IComputedCalibration3D)?> DetectAndComputeAsync(
            ImageB firstCameraImage,
            ImageB secondCameraImage,
            Rectangle2I firstRoiPx,
            Rectangle2I secondRoiPx,
            IComputedCameraModel firstCameraModel,
            IComputedCameraModel secondCameraModel,
            CorrespondenceFinderOptionsDto opts,
            string lengthUnitName,
            IProgress<int> percentProgress,
            CancellationToken ct)
        {
            // If the token is already cancelled before the delegate starts, the returned task is
            // cancelled and awaiting it throws. Cancellation noticed later inside the stages ends
            // the run with a null result instead.
            return await Task.Run<(StereoPoseDetectionResultDto, IComputedCalibration3D)?>(() =>
            {
                var matchedPoints = GetMatchedPoints(firstCameraImage, secondCameraImage, opts.TemplateSide);

                // Each later stage needs matched points, so an empty match set or a pending
                // cancellation stops here with null.
                if (!matchedPoints.Any() || ct.IsCancellationRequested)
                    return null;

                // The coarse pose from the dense matches confines the later correspondence search
                // to epipolar regions, using the same final threshold from the options.
                var epipolarRegionProvider = GetEpipolarRegionProvider(
                    firstRoiPx, secondRoiPx, firstCameraModel, secondCameraModel, matchedPoints, opts.MaxFinalEpipolarUndistPx);

                var dynGridSearcher = GetDynamicGridSearcher(firstCameraImage.Size, opts.TemplateSide, matchedPoints);
                var keyPoints = DetectKeyPoints(firstCameraImage, opts.TemplateSide);

                // Key points seed the correspondence search, so without them there is nothing to
                // match.
                if (!keyPoints.Any() || ct.IsCancellationRequested)
                    return null;

                var computedStereoPoints = TryFindCorrespondences(keyPoints, firstCameraImage, secondCameraImage, opts, dynGridSearcher, epipolarRegionProvider, percentProgress, ct);

                if (!computedStereoPoints.Any() || ct.IsCancellationRequested)
                    return null;

                // The refined correspondences, not the initial dense matches, feed the final pose
                // and are returned in the result alongside the estimator's inlier mask.
                var pointPairsForDistortion = computedStereoPoints.Select(p => p.PointPair).ToArray();

                // The final pose uses probability 0.999, while the coarse pose for the search
                // region uses 0.9999.
                var poseResult = TryDetectStereoPose(pointPairsForDistortion, firstRoiPx, secondRoiPx, firstCameraModel, secondCameraModel, opts.MaxFinalEpipolarUndistPx, probability: 0.999);

                var stereoEst = new StereoEstimates(computedStereoPoints);
                // Coverage is measured against the size of the first ROI.
                double coveragePercent = poseResult.ComputeCoveragePercent(firstRoiPx.Size);
                var stereoPoseDetectionResult = new StereoPoseDetectionResultDto(
                    pointPairsForDistortion, poseResult.MaskArray.ValuesMask, stereoEst, coveragePercent);

                var calibration = poseResult.GetCalibration(lengthUnitName);
                // The stored error is the largest undistorted epipolar error over the points the
                // pose result reports as valid, measured with the final calibration.
                double maxErr = calibration.RawMapper.ComputeEpipolarErrorUndist(poseResult.GetValidPointsPx());

                var computedCalibration3D = new StandardCalibration3D(calibration) { MaxEpipolarErrorPx = maxErr };

                return (stereoPoseDetectionResult, computedCalibration3D);
            }, ct).ConfigureAwait(false);
        }

        private static ImagePointPairPx[] GetMatchedPoints(ImageB firstCameraImage, ImageB secondCameraImage, int templateSide)
        {
            var featureFinder = FeatureFactory.Create(FeatureKind.Density, 0, templateSide);
            var features = featureFinder.DetectAndMatchFeatures(firstCameraImage, secondCameraImage);
            return features.GetMatchedPoints();
        }

        private static IEpipolarRegionProvider GetEpipolarRegionProvider(Rectangle2I firstRoiPx, Rectangle2I secondRoiPx, IComputedCameraModel firstCameraModel, IComputedCameraModel secondCameraModel, ImagePointPairPx[] pointPairs, double thresholdPx)
        {
            var thresholdMaxFinal = 1.0 * thresholdPx;
            var poseResult = TryDetectStereoPose(pointPairs, firstRoiPx, secondRoiPx, firstCameraModel, secondCameraModel, thresholdMaxFinal, probability: 0.9999);
            // An empty unit name is passed because this calibration only serves to build the
            // search-region mapper and is not returned.
            var calibration = poseResult.GetCalibration(string.Empty);
            // The raw mapper is built for the two ROIs, and its region provider tells the
            // correspondence finder where to look in the second image.
            return calibration.ToRawMapper(firstRoiPx, secondRoiPx).CreateRegionProvider();
        }

        private static StereoPoseEstimatorResult TryDetectStereoPose(IReadOnlyList<ImagePointPairPx> pointPairs, Rectangle2I firstRoiPx, Rectangle2I secondRoiPx, IComputedCameraModel firstCameraModel, IComputedCameraModel secondCameraModel, double thresholdPx, double probability)
        {
            var stereoPoseEstimator = new StereoPoseEstimator
            {
                ThresholdPx = thresholdPx,
                Probability = probability
            };

            // Each pair is shifted by its ROI's top-left corner, treating the input points as
            // ROI-relative. For example, with a first ROI at (100, 50), a point at (10, 20)
            // becomes (110, 70) before pose estimation.
            ImagePointPairPx[] absolutePointPairs = pointPairs.ConvertAllToArray(p => new ImagePointPairPx(p.Pt0Px + firstRoiPx.TopLeft, p.Pt1Px + secondRoiPx.TopLeft));
            return stereoPoseEstimator.FindCameraPose(absolutePointPairs, ((ComputedCameraModel)firstCameraModel).CameraModel, ((ComputedCameraModel)secondCameraModel).CameraModel);
        }
        
        private static IDynamicGridSearcher<IStereoEstimate> GetDynamicGridSearcher(Size2I imageSize, int templateSide, ImagePointPairPx[] pointPairs)
        {
            // Affine transform estimates derived from the matched pairs are stored in a KD-tree,
            // so the correspondence finder can look up estimates near a given position.
            var estimateGenerator = new StereoEstimatesGenerator(imageSize, templateSide);
            var matchEstimates = estimateGenerator.ComputeAffineTransformEstimates(pointPairs);
            return new KdTreeDynamicGridSearcher<IStereoEstimate>(matchEstimates);
        }

        private static Point2D[] DetectKeyPoints(ImageB firstCameraImage, int templateSide)
        {
            var featureFinder = FeatureFactory.Create(FeatureKind.Harris, 0, templateSide); // used Harris Corner insted of Density to find better points
            return featureFinder.DetectPoints(firstCameraImage);
        }

        private static List<ComputedStereoPoint> TryFindCorrespondences(Point2D[] keyPoints, ImageB firstCameraImage, ImageB secondCameraImage, CorrespondenceFinderOptionsDto optsDto, IDynamicGridSearcher<IStereoEstimate> dynamicGridSearcher, IEpipolarRegionProvider epipolarRegionProvider, IProgress<int> percentageProgress, CancellationToken ct)
        {
            var opts = Methods.Dtos.OptionsAssembler.CorrespondenceFinderOptionsDtoToDomain(optsDto);
            // The local translation search range is forced to 16 px regardless of the value in the
            // options DTO.
            opts.LocalTranslationSearchRangePx = 16;

            // The finder is disposed when the method returns, so the results are materialised with
            // ToList first. A lazily enumerated query would run after disposal.
            using var cf = CorrespondenceFinder.Create(opts, epipolarRegionProvider, firstCameraImage, secondCameraImage);
            // Key points that found no correspondence come back as null and are dropped, so the
            // list may be shorter than the key point array or empty.
            return cf.TryFindPoints(keyPoints, dynamicGridSearcher, progress: percentageProgress, cancellationToken: ct)
                .Where(p => p != null)
                .ToList();
        }
    }    
}
