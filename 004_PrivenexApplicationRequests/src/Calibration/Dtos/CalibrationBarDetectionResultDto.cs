using Privenex.Application.Requests.Calibration.Services;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    public class CalibrationBarDetectionResultDto
    {
        /// <summary>
        /// Failure result with no bars and an empty status code, so IsValid is false.
        /// </summary>
        public CalibrationBarDetectionResultDto(DetectionFailureReason reasonOfFailure)
            : this((IReadOnlyList<DetectedCalibrationBarDto>)null, string.Empty, reasonOfFailure)
        {
        }

        /// <summary>
        /// Failure result that keeps the last status code; IsValid is false.
        /// </summary>
        public CalibrationBarDetectionResultDto(string lastStatusCode, DetectionFailureReason reasonOfFailure)
            : this((IReadOnlyList<DetectedCalibrationBarDto>)null, lastStatusCode, reasonOfFailure)
        {
        }

        public CalibrationBarDetectionResultDto(IReadOnlyList<DetectedCalibrationBarDto> detectedBars, string lastStatusCode, DetectionFailureReason reasonOfFailure)
        {
            DetectedBars = detectedBars;
            LastStatusCode = lastStatusCode;
            ReasonOfFailure = reasonOfFailure;
        }

        /// <summary>
        /// Validity depends only on DetectedBars being non-null; an empty list still counts as
        /// valid.
        /// </summary>
        public bool IsValid => DetectedBars != null;

        public IReadOnlyList<DetectedCalibrationBarDto> DetectedBars { get; }

        public string LastStatusCode { get; }

        public DetectionFailureReason ReasonOfFailure { get; }
    }
}
