/*
 * Detects the relative pose of two cameras from one pair of live images and turns it into a 3D
 * calibration. A concrete subclass supplies the images. DetectCameraPoseAsync then works from
 * coarse to fine. Sparse feature matches give an interim pose and an epipolar mapper, which guide
 * a dense correspondence search from key points in the cam0 image. The final pose is kept in a
 * field. ComputeAndGetCalibration reads that field, so it returns null while no pose is stored,
 * and Reset clears it together with the saved images.
 */
using Privenex.Application.Methods.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Calibration.Stereo3D.Pose;
using GalriNor.Common.Features;
using GalriNor.Common.LinearAlgebra;
using GalriNor.Common.PointSearchers;
using GalriNor.Tracking.Search.Stereo;
using GalriNor.Tracking.TransformEstimation;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Calibration.Services
{
	public abstract class CameraPoseCalibrationService3DBase : ICameraPoseCalibrationService3D
	{
		private const string ImageFilePrefix = "_cameraPose";
		private const double AvgPixelSize = 1; // [pxs] Dummy scaling.

		private readonly IImageRepository<Calibration3D> _calibrationRepository;
		private readonly string _lengthUnitName;
		private readonly ICameraModelExt _cam0CameraModel;
		private readonly ICameraModelExt _cam1CameraModel;

		/// <summary>
		/// Set only when a detection gets past every empty and cancellation check; an earlier null
		/// return leaves the previous result in place.
		/// </summary>
		private PoseResult? _detectedPoseResult;
		/// <summary>
		/// Sequence index handed to the image save; it rises by one per successful detection and
		/// goes back to 0 on Reset.
		/// </summary>
		private int _savedImageSequenceCounter;

		protected CameraPoseCalibrationService3DBase(
			IComputedCalibration cam0CameraModel,
			IComputedCalibration cam1CameraModel,
			IImageRepository<Calibration3D> calibrationRepository,
			string lengthUnitName)
		{
			_calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
			_lengthUnitName = lengthUnitName ?? throw new ArgumentNullException(nameof(lengthUnitName));

			// Only the single-camera wrapper carries the intrinsic model that pose estimation
			// needs, so anything else, null included, fails the pattern test and is rejected.
			if (!(cam0CameraModel is CameraModelCalibration cam0))
				throw new ArgumentException($"{nameof(CameraModelCalibration)} is required.", nameof(cam0CameraModel));
			if (!(cam1CameraModel is CameraModelCalibration cam1))
				throw new ArgumentException($"{nameof(CameraModelCalibration)} is required.", nameof(cam1CameraModel));

			_cam0CameraModel = cam0.CameraModel;
			_cam1CameraModel = cam1.CameraModel;
		}

		/// <summary>
		/// Returns null while no image has arrived. The list is disposed after each detection, and
		/// its first two images are used as cam0 and cam1.
		/// </summary>
		protected abstract RetainableList<CameraImageB>? GetDetectionImages();

		public async Task<CameraPoseDetectionResultDto?> DetectCameraPoseAsync(
			Rectangle2I roi0Px, Rectangle2I roi1Px,
			CameraPoseDetectionSettingsDto opts, IProgress<int> percentProgress, CancellationToken ct)
		{
#pragma warning disable 1998
			// Runs on the thread pool. A token that is already cancelled before the start cancels
			// the task, while a cancellation during the work only makes the checks below return
			// null.
			return await Task.Run(() =>
#pragma warning restore 1998
			{
				using var images = GetDetectionImages();
				if (images == null)
					throw new InvalidOperationException("No image from camera has come yet.");

				var imageArr = images.Select(img => img.Image).ToArray();
				int templateSide = opts.CorrespondenceFinderOptions.TemplateSide;
				double maxFinalEpipolarDiffPx = opts.CorrespondenceFinderOptions.MaxFinalEpipolarUndistPx;

				var pointPairs = GetMatchedPoints(imageArr[0], imageArr[1], templateSide);
				if (!pointPairs.Any() || ct.IsCancellationRequested)
					return null;

				// A coarse pose from the sparse matches, at the same epipolar threshold, yields
				// the mapper that limits the dense search to epipolar regions.
				var interimCalib = GetInterimCalibration(roi0Px, roi1Px, pointPairs, maxFinalEpipolarDiffPx);
				var dynamicGridSearcher = GetDynamicGridSearcher(imageArr[0].Size, templateSide, pointPairs);
				var keyPoints = DetectKeyPoints(imageArr[0], opts.MaxSearchPointCount, templateSide);
				if (!keyPoints.Any() || ct.IsCancellationRequested)
					return null;

				var correspOpts = opts.CorrespondenceFinderOptions;
				var pointStatsList = TryFindCorrespondences(keyPoints, imageArr, correspOpts,
					dynamicGridSearcher, interimCalib, percentProgress, ct);
				if (!pointStatsList.Any() || ct.IsCancellationRequested)
					return null;

				var imagePointPairs = pointStatsList.Select(p => p.PointPair).ToArray();
				// The final pose comes from the dense correspondences at probability 0.999,
				// against 0.9999 for the interim pose.
				_detectedPoseResult = TryDetectCameraPose(imagePointPairs, roi0Px, roi1Px, maxFinalEpipolarDiffPx,
					0.999);

				var estimates = new StereoEstimates(pointStatsList);
				// Coverage is measured against the size of the cam0 ROI.
				double coveragePercent = _detectedPoseResult.ComputeCoveragePercent(roi0Px.Size);
				var resultDto = new CameraPoseDetectionResultDto(
					images, imagePointPairs,
					_detectedPoseResult.MaskArray.ValuesMask, estimates, coveragePercent);

				SaveCalibrationImages(imageArr);
				return resultDto;
			}, ct).ConfigureAwait(false);
		}

		private static ImagePointPairPx[] GetMatchedPoints(ImageB cam0Image, ImageB cam1Image, int templateSide)
		{
			float matchRatio = 0.6f;
			var featureDetector = FeatureFactory.Create(FeatureKind.AcceleratedMatching, 0, templateSide, 10, 200d);
			return FeatureExtensions.DetectAndMatchFeatures(featureDetector, cam0Image, cam1Image, matchRatio).GetMatchedPoints();
		}

		private static Point2D[] DetectKeyPoints(ImageB cam0Image, int maxPointCount, int templateSide)
		{
			var featureDetector = FeatureFactory.Create(FeatureKind.AcceleratedKeyPoints, maxPointCount, templateSide, 10, 200d);
			return FeatureExtensions.DetectPoints(featureDetector, cam0Image);
		}

		private IStereoPointMapperExt GetInterimCalibration(Rectangle2I roi0Px, Rectangle2I roi1Px,
			ImagePointPairPx[] pointPairs, double thresholdPx)
		{
			double maxFinalEpipolarDiffPx = 1 * thresholdPx;
			const double probability = 0.9999;

			var detectedPoseResult = TryDetectCameraPose(pointPairs, roi0Px, roi1Px, maxFinalEpipolarDiffPx, probability);
			// coordSysAtCam0 is false here but true in ComputeAndGetCalibration; this calibration
			// only serves to build the mapper, and its maximum epipolar error is discarded.
			const bool assumeSquarePixels = true, coordSysAtCam0 = false;
			var preliminaryCalibration = detectedPoseResult.GetCalibration(_lengthUnitName, AvgPixelSize,
				assumeSquarePixels, coordSysAtCam0, out _);
			return preliminaryCalibration.CreateMapper(roi0Px, roi1Px);
		}

		private static List<ComputedStereoPoint> TryFindCorrespondences(
			Point2D[] keyPoints, ImageB[] images, CorrespondenceFinderOptionsDto optsDto,
			IDynamicGridSearcher<IStereoEstimate> dynamicGridSearcher, IEpipolarRegionProvider epipolarRegionProvider,
			IProgress<int> percentageProgress, CancellationToken ct)
		{
			var searchOpts = optsDto.CorrespondenceFinderOptionsDtoToDomain();
			// A fixed 16 px overrides whatever value the DTO mapped.
			searchOpts.LocalTranslationSearchRangePx = 16;
			using var corrFinder = CorrespondenceFinder.Create(searchOpts, epipolarRegionProvider, images[0], images[1]);
			var pointStatsList = corrFinder.TryFindPoints(
				keyPoints, dynamicGridSearcher, null, percentageProgress, ct)
				.Where(p => p != null).ToList();
			return pointStatsList;
		}

		private static IDynamicGridSearcher<IStereoEstimate> GetDynamicGridSearcher(Size2I imageSize, int templateSide,
			ImagePointPairPx[] pointPairs)
		{
			var estimatesGenerator = new StereoEstimatesGenerator(imageSize, templateSide);
			// Affine estimates from the sparse matches are stored in a tree-based searcher so the
			// correspondence finder can look up an estimate for each key point.
			var stereoPointEstimates = estimatesGenerator.ComputeAffineTransformEstimates(pointPairs);
			return new KdTreeDynamicGridSearcher<IStereoEstimate>(stereoPointEstimates);
		}

		private PoseResult TryDetectCameraPose(IReadOnlyList<ImagePointPairPx> pointPairs,
			Rectangle2I roi0Px, Rectangle2I roi1Px, double thresholdPx, double probability)
		{
			var poseEstimator = new PoseEstimator
			{
				ThresholdPx = thresholdPx,
				Probability = probability
			};

			// A ROI that spans the whole image is passed as Empty, e.g. a 1920×1080 ROI on a
			// 1920×1080 camera. FindCameraPose may rewrite the ROIs through ref, but only these
			// local copies change.
			roi0Px = _cam0CameraModel.FullImageSizePx == roi0Px.Size ? Rectangle2I.Empty : roi0Px;
			roi1Px = _cam1CameraModel.FullImageSizePx == roi1Px.Size ? Rectangle2I.Empty : roi1Px;

			return poseEstimator.FindCameraPose(pointPairs, ref roi0Px, _cam0CameraModel, ref roi1Px, _cam1CameraModel);
		}

		private void SaveCalibrationImages(ImageB[] detectionImages)
		{
			CalibrationHelper.SaveCalibrationImages(_calibrationRepository, detectionImages,
				_savedImageSequenceCounter, ImageFilePrefix);
			_savedImageSequenceCounter++;
		}

		public IComputedCalibration? ComputeAndGetCalibration()
		{
			const bool assumeSquarePixels = true;
			const bool coordSysAtCam0 = true;

			// Stays 0 when no pose is stored, because the null-conditional call is skipped.
			double maxEpipolarErrorPx = 0;
			var calibration = _detectedPoseResult?.GetCalibration(_lengthUnitName, AvgPixelSize,
				assumeSquarePixels, coordSysAtCam0, out maxEpipolarErrorPx);
			return calibration == null
				? null
				: new StandardCalibration3D(calibration) { MaxEpipolarErrorPx = maxEpipolarErrorPx };
		}

		public void Reset()
		{
			// Clears only the images saved under this service's prefix, so a later detection
			// starts its sequence at 0 again.
			_calibrationRepository.ClearImages(ImageFilePrefix);
			_savedImageSequenceCounter = 0;
			_detectedPoseResult = default;
		}
	}
}
