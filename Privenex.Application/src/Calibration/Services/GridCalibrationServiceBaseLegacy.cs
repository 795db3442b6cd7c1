using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Pose;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using GalriNor.Calibration.Common.CalibrationSetup;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Calibration.Services
{
    /// <summary>
    /// Base class for camera calibration services. Used in the Guide camera calibration.
    /// </summary>
    /// <typeparam name="T">Type of calibration that this service calibrates.</typeparam>
    public abstract class GridCalibrationServiceBaseLegacy<T> : IGridCalibrationServiceLegacy
        where T : class, ICalibration
    {
        private const string ImageFilePrefix = "_grid";

        /// <summary>
        /// Minimal rotation delta in degrees.
        /// </summary>
        private const double MinRotationDelta = 5;

        /// <summary>
        /// Minimal translation delta relative to the image size.
        /// </summary>
        private const double MinTranslationDelta = 0.05;

        /// <summary>
        /// Maximal movement speed delta relative to the image height.
        /// </summary>
        private const double MaxMovementSpeedDelta = 0.01;

        /// <summary>
        /// Image provider.
        /// </summary>
        private readonly IGridImagesProvider _gridImagesProvider;

        /// <summary>Repository for saving calibration images.</summary>
        private readonly IImageRepository<T> _calibrationRepository;

        /// <summary>
        /// Stored calibration grid info.
        /// </summary>
        private readonly CalibrationGridInfo _gridInfo;

        /// <summary>Last detected grids.</summary>
        private DetectedGridDto[] _lastDetectedGrids;

        /// <summary>Sequence number of the next saved image set.</summary>
        private int _savedImageSequenceCounter;

        /// <summary>Valid detected grids of the first camera. Used for identification of too similar images.</summary>
        protected List<DetectedGridDto> FirstPreviousValidDetectedGrids { get; } = new List<DetectedGridDto>();

        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        /// <param name="gridInfo">Grid info.</param>
        /// <param name="gridImagesProvider">Camera image provider.</param>
        /// <param name="calibrationRepository">Repository for saving calibration results.</param>
        protected GridCalibrationServiceBaseLegacy(CalibrationGridInfoDto gridInfo, IGridImagesProvider gridImagesProvider, IImageRepository<T> calibrationRepository)
        {
            _gridImagesProvider = gridImagesProvider ?? throw new ArgumentNullException(nameof(gridImagesProvider));
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
            // The grid info is owned by this instance; RecreateGridFinder changes its decimation
            // factor in place and builds a new finder from it.
            _gridInfo = CalibrationInfoAssembler.CreateDomainCalibrationInfo(gridInfo);
            GridFinder = new CircleGridPointFinder(_gridInfo);
            // One list per camera; all lists grow and shrink together, so index k in each list is
            // the same grid position seen by every camera.
            AllCameraGrids = new List<CalibrationGridPoints>[gridImagesProvider.CameraCount];
            for (int i = 0; i < AllCameraGrids.Length; i++)
            {
                AllCameraGrids[i] = new List<CalibrationGridPoints>();
            }
            // Null entries mean no earlier detection, which skips the same-position and movement
            // checks for the first shot.
            _lastDetectedGrids = new DetectedGridDto[gridImagesProvider.CameraCount];
        }

        /// <summary>Calibration grid finder.</summary>
        protected CircleGridPointFinder GridFinder { get; private set; }

        /// <summary>All valid detected grids in all cameras.</summary>
        protected List<CalibrationGridPoints>[] AllCameraGrids { get; }

        /// <summary>
        /// Minimal rotation delta in degrees.
        /// </summary>
        public double ValidityRotationDeltaDeg => MinRotationDelta;

        /// <summary>
        /// Number of detected valid grid(s).
        /// </summary>
        public int ValidGridPositionCount => AllCameraGrids[0].Count;

        /// <summary>
        /// If it has enough grids for the calibration.
        /// </summary>
        public bool HasEnoughDetectedGrids => ValidGridPositionCount > 2;

        /// <summary>
        /// Detects grid in current images from all cameras.
        /// </summary>
        /// <param name="maxReprojectionErrorPx">
        /// Maximal reprojection error to consider the detected grids to be valid.
        /// </param>
        /// <param name="saveInvalidImages">If NOK images should be saved too.</param>
        /// <param name="acceptFastMovement">If images taken while fast movements should be accepted.</param>
        /// <returns>Grid detection result.</returns>
        public async Task<GridDetectionResultDto> DetectCameraGridsAsync(double maxReprojectionErrorPx,
            bool saveInvalidImages, bool acceptFastMovement)
        {
            // The image set is disposed in the finally block whatever the outcome, so nothing read
            // from it may be kept after return.
            var cameraImages = _gridImagesProvider.GetNext() ?? throw new InvalidOperationException("No image from camera has come yet.");
            try
            {
                var detectionImages = cameraImages.Select(img => img.Image).ToArray();
                // Resumes on the captured context, so the shared lists and counters below are
                // updated on the calling context.
                var foundGridPoints = await FindGridPoints(detectionImages).ConfigureAwait(true);

                // Sized by the finder's result; the loop below indexes it by camera image count,
                // so both must match.
                var detectedGridDtos = new DetectedGridDto[foundGridPoints.Length];
                for (int i = 0; i < cameraImages.Count; i++)
                {
                    var gridPoints = foundGridPoints[i];
                    if (gridPoints != null)
                    {
                        double error;
                        // Pose and error are estimated per camera on its own; a camera without a
                        // grid keeps a null entry.
                        ObjectPose pose = CameraModelComputer.EstimatePoseWithError(gridPoints, out error);
                        detectedGridDtos[i] = CalibrationInfoAssembler.GridPointsAndPoseToDetectedGridDto(gridPoints, pose, error);
                    }
                }
                
                // The worst validity is in return value.
                var gridValidity = detectedGridDtos.Select((dto, id) => EvaluateDetectedGridValidity(dto, _lastDetectedGrids[id],
                        // Similarity to previous grids is checked only for the first camera.
                        maxReprojectionErrorPx, acceptFastMovement, id == 0 ? FirstPreviousValidDetectedGrids : null, detectionImages[id].Size)).Min();

                // Min works because the enum orders failures below Valid, so one failing camera
                // makes the whole set invalid.
                if (gridValidity == DetectedGridValidityType.Valid || saveInvalidImages)
                {
                    // Save the images with an optional suffix.
                    string suffix = gridValidity == DetectedGridValidityType.Valid ? null : $"({gridValidity})";
                    // Invalid sets are saved only on request, tagged with their validity so they
                    // can be told apart from usable ones.
                    CalibrationHelper.SaveCalibrationImages(_calibrationRepository, detectionImages, _savedImageSequenceCounter, ImageFilePrefix, suffix);
                    // The counter grows for every saved set, valid or not, so file numbers do not
                    // match grid indices.
                    _savedImageSequenceCounter++;

                    if (gridValidity == DetectedGridValidityType.Valid)
                    {
                        // Save valid grids
                        for (int i = 0; i < foundGridPoints.Length; i++)
                        {
                            // A valid result implies every camera found a grid, since a null grid
                            // gives GridNotFound.
                            AllCameraGrids[i].Add(foundGridPoints[i] ?? throw new InvalidOperationException("GridPoints must be known."));
                        }

                        var firstResult = detectedGridDtos[0] ?? throw new InvalidOperationException("Logic error");
                        // Kept in step with AllCameraGrids so RemoveDetectedGrids can remove the
                        // same index from both.
                        FirstPreviousValidDetectedGrids.Add(firstResult);
                    }
                }
                
                // Updated even for invalid results, so movement and same-position checks always
                // compare to the previous frame, not the previous valid one.
                _lastDetectedGrids = detectedGridDtos;

                return new GridDetectionResultDto(detectedGridDtos, gridValidity);
            }
            finally
            {
                cameraImages?.Dispose();
            }
        }

        /// <summary>
        /// Removes grids and images with element of given ids.
        /// Must not be called while calibration is running in background on other threads.
        /// </summary>
        /// <param name="flags">Ids to remove - true to remain. The length must be equal to <see cref="ValidGridPositionCount"/>.</param>
        public void RemoveDetectedGrids(IReadOnlyList<bool> flags)
        {
            // A wrong length is reported as ArgumentNullException as well.
            if (flags == null || flags.Count != AllCameraGrids[0].Count)
            {
                throw new ArgumentNullException(nameof(flags));
            }

            // Process from the end to make removing easier.
            for (int i = flags.Count - 1; i >= 0; i--)
            {
                if (!flags[i])
                {
                    foreach (var cameraGridPointsList in AllCameraGrids)
                    {
                        cameraGridPointsList.RemoveAt(i);
                    }
                    // Must mirror the per-camera removal, or the similarity list would drift from
                    // the stored grids.
                    FirstPreviousValidDetectedGrids.RemoveAt(i);
                }
            }
        }

        /// <summary>Recreates grid finder in case when decimation factor changes.</summary>
        /// <param name="decimationFactor">New resolution decimation factor.</param>
        public void RecreateGridFinder(int decimationFactor)
        {
            // Changes the shared grid info, so later finders also use the new factor.
            _gridInfo.ResolutionDecimationFactor = decimationFactor;
            GridFinder = new CircleGridPointFinder(_gridInfo);
        }

        /// <summary>
        /// Clears saved images, detected grids and the image sequence counter.
        /// </summary>
        public virtual void Reset()
        {
            // Only files with this prefix are cleared, matching the prefix used when saving.
            _calibrationRepository.ClearImages(ImageFilePrefix);
            foreach (var cameraGridPointsList in AllCameraGrids)
            {
                cameraGridPointsList.Clear();
            }
            FirstPreviousValidDetectedGrids.Clear();
            // New nulls so the next frame skips comparison with frames from before the reset.
            _lastDetectedGrids = new DetectedGridDto[_gridImagesProvider.CameraCount];
            _savedImageSequenceCounter = 0;
        }

        /// <summary>Computes camera models for all cameras.</summary>
        /// <param name="modelNullOnError">If true, it sets model to null.</param>
        /// <param name="modelComputer">Model computer.</param>
        /// <param name="cameraGrids">All camera grid points with valid detections. Must not be null.
        /// 1st indexer is a camera id. 2nd indexer is a id of an object grid position.</param>
        /// <returns>Computed camera models.</returns>
        protected abstract CameraModel[] ComputeCameraModels(CameraModelComputer modelComputer, IReadOnlyList<CalibrationGridPoints>[] cameraGrids, bool modelNullOnError);

        /// <summary>Finds grid points in the images of all cameras.</summary>
        /// <param name="detectionImages">Images of all cameras.</param>
        /// <returns>Found grid points per camera; null where no grid was found.</returns>
        protected abstract Task<CalibrationGridPoints[]> FindGridPoints(ImageB[] detectionImages);

        /// <summary>
        /// Evaluates validity of a detected grid.
        /// </summary>
        /// <param name="gridDto">Detected grid, null if not found.</param>
        /// <param name="lastDetectedGridDto">Last detected grid of the same camera.</param>
        /// <param name="maxReprojectionErrorPx">Maximal reprojection error.</param>
        /// <param name="acceptFastMovement">If fast movement is accepted.</param>
        /// <param name="previousValidDetectedGrids">Previous valid grids to check similarity against, or null.</param>
        /// <param name="imageSize">Size of image where grid was detected.</param>
        /// <returns>Validity of the detected grid.</returns>
        private static DetectedGridValidityType EvaluateDetectedGridValidity(DetectedGridDto gridDto, DetectedGridDto lastDetectedGridDto, double maxReprojectionErrorPx, bool acceptFastMovement, IReadOnlyList<DetectedGridDto> previousValidDetectedGrids, Size2I imageSize)
        {
            // Checks run in a fixed order and the first failure wins, so a missing grid hides
            // every other problem.
            if (gridDto == null)
            {
                return DetectedGridValidityType.InvalidNotDetected;
            }

            if (gridDto.CoordInfo != null)
            {
                if (lastDetectedGridDto?.CoordInfo != null)
                {
                    // A position equal to within 1e-6 px is taken as a repeated frame rather than
                    // a new shot.
                    if (gridDto.CoordInfo.ImagePt0Px.AlmostEqual(lastDetectedGridDto.CoordInfo.ImagePt0Px, 1e-6))
                    {
                        return DetectedGridValidityType.InvalidIdenticalToLast;
                    }
                }
            }

            // Skipped when there is no previous frame, so the first frame after a reset never
            // fails for speed.
            if (!acceptFastMovement && lastDetectedGridDto != null && AreDetectedGridsTooFarAway(gridDto, lastDetectedGridDto, imageSize))
            {
                return DetectedGridValidityType.InvalidMovesTooFast;
            }

            // A zero or negative error means the error could not be computed, not that it is
            // perfect.
            if (gridDto.AvgReprojectionError <= 0)
            {
                return DetectedGridValidityType.InvalidCameraModelNotComputed;
            }
            if (gridDto.AvgReprojectionError > maxReprojectionErrorPx)
            {
                return DetectedGridValidityType.InvalidReprojectionErrorTooHigh;
            }

            // Runs last and only for the first camera, as the caller passes null for the others.
            if (previousValidDetectedGrids != null && previousValidDetectedGrids.Any(dto => AreDetectedGridsTooSimilar(gridDto, dto, imageSize)))
            {
                return DetectedGridValidityType.InvalidTooSimilarToOtherDetected;
            }

            return DetectedGridValidityType.Valid;
        }

        /// <summary>Detects if current grid is too far away from previous detected one.</summary>
        /// <param name="currentResult">Current detected grid.</param>
        /// <param name="previousResult">Previous detected grid.</param>
        /// <param name="imageSize">Size of image where grid was detected.</param>
        /// <returns>If current grid is too far away from previous one.</returns>
        private static bool AreDetectedGridsTooFarAway(DetectedGridDto currentResult, DetectedGridDto previousResult, Size2I imageSize)
        {
            if (currentResult.CoordInfo == null || previousResult.CoordInfo == null)
            {
                throw new InvalidOperationException("Logic error - CoordInfo is not available.");
            }

            if (!currentResult.CoordInfo.ImagePtYPx.HasValue || !previousResult.CoordInfo.ImagePtYPx.HasValue)
            {
                throw new InvalidOperationException("Logic error - Y fiducial point is not available.");
            }

            // Zip pairs points by order, so both grids must list points in the same order; extra
            // points are ignored.
            double averageDiff = currentResult.CoordInfo.EnumeratePointsPx().Zip(
                    previousResult.CoordInfo.EnumeratePointsPx(), (cornerPt, previousPt) => cornerPt.DistanceTo(previousPt) / imageSize.Height)
                .Average();
            // A shift above 1% of the image height between consecutive frames counts as too fast.
            return averageDiff > MaxMovementSpeedDelta;
        }

        /// <summary>Detects if current grid is too similar to previous valid one.</summary>
        /// <param name="currentResult">Current detected grid.</param>
        /// <param name="previousValidResult">Previous valid detected grid.</param>
        /// <param name="imageSize">Size of image where grid was detected.</param>
        /// <returns>If current grid is too similar to previous valid one.</returns>
        private static bool AreDetectedGridsTooSimilar(DetectedGridDto currentResult, DetectedGridDto previousValidResult, Size2I imageSize)
        {
            // Compare angles
            if (currentResult.AngleXDeg.HasValue && previousValidResult.AngleXDeg.HasValue)
            {
                // A difference of 5 degrees or more in either angle is enough to make the grids
                // distinct; missing angles skip that check.
                if (Math.Abs(currentResult.AngleXDeg.Value - previousValidResult.AngleXDeg.Value) >= MinRotationDelta)
                {
                    return false;
                }
            }

            if (currentResult.AngleYDeg.HasValue && previousValidResult.AngleYDeg.HasValue)
            {
                if (Math.Abs(currentResult.AngleYDeg.Value - previousValidResult.AngleYDeg.Value) >= MinRotationDelta)
                {
                    return false;
                }
            }
            
            // Reached only when angles did not separate the grids, so a missing CoordInfo throws
            // only in that case.
            if (currentResult.CoordInfo == null || previousValidResult.CoordInfo == null)
            {
                throw new InvalidOperationException("Logic error - CoordInfo is not available.");
            }

            // Compare translation
            if (Math.Abs(currentResult.CoordInfo.ImagePt0Px.X - previousValidResult.CoordInfo.ImagePt0Px.X) / imageSize.Width >= MinTranslationDelta)
            {
                return false;
            }

            if (Math.Abs(currentResult.CoordInfo.ImagePt0Px.Y - previousValidResult.CoordInfo.ImagePt0Px.Y) / imageSize.Height >= MinTranslationDelta)
            {
                return false;
            }

            // Similar only when every available angle and both translations stay under their
            // limits.
            return true;
        }
    }
}
