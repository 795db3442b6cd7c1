/*
 * Holds the points found on a calibration bar and their ordinal indices; the index list is the
 * caller's own mutable List, so later changes to it show here.
 */
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class DetectedCalibrationBarDto {
        public DetectedCalibrationBarDto([NotNull] IReadOnlyList<Point2D> detectedPoints, [NotNull] List<int> ordinalIndices) {
            this.DetectedPoints = detectedPoints;
            this.OrdinalIndices = ordinalIndices;
        }

        [NotNull]
        public IReadOnlyList<Point2D> DetectedPoints { get; }

        [NotNull]
        public List<int> OrdinalIndices { get; }
    }
}
