/*
 * Base for a probe that follows a reference probe over time. Each update stores the time stamp and
 * motion remover, resets caches, hands the positions to the subclass and marks the update
 * uncommitted. CommitLastUpdate then finalises it through CommitLastUpdateImpl and refuses a
 * second call before the next update. Identity and type come from ReferenceProbe, and
 * CopyComputedValues reads every configured value type through GetCurrentValue. CreateDeepCopy
 * obtains a fresh instance from the subclass and copies the shared state into it.
 */
using Privenex.Domain.Computation.MotionRemoval;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Scripts.Probes;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using System;
using System.Collections.Generic;
using Privenex.Domain.Common;

namespace Privenex.Domain.Probes
{
    internal abstract class TrackedProbe : IEntity, IGenericEntity<string>, IDeepCloneable<TrackedProbe>, IComputedProbe, IScriptProbe, IDisposable
    {
        #region State

        /// <summary>
        /// False at construction, so a first commit may come before any update; UpdatePositions
        /// clears it and CommitLastUpdate sets it.
        /// </summary>
        private bool _lastUpdateCommitted;
        #endregion

        #region Properties

        protected IMotionRemover MotionRemover { get; private set; }

        /// <summary>
        /// CreateDeepCopy rejects any new instance that reports true here.
        /// </summary>
        public virtual bool IsDisposable => false;

        public string Id => ReferenceProbe.Id;

        public ComputedReferenceProbe ReferenceProbe { get; }

        public abstract TrackedProbe Previous { get; set; }

        public ProbeType Type => ReferenceProbe.Type;

        public double? TimeStampSeconds { get; private set; }

        public int RequiredComputationHistoryLength => this.ReferenceProbe.RequiredComputationHistoryLength;

        #endregion

        #region Construction

        protected TrackedProbe(ComputedReferenceProbe probe)
        {
            ReferenceProbe = probe ?? throw new ArgumentNullException(nameof(probe));
        }
        #endregion

        #region Abstract

        protected abstract TrackedProbe CreateNewInstance();

        protected internal abstract void ResetCachedProperties();

        protected abstract int UpdatePositionsImpl(IReadOnlyList<Point3D?> trackedPositions, bool areComputationalObjectsCreated, bool arePositionsImported);

        protected internal abstract int UpdateTrackerPoints(
            IList<Point3D?> movedPoints,
            IList<Point3D?> resetPoints,
            ICollection<int> clearIndexes);

        protected abstract void CommitLastUpdateImpl();

        #endregion

        #region IDeepCloneable

        protected virtual void DeepCloneFields(TrackedProbe deepClone)
        {
            if (deepClone == null)
            {
                throw new ArgumentNullException(nameof(deepClone));
            }
            deepClone._lastUpdateCommitted = this._lastUpdateCommitted;
            // The motion remover and Previous are copied as references, so original and clone
            // share those objects.
            deepClone.MotionRemover = MotionRemover;
            deepClone.TimeStampSeconds = TimeStampSeconds;

            //To avoid recalculation through possibly complex method
            deepClone.Previous = Previous;
        }

        public TrackedProbe CreateDeepCopy()
        {
            TrackedProbe deepClone = CreateNewInstance();

            // This check is necessary to avoid that any inner porbe creates a new calibration manager.
            if (deepClone.IsDisposable)
            {
                throw new InvalidOperationException($"Deep copies must not be disposable. {deepClone} is disposable.");
            }

            DeepCloneFields(deepClone);
            return deepClone;
        }
        #endregion

        #region Public

        internal int UpdatePositions(
            double timeStampSeconds,
            IReadOnlyList<Point3D?> trackedPositions,
            IMotionRemover motionRemover = null,
            bool areComputationalObjectsCreated = true,
            bool arePositionsImported = false)
        {
            // Set first so that ResetCachedProperties and UpdatePositionsImpl, which run next,
            // already see the new time stamp and remover.
            MotionRemover = motionRemover;
            TimeStampSeconds = timeStampSeconds;
            ResetCachedProperties();
            int unexpectedFirstAndTrackMarkerSkipped = UpdatePositionsImpl(trackedPositions, areComputationalObjectsCreated, arePositionsImported);
            // Cleared only after UpdatePositionsImpl returns; if it throws, the flag keeps its old
            // value, so after a committed update a failing one still makes the next
            // CommitLastUpdate throw.
            _lastUpdateCommitted = false;
            return unexpectedFirstAndTrackMarkerSkipped;
        }

        internal void CommitLastUpdate()
        {
            if (_lastUpdateCommitted)
            {
                throw new InvalidOperationException(
                    $"{nameof(CommitLastUpdate)}() has already been called. {nameof(UpdatePositionsImpl)}() must be called at least once.");
            }
            CommitLastUpdateImpl();
            _lastUpdateCommitted = true;
        }

        /// <summary>
        /// Gets all computed ProbeValues according to <see cref="ComputedReferenceProbe"/>.
        /// </summary>
        public void CopyComputedValues(IDictionary<ProbeValueId, ComputedValue> computedValues)
        {
            if (computedValues == null)
            {
                throw new ArgumentNullException(nameof(computedValues));
            }
            // Passes ignoreAveraging false and overwrites any entry already stored under the same
            // id and value type.
            foreach (ComputedValueType valueType in this.ReferenceProbe.ComputedValueTypes)
            {
                var value = this.GetCurrentValue(valueType, false);
                computedValues[new ProbeValueId(Id, valueType)] = value;
            }
        }

        public abstract IEnumerable<Point3D?> EnumerateRawPositions();

        public abstract ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveraging);

        /// <summary>
        /// Returns null when either endpoint is missing, so a lost point yields a lost line.
        /// </summary>
        protected static Line3D? NullablePointsToLine(Point3D? startPoint, Point3D? endPoint)
        {
            if (!startPoint.HasValue || !endPoint.HasValue)
            {
                return null;
            }
            return new Line3D(startPoint.Value, endPoint.Value);
        }

        protected virtual void Dispose(bool disposing) { }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(bool) does nothing here and is virtual for subclasses; SuppressFinalize
            // follows the standard dispose pattern.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region ToString

        public override string ToString()
        {
            return $"Tracked {ReferenceProbe}";
        }
        #endregion
    }
}
