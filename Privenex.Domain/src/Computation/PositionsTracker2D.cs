/*
 * Adapts a JoinedCamerasTracker that works in planar 2D coordinates to the 3D point interface of
 * PositionsTracker. Points go in with Z dropped and come back with Z set to 0, passing through one
 * shared Point2D? buffer sized to the tracker's point count. Every operation except clearing
 * overwrites that buffer, so calls must not overlap. The tracker is created by the base class from
 * the delegate and reached through a cast of DisposableTracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Probes.ComputedReference;
using GalriNor.Calibration.Mono2D;
using GalriNor.Tracking.Options;
using GalriNor.Tracking.Search;
using System.Threading;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Computation
{
    /// <summary>
    /// Non-thread safe.
    /// </summary>
    internal class PositionsTracker2D : PositionsTracker
    {
        /// <summary>
        /// Reused scratch buffer between the 3D interface and the tracker; a null entry is a point
        /// without position.
        /// </summary>
        private readonly Point2D?[] _pts2D;

        private JoinedCamerasTracker Tracker => (JoinedCamerasTracker)DisposableTracker;

        public override int PointCount => Tracker.PointCount;

        public IReadOnlyList<Point2D?> AnchorPointCameraPtsPx => Tracker.Result.TrackedPointPositionsPx;

        public PositionsTracker2D(OptionsGroupManager optionsManager, JoinedMonoMapper calibration, 
            IReadOnlyList<MonoCalibration> calibrationsForScaleCorrection) : 
            base(() => JoinedCamerasTracker.CreateDefault(calibration, optionsManager, calibrationsForScaleCorrection))
        {
            // The buffer length is fixed here from the tracker's point count and every conversion
            // writes into it.
            _pts2D = new Point2D?[Tracker.PointCount];
        }

        protected override void SetReferenceImpl(IReadOnlyList<ComputedReferenceProbe> referenceProbes, 
            IReadOnlyList<CameraImageB> images, Point3D?[] trackedPositions, IProgress<int> progress, CancellationToken ct)
        {
            var trackedPoints = CreateReferencePoints(referenceProbes);
            // Reference points must lie on Z = 0: a null point passes, a point with Z 0.5 throws
            // before the tracker is touched.
            if (trackedPoints.Any(pt => pt is { Z: not 0 }))
            {
                throw new InvalidOperationException("2D points expected.");
            }

            trackedPoints.ConvertAllToArray(pt => pt?.ToPoint2DNoZ(), _pts2D);
            Tracker.ResetReferencesMt(images, _pts2D, true);
            // Copies the 3D reference points, not the buffer, into the output; the loop runs over
            // trackedPositions, so trackedPoints must be at least that long.
            for (var i = 0; i < trackedPositions.Length; i++)
            {
                trackedPositions[i] = trackedPoints[i];
            }
        }

        protected override void TrackImpl(IReadOnlyList<CameraImageB> cameraImages, Point3D?[] trackedPositions)
        {
            // The tracker writes the new positions into the buffer in place; they are then lifted
            // to 3D with Z 0 and nulls stay null.
            Tracker.TrackWorldPointsMt(cameraImages, _pts2D);
            _pts2D.ConvertAllToArray(pt => pt?.ToPoint3D(0), trackedPositions);
        }

        protected override void MovePointsImpl(IReadOnlyList<Point3D?> worldPointsToMove)
        {
            worldPointsToMove.ConvertAllToArray(pt => pt?.ToPoint2DNoZ(), _pts2D);
            Tracker.SetUpdatedPositionsMt(_pts2D);
        }

        protected override void ResetPointsImpl(IReadOnlyList<CameraImageB> images, IReadOnlyList<Point3D?> worldPointsToReset)
        {
            worldPointsToReset.ConvertAllToArray(pt => pt?.ToPoint2DNoZ(), _pts2D);
            Tracker.ResetReferencesMt(images, _pts2D, false);
        }

        /// <summary>
        /// Clears only the listed indexes and leaves the buffer unchanged.
        /// </summary>
        protected override void ClearPointsImpl(IReadOnlyCollection<int> clearIndexes)
        {
            foreach (var index in clearIndexes)
            {
                Tracker.ClearReference(index);
            }
        }
    }
}
