/*
 * Carries the outcome of a calibration bar detection. Every constructor ends in the three-argument
 * one, and a result counts as valid only when a bar list was supplied.
 */
using Privenex.Application.Requests.Calibration.Services;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    public class CalibrationBarDetectionResultDto
    {
        /// <summary>
        /// This is a failure-only result, with no bars and an empty status code, so IsValid is
        /// false.
        /// </summary>
        public CalibrationBarDetectionResultDto(DetectionFailureReason reasonOfFailure)
            : this(null, string.Empty, reasonOfFailure)
        {
        }

        /// <summary>
        /// This keeps the last status code but still has no bars, so IsValid stays false.
        /// </summary>
        public CalibrationBarDetectionResultDto(string lastStatusCode, DetectionFailureReason reasonOfFailure)
            : this(null, lastStatusCode, reasonOfFailure)
        {
        }

        /// <summary>
        /// Result of a rod adjustment: one world RMSE per camera and whether any exceeds the limit.
        /// </summary>
        public CalibrationBarDetectionResultDto(IReadOnlyList<DetectedCalibrationBarDto> detectedBars, IReadOnlyList<double> worldRmse, bool maxErrorExceeded, string lastStatusCode, DetectionFailureReason reasonOfFailure)
            : this(detectedBars, lastStatusCode, reasonOfFailure)
        {
            WorldRmse = worldRmse;
            MaxErrorExceeded = maxErrorExceeded;
        }

        public CalibrationBarDetectionResultDto(IReadOnlyList<DetectedCalibrationBarDto> detectedBars, string lastStatusCode, DetectionFailureReason reasonOfFailure)
        {
            DetectedBars = detectedBars;
            LastStatusCode = lastStatusCode;
            ReasonOfFailure = reasonOfFailure;
        }

        /// <summary>
        /// A null bar list marks a failed detection, but an empty list still counts as valid.
        /// </summary>
        public bool IsValid => DetectedBars != null;

        public IReadOnlyList<DetectedCalibrationBarDto> DetectedBars { get; }

        public string LastStatusCode { get; }

        public DetectionFailureReason ReasonOfFailure { get; }

        /// <summary>
        /// This stays null unless the five-argument constructor was used.
        /// </summary>
        public IReadOnlyList<double> WorldRmse { get; }

        public bool MaxErrorExceeded { get; }
    }
}
