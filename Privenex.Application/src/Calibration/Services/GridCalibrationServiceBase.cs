/*
 * Collects calibration grid detections frame by frame and accepts a frame only when the combined
 * rating over all cameras is Valid. DetectCameraGridsAsync pulls the next image set from the
 * provider and has the derived class find grid points. It then asks for camera models from that
 * single view and turns each grid and model into a DTO that carries reprojection error, angles and
 * origin. Each DTO is checked against the previous frame and, for camera 0, against all accepted
 * frames. Accepted grids are appended to per-camera lists whose indices line up with
 * FirstPreviousValidDetectedGrids, and RemoveDetectedGrids and Reset keep those lists in step.
 */
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Common.CalibrationSetup;
using GalriNor.Calibration.GridDetection;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Privenex.Application.Calibration.Services
{
	public abstract class GridCalibrationServiceBase<T> : IGridCalibrationService
		where T : class, ICalibration
	{
		#region Constants

		/// <summary>
		/// Shared by saved file names and by Reset, which clears only images under this prefix.
		/// </summary>
		private const string ImageFilePrefix = "_grid";
		private const double MinRotationDelta = 5d;

		/// <summary>
		/// Measured on X against image width and on Y against image height; e.g. 96 px on a 1920 px
		/// wide image is exactly 0.05 and already counts as moved.
		/// </summary>
		private const double MinTranslationDelta = 0.05; // translation relative to image dimensions
		/// <summary>
		/// Example: on a 1000 px high image an average shift of 12 px gives 0.012, which exceeds
		/// this and rejects the frame unless fast movement is accepted.
		/// </summary>
		private const double MaxMovementSpeedDelta = 0.01; // Average point displacement per frame relative to image height

		#endregion

		#region Fields

		private readonly IGridImagesProvider _gridImagesProvider;
		private readonly IImageRepository<T> _calibrationRepository;
		private readonly CameraModelComputer _singleModelComputer;
		private readonly CalibrationGridInfo _gridInfo;

		/// <summary>
		/// One entry per camera from the most recent call, valid or not, with null where no grid
		/// was found; all-null means no predecessor.
		/// </summary>
		private DetectedGridDto[] _lastDetectedGrids;
		private int _savedImageSequenceCounter;

		#endregion

		#region Constructors

		protected GridCalibrationServiceBase(CalibrationGridInfoDto gridInfo, IGridImagesProvider gridImagesProvider,
			IImageRepository<T> calibrationRepository)
		{
			_gridImagesProvider = gridImagesProvider ?? throw new ArgumentNullException(nameof(gridImagesProvider));
			_calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
			_gridInfo = CalibrationInfoAssembler.CreateDomainCalibrationInfo(gridInfo);

			GridFinder = new CircleGridPointFinder(_gridInfo);
			_singleModelComputer = new CameraModelComputer
			{
				UndistortCriteria = PointUndistortTerminationCriteria.CreateForMaxDistancePx(5d)
			};

			// One list per camera, all growing together, so index i in each list refers to the
			// same accepted frame.
			AllCameraGrids = new List<CalibrationGridPoints>[gridImagesProvider.CameraCount];
			for (int i = 0; i < AllCameraGrids.Length; i++)
			{
				AllCameraGrids[i] = new List<CalibrationGridPoints>();
			}

			_lastDetectedGrids = new DetectedGridDto[gridImagesProvider.CameraCount];
		}

		#endregion

		#region Abstract and Virtual Methods

		protected abstract SingleCameraModel[] ComputeCameraModels(CameraModelComputer modelComputer,
			IReadOnlyCollection<CalibrationGridPoints>[] cameraGrids, bool modelNullOnError);

		/// <summary>
		/// Must return one entry per input image in camera order, with null where no grid was
		/// found, because every result is indexed by camera.
		/// </summary>
		protected abstract Task<CalibrationGridPoints[]> FindGridPoints(ImageB[] detectionImages);
		#endregion

		#region IGridCalibrationService Members

		public async Task<GridDetectionResultDto> DetectCameraGridsAsync(double maxReprojectionErrorPx,
			bool saveInvalidImages, bool acceptFastMovement)
		{
			using DisposableList<CameraImageB> cameraImages = _gridImagesProvider.GetNext()
				?? throw new InvalidOperationException("No image from camera has come yet.");
			var detectionImages = cameraImages.Select(img => img.Image).ToArray();

			var gridPoints = await FindGridPoints(detectionImages);
			// Each found grid becomes a one-element collection so a model is fitted from this
			// single view; missing grids stay null.
			var comboGrids = gridPoints.Select(item => item != null ? new[] { item } : null).ToArray();
			var cameraModels = ComputeCameraModels(_singleModelComputer, comboGrids, true);
			DetectedGridDto[] dtos = gridPoints.Zip(cameraModels, (pts, model) => pts != null
				? pts.GridPointsAndCameraModelToDetectedGridDto(model)
				: null)
				.ToArray();
			// Each camera is rated separately and the smallest enum value becomes the frame's
			// verdict; only camera 0 is compared against earlier accepted poses, while the others
			// pass null and skip that check.
			var resultType = dtos.Select((dto, id) => EvaluateDetectedGridValiditiy(dto, _lastDetectedGrids[id],
				maxReprojectionErrorPx, acceptFastMovement, id == 0 ? FirstPreviousValidDetectedGrids : null, detectionImages[id].Size)).Min();

			if (resultType == DetectedGridValidityType.Valid || saveInvalidImages)
			{
				// Adding invalid result reason to file name
				string reasonName = resultType != DetectedGridValidityType.Valid ? $"({resultType})" : null;
				CalibrationHelper.SaveCalibrationImages(_calibrationRepository, detectionImages, _savedImageSequenceCounter,
					ImageFilePrefix, reasonName);
				_savedImageSequenceCounter++;

				if (resultType == DetectedGridValidityType.Valid)
				{
					for (int i = 0; i < gridPoints.Length; i++)
					{
						AllCameraGrids[i].Add(gridPoints[i]);
					}

					var firstCameraDto = dtos[0];

					if (firstCameraDto == null)
					{
						throw new InvalidOperationException("Logic error");
					}

					// Only camera 0's DTO is kept, at the same index as the grids just appended,
					// which RemoveDetectedGrids relies on.
					FirstPreviousValidDetectedGrids.Add(firstCameraDto);
				}
			}

			// Updated even for rejected frames, so the next frame is compared with this one, not
			// with the last accepted one.
			_lastDetectedGrids = dtos;
			return new GridDetectionResultDto(dtos, resultType);
		}

		public double ValidityRotationDeltaDeg => MinRotationDelta;

		public int ValidGridPositionCount => AllCameraGrids[0].Count;
		public bool HasEnoughDetectedGrids => ValidGridPositionCount > 2;

		/// <summary>
		/// A true flag keeps the frame at that index; false removes it from every camera list and
		/// from the camera-0 DTO list.
		/// </summary>
		public void RemoveDetectedGrids(IReadOnlyList<bool> flags)
		{
			if (flags == null || flags.Count != AllCameraGrids[0].Count)
			{
				throw new ArgumentNullException(nameof(flags));
			}

			// Walking backwards keeps unvisited indices stable; e.g. flags {true, false, false}
			// remove index 2, then 1, leaving the first frame.
			for (int i = flags.Count - 1; i >= 0; i--)
			{
				if (!flags[i])
				{
					foreach (var gridList in AllCameraGrids)
					{
						gridList.RemoveAt(i);
					}

					FirstPreviousValidDetectedGrids.RemoveAt(i);
				}
			}
		}

		public void RecreateGridFinder(int decimationFactor)
		{
			// The shared grid info is changed in place before the new finder is built from it;
			// grids already collected are not re-detected.
			_gridInfo.ResolutionDecimationFactor = decimationFactor;
			GridFinder = new CircleGridPointFinder(_gridInfo);
		}

		public virtual void Reset()
		{
			_calibrationRepository.ClearImages(ImageFilePrefix);

			foreach (var grids in AllCameraGrids)
			{
				grids.Clear();
			}

			FirstPreviousValidDetectedGrids.Clear();
			_lastDetectedGrids = new DetectedGridDto[_gridImagesProvider.CameraCount];
			_savedImageSequenceCounter = 0;
		}

		#endregion

		#region Auxiliary Methods

		// Returns whether the grid is valid for result computation
		private static DetectedGridValidityType EvaluateDetectedGridValiditiy(DetectedGridDto gridDto,
			DetectedGridDto lastDetectedGridDto, double maxReprojectionErrorPx, bool acceptFastMovement,
			IReadOnlyList<DetectedGridDto> previousValidDetectedGrids, Size2I imageSize)
		{
			// Checks run in order and the first failure decides the reason, so a missing grid
			// never reaches the later tests.
			if (gridDto == null)
			{
				return DetectedGridValidityType.InvalidNotDetected;
			}

			if (gridDto.CoordInfo != null && lastDetectedGridDto?.CoordInfo != null)
			{
				// An origin matching the previous frame's within 1e-6 px is treated as the same
				// frame delivered again.
				if (gridDto.CoordInfo.ImagePt0Px.AlmostEqual(lastDetectedGridDto.CoordInfo.ImagePt0Px, 1e-6))
					return DetectedGridValidityType.InvalidIdenticalToLast;
			}

			// Checking whether the grid is moving too fast
			if (!acceptFastMovement && lastDetectedGridDto != null &&
				AreDetectedGridsTooFarAway(gridDto, lastDetectedGridDto, imageSize))
			{
				// Reached only when fast movement is not accepted and a previous frame exists; the
				// distance test needs CoordInfo with a Y point on both DTOs or it throws.
				return DetectedGridValidityType.InvalidMovesTooFast;
			}

			if (gridDto.AvgReprojectionError <= 0)
			{
				return DetectedGridValidityType.InvalidCameraModelNotComputed;
			}

			if (gridDto.AvgReprojectionError > maxReprojectionErrorPx)
			{
				return DetectedGridValidityType.InvalidReprojectionErrorTooHigh;
			}

			// A grid is rejected if it is too close to any single earlier accepted camera-0 pose,
			// not just the latest.
			if (previousValidDetectedGrids != null && previousValidDetectedGrids.Any(dto => AreDetectedGridsTooSimilar(gridDto, dto, imageSize)))
			{
				return DetectedGridValidityType.InvalidTooSimilarToOtherDetected;
			}

			return DetectedGridValidityType.Valid;
		}

		// Whether coordinate systems investigated on both grids are far away from each other
		// Average distance with regards to image height must not exceed MaxMovementSpeedDelta
		private static bool AreDetectedGridsTooFarAway(DetectedGridDto currentResult, DetectedGridDto previousResult, Size2I imageSize)
		{
			if (currentResult.CoordInfo == null || previousResult.CoordInfo == null)
			{
				throw new InvalidOperationException("Logic error - CoordInfo is not available.");
			}

			if (currentResult.CoordInfo.ImagePtYPx == null || previousResult.CoordInfo.ImagePtYPx == null)
			{
				throw new InvalidOperationException("Logic error - Y fiducial point is not available.");
			}

			// Zip pairs points in enumeration order and stops at the shorter sequence; each
			// distance is divided by image height before averaging.
			double averagePointDistance = currentResult.CoordInfo.EnumeratePointsPx()
				.Zip(previousResult.CoordInfo.EnumeratePointsPx(), (cornerPt, previousPt) => cornerPt.DistanceTo(previousPt) / imageSize.Height)
				.Average();

			return averagePointDistance > MaxMovementSpeedDelta;
		}

		// Whether the grid differs from a previous valid result by less than MinRotationDelta in rotation
		// and by less than MinTranslationDelta (relative to image dimensions) in translation
		private static bool AreDetectedGridsTooSimilar(DetectedGridDto currentResult, DetectedGridDto previousValidResult, Size2I imageSize)
		{
			// Do not compare if either is missing. Comparison simply can't be made.
			if (currentResult.AngleXDeg != null && previousValidResult.AngleXDeg != null &&
				Math.Abs(currentResult.AngleXDeg.Value - previousValidResult.AngleXDeg.Value) >= MinRotationDelta)
			{
				// A rotation difference of at least MinRotationDelta about X alone makes the grid
				// new; if either angle is missing, this test is skipped rather than failed.
				return false;
			}

			// Do not compare if either is missing. Comparison simply can't be made.
			if (currentResult.AngleYDeg != null && previousValidResult.AngleYDeg != null &&
				Math.Abs(currentResult.AngleYDeg.Value - previousValidResult.AngleYDeg.Value) >= MinRotationDelta)
			{
				return false;
			}

			if (currentResult.CoordInfo == null || previousValidResult.CoordInfo == null)
			{
				throw new InvalidOperationException("Logic error - CoordInfo is not available.");
			}

			// Reaching here means neither angle differed enough, so origin translation decides;
			// e.g. 100 px on a 1920 px wide image gives about 0.052, enough to count as new.
			if (Math.Abs(currentResult.CoordInfo.ImagePt0Px.X - previousValidResult.CoordInfo.ImagePt0Px.X) / imageSize.Width >= MinTranslationDelta)
				return false;

			if (Math.Abs(currentResult.CoordInfo.ImagePt0Px.Y - previousValidResult.CoordInfo.ImagePt0Px.Y) / imageSize.Height >= MinTranslationDelta)
				return false;

			return true;
		}

		protected List<DetectedGridDto> FirstPreviousValidDetectedGrids { get; } = new List<DetectedGridDto>();

		protected CircleGridPointFinder GridFinder { get; private set; }
		protected List<CalibrationGridPoints>[] AllCameraGrids { get; }

		#endregion
	}
}
