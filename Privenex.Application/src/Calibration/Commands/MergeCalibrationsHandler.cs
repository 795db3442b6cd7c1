/*
 * Merges two stored 2D calibrations into a new one saved under a third ID. It first checks that
 * both sources exist, the target ID is free, neither source has legacy issues and no camera ID
 * appears in both. It then shifts the world origin of every mono calibration in the second source
 * by an offset. Finally it concatenates both lists into the merged calibration.
 * CalculateOffsetForMonoCalibrations sizes each side by its largest image footprint and origin
 * distance, and the two results are summed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Mono2D.LegacyInfo;
using GalriNor.Types.Geometry;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    public class MergeCalibrationsHandler : IQueueableRequestHandler<MergeCalibrations>
    {
        private readonly IRepository<Calibration2D> _repository;

        public MergeCalibrationsHandler(IRepository<Calibration2D> repository)
        {
            _repository = repository;
        }

        public Task Handle(MergeCalibrations request, CancellationToken cancellationToken)
        {
            if (!_repository.Contains(request.FirstCalibrationId) || !_repository.Contains(request.SecondCalibrationId))
                throw new ArgumentException("Both calibrations must exist in the repository.");
            if (_repository.Contains(request.MergedCalibrationId))
                throw new ArgumentException("The merged calibration ID must not exist in the repository.");

            // Both sources are loaded read-only and never saved back; the merged calibration is
            // the only thing written.
            var firstCalibration = _repository.LoadAsReadOnly(request.FirstCalibrationId);
            var secondCalibration = _repository.LoadAsReadOnly(request.SecondCalibrationId);

            if (firstCalibration.Issues != LegacyCalibrationIssues.None || secondCalibration.Issues != LegacyCalibrationIssues.None)
                throw new ArgumentException("The merged calibrations cannot contain any legacy issues.");

            IEnumerable<string> firstCameraNames = firstCalibration.MonoCalibrations.Select(item => item.Model.CameraId);
            IEnumerable<string> secondCameraNames = secondCalibration.MonoCalibrations.Select(item => item.Model.CameraId);
            // Cameras are compared by CameraId. A shared ID would leave two mono calibrations for
            // one camera in the merged result.
            if (firstCameraNames.Intersect(secondCameraNames).Any())
                throw new ArgumentException("No camera can be present in both merged calibrations at once.");

            // The offset is taken from both calibrations and is applied only to the
            // second.
            Point2D offset = CalculateOffsetForMonoCalibrations(firstCalibration.MonoCalibrations)
                + CalculateOffsetForMonoCalibrations(secondCalibration.MonoCalibrations);

            // Only the second set moves, so the first set keeps its coordinates, and the second
            // lands beyond the extents computed for both.
            foreach (var monoCalibration in secondCalibration.MonoCalibrations)
            {
                monoCalibration.Coordinates.WorldOrigin += offset;
            }

            // In the merged list the first calibration's mono calibrations come first, followed by
            // the shifted ones from the second.
            var mergedMonoCalibrations = firstCalibration.MonoCalibrations.Concat(secondCalibration.MonoCalibrations).ToList();
            var mergedCalibration = new Calibration2D(request.MergedCalibrationId, mergedMonoCalibrations, null);
            _repository.Save(mergedCalibration);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns, per axis, the largest absolute world origin plus ten times the largest image
        /// size in world units. Example: one mono calibration with average pixel size 0.5, a 1000 x
        /// 800 px image and origin (-20, 30) gives a max origin of (20, 30) and a gap of (500,
        /// 400). The result is (20 + 5000, 30 + 4000) = (5020, 4030). An empty list returns (0, 0).
        /// </summary>
        private static Point2D CalculateOffsetForMonoCalibrations(IReadOnlyList<MonoCalibration> calibrations)
        {
            double maxWidth = 0;
            double maxHeight = 0;
            double maxXWorldOrigin = 0;
            double maxYWorldOrigin = 0;

            foreach (var calibration in calibrations)
            {
                double avgPixelSize = calibration.ToMapper().AveragePixelSize;
                var fullImageSize = calibration.Model.FullImageSizePx;
                var worldOrigin = calibration.Coordinates.WorldOrigin;

                // Image size in world units is the pixel count times the average pixel size, so a
                // 1000 px width at 0.5 gives 500.
                maxWidth = Math.Max(maxWidth, avgPixelSize * fullImageSize.Width);
                maxHeight = Math.Max(maxHeight, avgPixelSize * fullImageSize.Height);
                // Absolute values are used, so an origin of (-300, 0) counts as 300 along X, the
                // same as (300, 0).
                maxXWorldOrigin = Math.Max(maxXWorldOrigin, Math.Abs(worldOrigin.X));
                maxYWorldOrigin = Math.Max(maxYWorldOrigin, Math.Abs(worldOrigin.Y));
            }

            var maxWorldOrigin = new Point2D(maxXWorldOrigin, maxYWorldOrigin);
            var gap = new Point2D(maxWidth, maxHeight);

            return maxWorldOrigin + gap * 10;
        }
    }
}
