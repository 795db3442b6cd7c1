/*
 * Detects a circle calibration grid in a camera image, works out its pose and average reprojection
 * error, and decides whether a new detection is worth keeping. The image-path overload loads the
 * file and passes it to the image overload, which does all the work on the thread pool. The
 * validity check compares the current detection with the previous frame and with every earlier
 * accepted grid. It returns the first failing reason in a fixed order. One CameraModelComputer
 * instance held in a field is reused for the distortion step on every call that supplies a
 * computed model.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Pose;
using GalriNor.Common.Types;
using GalriNor.Types.Geometry;
using Utils.Common.Extensions;

namespace Privenex.Application.Calibration.Services
{
	public class GridDetectionService : IGridDetectionService
	{
		/// <summary>
		/// Fraction of image width (for X) or height (for Y) that the grid origin must move to
		/// count as a new position; with a 1920 px width, an X shift of 96 px or more is enough.
		/// </summary>
		private const double MinTranslationDelta = 0.05;
		/// <summary>
		/// Limit on mean point displacement as a fraction of image height; with a 1080 px height, a
		/// mean move above 10.8 px counts as too fast.
		/// </summary>
		private const double MaxMovementSpeedDelta = 0.01;

		private readonly CameraModelComputer _modelComputer = new CameraModelComputer
		{
			UndistortCriteria = UndistortionCriteria.CreateForMaxDistancePx(5.0)
		};

		/// <summary>
		/// The token is passed only to Task.Run, so it can stop the work before it starts; the
		/// lambda itself never checks it once running.
		/// </summary>
		public Task<(DetectedGridDto? detectedGrid, MarkerDetectionResultDto detectionResult)> TryDetectAsync(
			GalriNor.Types.Grid.ImageB cameraImage,
			CalibrationGridInfoDto gridInfoDto,
			IComputedCameraModel cameraModel,
			CancellationToken ct)
		{
			return Task.Run(() =>
				{
					var gridFinderInfo = CalibrationInfoAssembler.CreateDomainCalibrationInfo(gridInfoDto);
					var gridFinder = new CircleGridPointFinder(gridFinderInfo);
					// Any result other than Ok, or a missing point set, returns a null grid
					// together with the result, so the caller still learns why detection failed.
					var detectionResult = gridFinder.TryFindPoints(cameraImage, out CalibrationGridPoints? gridPoints).ConvertTo<MarkerDetectionResultDto>();
					if (detectionResult != MarkerDetectionResultDto.Ok || gridPoints is null)
						return (detectedGrid: null, detectionResult);
					// Only a ComputedCameraModel yields an inner model; a null argument or any
					// other implementation falls through to the pose estimate without one.
					var computedModel = (cameraModel as ComputedCameraModel)?.CameraModel;
					ObjectPose pose;
					double avgError;

					// if the input camera model is suitable for a room-point -> image-point calibration, this leads to a high accuracy
					if (computedModel is not null)
					{
						_modelComputer.ComputeDistortions(computedModel.Matrix, gridPoints, out pose, out avgError);
					}
					// otherwise the model is not corrected and has a lower accuracy 
					else
					{
						pose = CameraModelComputer.EstimatePoseWithError(gridPoints, out avgError);
					}
					var detectedGrid = CalibrationInfoAssembler.GridPointsAndPoseToDetectedGridDto(gridPoints, pose, avgError);
					return (detectedGrid, detectionResult);

				}, ct);
		}

		/// <summary>
		/// The using declaration disposes the image only after the awaited detection finishes, so
		/// the background task can still read it.
		/// </summary>
		public async Task<(DetectedGridDto? detectedGrid, MarkerDetectionResultDto detectionResult)> TryDetectAsync(
			string imagePath,
			CalibrationGridInfoDto gridInfoDto,
			IComputedCameraModel cameraModel,
			CancellationToken ct)
		{
			if (!File.Exists(imagePath))
				throw new FileNotFoundException("File not found.", imagePath);
			using var image = ImageBFactoryCv.FromFile(imagePath);
			return await TryDetectAsync(image, gridInfoDto, cameraModel, ct);
		}

		/// <summary>
		/// The checks run in a fixed order and the first match decides; a grid is Valid only after
		/// passing all of them.
		/// </summary>
		public DetectedGridValidityType EvaluateDetectedGridValidity(GridValidityEvaluationParams evaluationParams)
		{
			var (currentGrid, previousGrid, previousValidGrids) = (evaluationParams.CurrentDetectedGrid,
				evaluationParams.PreviousDetectedGrid, evaluationParams.PreviousValidDetectedGrids);

			if (currentGrid is null)
				return DetectedGridValidityType.InvalidNotDetected;
			// An origin within 1E-6 px of the previous frame's origin is taken to be the same
			// frame delivered again.
			if (currentGrid.CoordInfo is not null &&
				previousGrid?.CoordInfo is not null &&
				currentGrid.CoordInfo.ImagePt0Px.AlmostEqual(previousGrid.CoordInfo.ImagePt0Px, 1E-6))
				return DetectedGridValidityType.InvalidIdenticalToLast;
			// Skipped when there is no previous grid or when the caller allows fast movement.
			if (!evaluationParams.AcceptFastMovement && previousGrid is not null &&
				AreDetectedGridsTooFarAway(currentGrid, previousGrid, evaluationParams.ImageSize))
				return DetectedGridValidityType.InvalidMovesTooFast;
			// A non-positive error is treated as a sign that no camera model was computed, and it
			// is checked before the upper error limit.
			if (currentGrid.AvgReprojectionError <= 0.0)
				return DetectedGridValidityType.InvalidCameraModelNotComputed;
			if (currentGrid.AvgReprojectionError > evaluationParams.MaxReprojectionErrorPx)
				return DetectedGridValidityType.InvalidReprojectionErrorTooHigh;
			// A null history skips this check; otherwise one too-similar earlier grid is enough to
			// reject.
			if (previousValidGrids is not null && previousValidGrids.Any(dto =>
				    AreDetectedGridsTooSimilar(currentGrid, dto, evaluationParams.ImageSize,
					    evaluationParams.MinRotationDeltaDeg)))
				return DetectedGridValidityType.InvalidTooSimilarToOtherDetected;
			return DetectedGridValidityType.Valid;
		}

		/// <summary>
		/// Zip pairs points in enumeration order, and each distance is divided by image height
		/// before averaging. For example, moves of 5 px and 15 px at height 1000 give 0.005 and
		/// 0.015, whose mean of 0.01 is not above the limit. Throws when CoordInfo or the Y point
		/// is missing, because the caller does not check either.
		/// </summary>
		private static bool AreDetectedGridsTooFarAway(DetectedGridDto currentResult, DetectedGridDto previousResult, Size2I imageSize)
		{
			if (currentResult.CoordInfo is null || previousResult.CoordInfo is null)
				throw new InvalidOperationException("Logic error - CoordInfo is not available.");

			if (!currentResult.CoordInfo.ImagePtYPx.HasValue || !previousResult.CoordInfo.ImagePtYPx.HasValue)
				throw new InvalidOperationException("Logic error - Y fiducial point is not available.");

			var meanMovementSpeed = currentResult.CoordInfo.EnumeratePointsPx()
				.Zip(previousResult.CoordInfo.EnumeratePointsPx(),
					(cornerPt, previousPt) => cornerPt.DistanceTo(previousPt) / imageSize.Height)
				.Average();
			return meanMovementSpeed > MaxMovementSpeedDelta;
		}

		/// <summary>
		/// Grids are too similar unless at least one test shows a difference: an X or Y angle
		/// change of at least minRotationDeltaDeg, or an origin shift of at least 5% of width or
		/// height. An angle test is skipped when either angle is missing. For example, origin X
		/// values of 100 and 200 px at width 1920 give 0.052, so the grids count as different.
		/// </summary>
		private static bool AreDetectedGridsTooSimilar(DetectedGridDto currentResult, DetectedGridDto previousValidResult, Size2I imageSize, double minRotationDeltaDeg)
		{
			if (currentResult.AngleXDeg.HasValue && previousValidResult.AngleXDeg.HasValue &&
				Math.Abs(currentResult.AngleXDeg.Value - previousValidResult.AngleXDeg.Value) >= minRotationDeltaDeg)
				return false;
			if (currentResult.AngleYDeg.HasValue && previousValidResult.AngleYDeg.HasValue &&
				Math.Abs(currentResult.AngleYDeg.Value - previousValidResult.AngleYDeg.Value) >= minRotationDeltaDeg)
				return false;

			if (currentResult.CoordInfo is null || previousValidResult.CoordInfo is null)
				throw new InvalidOperationException("Logic error - CoordInfo is not available.");
			if (Math.Abs(currentResult.CoordInfo.ImagePt0Px.X - previousValidResult.CoordInfo.ImagePt0Px.X) / imageSize.Width >= MinTranslationDelta)
				return false;
			if (Math.Abs(currentResult.CoordInfo.ImagePt0Px.Y - previousValidResult.CoordInfo.ImagePt0Px.Y) / imageSize.Height >= MinTranslationDelta)
				return false;
			return true;
		}
	}
}
