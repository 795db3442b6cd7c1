/*
 * Declares grid detection in one camera image, using the grid description and the camera model,
 * with a separate rating of a detection's validity.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types.Grid;
using System.Threading;
using System.Threading.Tasks;


namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IGridDetectionService
    {
        /// <summary>
        /// Both overloads are cancellable through ct and return the detected grid paired with the
        /// marker result. They differ only in whether the image is passed directly or as a file
        /// path.
        /// </summary>
        Task<(DetectedGridDto detectedGrid, MarkerDetectionResultDto detectionResult)> TryDetectAsync(ImageB cameraImage, CalibrationGridInfoDto gridInfoDto, IComputedCameraModel cameraModel, CancellationToken ct);
        Task<(DetectedGridDto detectedGrid, MarkerDetectionResultDto detectionResult)> TryDetectAsync(string imagePath, CalibrationGridInfoDto gridInfoDto, IComputedCameraModel cameraModel, CancellationToken ct);
        DetectedGridValidityType EvaluateDetectedGridValidity(GridValidityEvaluationParams evaluationParams);
    }
}
