/*
 * Base class for position trackers that checks state and then hands each call to an abstract Impl
 * method in a subclass. The constructor creates a disposable tracker object through a factory, and
 * subclasses cast it to their concrete type. SetReference must succeed exactly once before Track.
 * SetReference and Track both need an array whose length equals PointCount. After Dispose, every
 * public operation throws InvalidOperationException. CreateReferencePoints flattens the reference
 * points of several probes into one array for the subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privenex.Domain.Probes.ComputedReference;
using GalriNor.Tracking.Search.Stereo;
using GalriNor.Types.Grid;
using Point3D = GalriNor.Types.Geometry.Point3D;

namespace Privenex.Domain.Computation
{
    internal abstract class PositionsTracker : IPositionsTracker
    {
        /// <summary>
        /// Volatile, so a thread reading this flag sees the latest value written by Dispose on
        /// another thread.
        /// </summary>
        private volatile bool _isDisposed;
        /// <summary>
        /// Set only after SetReferenceImpl returns. If the Impl throws, for example on
        /// cancellation, the flag stays false and SetReference can be called again.
        /// </summary>
        private bool _isReferenceSet;

        /// <summary>
        /// Must be constant and equal to the number of reference points supplied to SetReference.
        /// </summary>
        public abstract int PointCount { get; }

        /// <summary>
        /// Created once in the constructor and disposed through Dispose(true).
        /// </summary>
        protected IDisposable DisposableTracker { get; }

        protected PositionsTracker(Func<IDisposable> disposableTrackerFactory)
        {
            // The factory runs inside the base constructor, before the derived constructor body.
            // The lambda can therefore use only its captured arguments, not fields of the
            // subclass.
            DisposableTracker = disposableTrackerFactory.Invoke();
        }

        public void SetReference(IReadOnlyList<ComputedReferenceProbe> referenceProbes,
                                 IReadOnlyList<CameraImageB> images,
                                 Point3D?[] trackedPositions,
                                 IProgress<int> progress,
                                 CancellationToken ct)
        {
            if (_isDisposed)
                throw new InvalidOperationException("Object PositionsTracker is disposed.");

            if (_isReferenceSet)
                throw new InvalidOperationException("Reference has already been set.");

            // The caller owns the output array and must size it to PointCount. For example, with
            // 12 points, an array of length 11 throws here before any work starts.
            if (trackedPositions.Length != PointCount)
                throw new ArgumentException("Supplied array for tracked positions must have the same length as the number of reference points.");

            SetReferenceImpl(referenceProbes, images, trackedPositions, progress, ct);
            _isReferenceSet = true;
        }

        protected abstract void SetReferenceImpl(IReadOnlyList<ComputedReferenceProbe> referenceProbes,
                                                 IReadOnlyList<CameraImageB> images,
                                                 Point3D?[] trackedPositions,
                                                 IProgress<int> progress,
                                                 CancellationToken ct);

        public void Track(IReadOnlyList<CameraImageB> cameraImages, Point3D?[] trackedPositions)
        {
            if (_isDisposed)
                throw new InvalidOperationException("Object PositionsTracker is disposed.");

            if (!_isReferenceSet)
                throw new InvalidOperationException("SetReference() must be called first.");

            if (trackedPositions.Length != PointCount)
                throw new ArgumentException("Supplied array for tracked positions must have the same length as the number of reference points.");

            TrackImpl(cameraImages, trackedPositions);
        }

        protected abstract void TrackImpl(IReadOnlyList<CameraImageB> cameraImages, Point3D?[] trackedPositions);

        /// <summary>
        /// MovePoints, ResetPoints and ClearPoints check only for disposal. Unlike Track, they do
        /// not require SetReference to have been called.
        /// </summary>
        public void MovePoints(IReadOnlyList<Point3D?> worldPointsToMove)
        {
            if (_isDisposed)
                throw new InvalidOperationException("Object PositionsTracker is disposed.");

            MovePointsImpl(worldPointsToMove);
        }

        protected abstract void MovePointsImpl(IReadOnlyList<Point3D?> worldPointsToMove);

        public void ResetPoints(IReadOnlyList<CameraImageB> images, IReadOnlyList<Point3D?> worldPointsToReset)
        {
            if (_isDisposed)
                throw new InvalidOperationException("Object PositionsTracker is disposed.");

            ResetPointsImpl(images, worldPointsToReset);
        }

        protected abstract void ResetPointsImpl(IReadOnlyList<CameraImageB> images,
                                                IReadOnlyList<Point3D?> worldPointsToReset);

        public void ClearPoints(IReadOnlyCollection<int> clearIndexes)
        {
            if (_isDisposed)
                throw new InvalidOperationException("Object PositionsTracker is disposed.");

            ClearPointsImpl(clearIndexes);
        }

        protected abstract void ClearPointsImpl(IReadOnlyCollection<int> clearIndexes);

        /// <summary>
        /// Puts each probe's points in a contiguous block, in probe order. For example, probes with
        /// 3 and 2 points fill indices 0–2 and 3–4 of a 5-element array.
        /// </summary>
        protected static Point3D?[] CreateReferencePoints(IReadOnlyList<ComputedReferenceProbe> probes)
        {
            if (probes == null)
                throw new ArgumentNullException(nameof(probes));

            // GetReferencePointCount(false) is called again in the loop. Both calls must return
            // the same count, or the segment bounds or the checks below fail.
            int pointCount = probes.Sum(probe => probe.GetReferencePointCount(false));

            var referencePoints = new Point3D?[pointCount];

            int index = 0;

            foreach (var probe in probes)
            {
                int probePointCount = probe.GetReferencePointCount(false);
                var segment = new ArraySegment<Point3D?>(referencePoints, index, probePointCount);
                int copiedCount = probe.CopyReferencePointsTo(segment);

                // The probe must fill its whole segment. A short copy would leave null gaps that
                // are mistaken for missing points.
                if (probePointCount != copiedCount)
                    throw new InvalidOperationException($"Expected to copy {probePointCount} points, but copied {copiedCount}.");

                index += probePointCount;
            }

            if (index != pointCount)
                throw new InvalidOperationException($"Expected to copy total of {pointCount} points, but copied {index}.");

            return referencePoints;
        }

        /// <summary>
        /// Safe to call more than once, because later calls return at once. The wrapped tracker is
        /// disposed only when disposing is true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (disposing)
            {
                DisposableTracker.Dispose();
            }

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the garbage collector not to run a finalizer for this object, since the
            // cleanup has already been done.
            GC.SuppressFinalize(this);
        }
    }
}
