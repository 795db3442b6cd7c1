/*
 * Bundles the grids found by one detection run with a validity value for the run.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class GridDetectionResultDto {
        public GridDetectionResultDto([NotNull] IReadOnlyList<DetectedGridDto> detectedGrids, DetectedGridValidityType resultValidity) {
            this.DetectedGrids = detectedGrids;
            this.Validity = resultValidity;
        }

        [NotNull]
        public IReadOnlyList<DetectedGridDto> DetectedGrids { get; }

        public DetectedGridValidityType Validity { get; }

        /// <summary>
        /// Builds a new array on each read, one entry per grid; a null grid gives a null entry
        /// instead of throwing.
        /// </summary>
        public double?[] AvgReprojectionErrors {
            get { return this.DetectedGrids.Select(dto => dto?.AvgReprojectionError).ToArray(); }
        }
    }
}
