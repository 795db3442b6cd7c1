/*
 * Describes one detected grid. Its image points, their grid positions and the average reprojection
 * error are fixed at construction.
 */
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class DetectedGridDto {
        public DetectedGridDto([NotNull] IReadOnlyList<Point2D> gridPoints, [NotNull] IReadOnlyList<Point2I> gridPositions, double avgReprojectionError) {
            this.GridPoints = gridPoints;
            this.GridPositions = gridPositions;
            this.AvgReprojectionError = avgReprojectionError;
        }

        [NotNull]
        public IReadOnlyList<Point2D> GridPoints { get; }

        [NotNull]
        public IReadOnlyList<Point2I> GridPositions { get; }

        public double AvgReprojectionError { get; }

        /// <summary>
        /// The hull, angles and coordinate info are filled in after construction and stay null
        /// until then.
        /// </summary>
        public IReadOnlyList<Point2D> ConvexHullPoints { get; set; }
        public double? AngleXDeg { get; set; }
        public double? AngleYDeg { get; set; }
        public CoordinateSystemPointsDto CoordInfo { get; set; }
    }
}
