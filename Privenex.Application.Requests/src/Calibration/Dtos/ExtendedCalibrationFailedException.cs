/*
 * Signals a failed extended calibration and keeps the marker detection results; the constructor
 * throws ArgumentNullException for null results, so DetectionResults is never null.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class ExtendedCalibrationFailedException : Exception {
        public ExtendedCalibrationFailedException(string message, [NotNull] IEnumerable<MarkerDetectionResultDto> detectionResults)
            : base(message) {
            this.DetectionResults = detectionResults ?? throw new ArgumentNullException(nameof(detectionResults));
        }

        [NotNull]
        public IEnumerable<MarkerDetectionResultDto> DetectionResults { get; }
    }
}
