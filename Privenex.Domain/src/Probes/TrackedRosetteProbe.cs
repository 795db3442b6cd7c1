/*
 * Tracks a fixed set of rosette reference points across updates and derives displacement
 * statistics from them. Each position update copies the incoming positions, pairs each one with
 * its reference point into per-point position data, and clears the display-point cache. Aggregated
 * values such as average, minimum and maximum deltas are computed lazily, with one cached value
 * per value type, and ResetCachedProperties discards them so the next read recomputes from the
 * current position data. Display points are built on demand by applying the motion remover's
 * inverse transform to the tracked points. Cloning copies the arrays and cached values into a
 * fresh instance built from the same reference probe.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Scripts.Probes;
using Privenex.Domain.Scripts.Probes.AreaSpecifics;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using GalriNor.Types.Geometry.Transforms;
using Utils.Common;

namespace Privenex.Domain.Probes
{
    /// <summary>
    /// Holds one tracked slot and one position-data slot per reference point. Both arrays are sized
    /// once in the constructor and never reallocated, so every update must supply exactly that many
    /// positions.
    /// </summary>
    internal class TrackedRosetteProbe : TrackedProbe, IComputedRosetteProbe, IScriptRosetteProbe
    {
        private readonly ComputedRosetteProbe _referenceRosetteProbe;
        private readonly Point3D?[] _trackedPoints;
        private readonly AreaPointPositionData?[] _positionData;
        /// <summary>
        /// Holds one lazily computed value for each type in RosetteProbe.RosetteProbeValueTypes.
        /// Looking up any other type fails at the dictionary indexer with a KeyNotFoundException.
        /// </summary>
        private readonly IDictionary<ComputedValueType, CachedValue<double?>> _cachedComputedValues;

        /// <summary>
        /// Null means the display points are not built yet or were invalidated by the latest
        /// position update.
        /// </summary>
        private Point3D?[] _displayPoints;
        private TrackedRosetteProbe _previous;

        public TrackedRosetteProbe(ComputedRosetteProbe probe) : base(probe)
        {
            _referenceRosetteProbe = probe;
            // This count fixes the length of both arrays for the whole life of the instance.
            var count = probe.GetReferencePointCount(false);

            _trackedPoints = new Point3D?[count];
            _positionData = new AreaPointPositionData?[count];
            _cachedComputedValues = CreateCachedValuesDictionary();
        }

        public IReadOnlyList<Point3D?> ReferencePoints => _referenceRosetteProbe.ReferencePoints;

        public IReadOnlyList<Point3D?> TrackedPoints => _trackedPoints;

        public IReadOnlyList<AreaPointPositionData?> PositionData => _positionData;

        Vector3D? IScriptRosetteProbe.DeltaPositionAvg
        {
            get
            {
                // Each component is read through its own cached value. The vector is returned only
                // when all three are present; for example, an average X of 0.5 with a null Y gives
                // null.
                var dx = GetCurrentValueInternal(ComputedValueType.AreaAvgDeltaX);
                var dy = GetCurrentValueInternal(ComputedValueType.AreaAvgDeltaY);
                var dz = GetCurrentValueInternal(ComputedValueType.AreaAvgDeltaZ);

                if (!dx.HasValue || !dy.HasValue || !dz.HasValue)
                {
                    return null;
                }

                return new Vector3D(dx.Value, dy.Value, dz.Value);
            }
        }

        Vector3D? IScriptRosetteProbe.DeltaPositionMin
        {
            get
            {
                var dx = GetCurrentValueInternal(ComputedValueType.AreaMinDeltaX);
                var dy = GetCurrentValueInternal(ComputedValueType.AreaMinDeltaY);
                var dz = GetCurrentValueInternal(ComputedValueType.AreaMinDeltaZ);

                if (!dx.HasValue || !dy.HasValue || !dz.HasValue)
                {
                    return null;
                }

                return new Vector3D(dx.Value, dy.Value, dz.Value);
            }
        }

        Vector3D? IScriptRosetteProbe.DeltaPositionMax
        {
            get
            {
                var dx = GetCurrentValueInternal(ComputedValueType.AreaMaxDeltaX);
                var dy = GetCurrentValueInternal(ComputedValueType.AreaMaxDeltaY);
                var dz = GetCurrentValueInternal(ComputedValueType.AreaMaxDeltaZ);

                if (!dx.HasValue || !dy.HasValue || !dz.HasValue)
                {
                    return null;
                }

                return new Vector3D(dx.Value, dy.Value, dz.Value);
            }
        }

        /// <summary>
        /// The rho and phi statistics return the cached scalar directly, so they can be null.
        /// </summary>
        public double? DeltaPositionRhoAvg => GetCurrentValueInternal(ComputedValueType.AreaAvgDeltaRho);

        public double? DeltaPositionRhoMin => GetCurrentValueInternal(ComputedValueType.AreaMinDeltaRho);

        public double? DeltaPositionRhoMax => GetCurrentValueInternal(ComputedValueType.AreaMaxDeltaRho);

        public double? DeltaPositionPhiAvg => GetCurrentValueInternal(ComputedValueType.AreaAvgDeltaPhi);

        public double? DeltaPositionPhiMin => GetCurrentValueInternal(ComputedValueType.AreaMinDeltaPhi);

        public double? DeltaPositionPhiMax => GetCurrentValueInternal(ComputedValueType.AreaMaxDeltaPhi);

        public override TrackedProbe Previous
        {
            get => _previous;
            set
            {
                // Keeps the chain of previous states limited to rosette probes. Null is accepted
                // and clears the link.
                if (value != null && !(value is TrackedRosetteProbe)) throw new ArgumentException("TrackedRosetteProbe expected.");

                _previous = (TrackedRosetteProbe) value;
            }
        }

        private IDictionary<ComputedValueType, CachedValue<double?>> CreateCachedValuesDictionary()
        {
            var cachedValues = new Dictionary<ComputedValueType, CachedValue<double?>>();

            foreach (var valueType in RosetteProbe.RosetteProbeValueTypes)
            {
                // The foreach variable is a fresh variable on each iteration, so each closure
                // computes its own value type rather than the last one.
                cachedValues[valueType] = new CachedValue<double?>(() => ComputeValue(valueType));
            }

            return cachedValues;
        }

        protected override void DeepCloneFields(TrackedProbe deepClone)
        {
            base.DeepCloneFields(deepClone);
            var clone = (TrackedRosetteProbe) deepClone;

            // The clone's arrays were sized by its own constructor from the same reference probe,
            // so the lengths match. The elements are nullable structs, so copying them copies
            // their values.
            Array.Copy(_trackedPoints, clone._trackedPoints, _trackedPoints.Length);
            // ToArray gives the clone its own display array, and a null cache stays null so the
            // clone rebuilds it when needed.
            clone._displayPoints = _displayPoints?.ToArray();
            Array.Copy(_positionData, clone._positionData, _positionData.Length);

            foreach (var pair in _cachedComputedValues)
            {
                // Each cached value is handed to the clone's entry of the same type. The clone's
                // dictionary was built from the same type list, so every key exists.
                clone._cachedComputedValues[pair.Key].SetValueIfCached(pair.Value);
            }
        }

        protected override TrackedProbe CreateNewInstance()
        {
            // Reusing the reference probe gives the new instance arrays of the same length, which
            // DeepCloneFields relies on.
            return new TrackedRosetteProbe(_referenceRosetteProbe);
        }

        protected internal override void ResetCachedProperties()
        {
            foreach (var cachedValue in _cachedComputedValues.Values)
            {
                // Resets every aggregated value, so the next read recomputes from the current
                // PositionData.
                cachedValue.Reset();
            }
        }

        protected override int UpdatePositionsImpl(IReadOnlyList<Point3D?> trackedPositions,
            bool areComputationalObjectsCreated, bool arePositionsImported)
        {
            // Positions are matched to reference points by index, so a length mismatch is rejected
            // before anything is changed.
            if (_trackedPoints.Length != trackedPositions.Count)
            {
                throw new ArgumentException("Number of reference points and provided array length must be the same.");
            }

            for (int i = 0; i < _trackedPoints.Length; i++)
            {
                _trackedPoints[i] = trackedPositions[i];
            }

            // The tracked points just changed, so any inverse-transformed copy of them is stale.
            _displayPoints = null;
            for (int i = 0; i < _trackedPoints.Length; i++)
            {
                var referencePoint = ReferencePoints[i];
                var trackedPoint = _trackedPoints[i];

                // Position data exists only where both the reference point and the tracked point
                // are known. Otherwise the slot is null, and that null flows into the aggregation
                // as a missing sample.
                if (referencePoint.HasValue && trackedPoint.HasValue)
                {
                    _positionData[i] = new AreaPointPositionData(referencePoint.Value, trackedPoint.Value, null, ReferenceProbe.Is3D);
                }
                else
                {
                    _positionData[i] = null;
                }
            }

            // Reports the full point count, including points that are missing.
            return _trackedPoints.Length;
        }

        protected internal override int UpdateTrackerPoints(IList<Point3D?> movedPoints, IList<Point3D?> resetPoints,
            ICollection<int> clearIndexes)
        {
            // None of the arguments are read or changed; only the point count is reported.
            return _trackedPoints.Length;
        }

        protected override void CommitLastUpdateImpl()
        {
        }

        public IReadOnlyList<Point3D?> GetDisplayPoints()
        {
            // The display points are built only when a motion remover is set and no cached array
            // exists.
            if (MotionRemover != null && _displayPoints == null)
            {
                // When every point is missing, nothing is cached, so the tracked points are
                // returned and this check runs again on the next call.
                if (TrackedPoints.Any(pt => pt.HasValue))
                {
                    _displayPoints =
                        TrackedPoints.ConvertAllToArray(pt => MotionRemover.InverseTransform(pt));
                }
            }

            // Without a motion remover, the tracked points themselves are shown.
            return _displayPoints ?? TrackedPoints;
        }

        public override IEnumerable<Point3D?> EnumerateRawPositions()
        {
            // Raw positions are the display points, which means inverse-transformed positions when
            // a motion remover is set.
            return GetDisplayPoints();
        }

        public override ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveraging)
        {
            // The result is never marked as averaged. The value comes from the cache, so repeated
            // calls between resets return the same computed number.
            return new ComputedValue()
            {
                IsAveraged = false,
                Value = GetCurrentValueInternal(valueType)
            };
        }

        private double? GetCurrentValueInternal(ComputedValueType valueType)
        {
            // Fails for any type outside the rosette value-type set.
            return _cachedComputedValues[valueType].Value;
        }

        private double? ComputeValue(ComputedValueType valueType)
        {
            // The requested type is split into a per-point map value and an aggregation. For
            // example, three points of which only two have position data yield two numbers and one
            // null, which are passed to AggregateValues.
            var mapValueType = TrackedDicAreaProbe.GetComputedValueType(valueType, out var aggregation);
            var mapValues = GetMapValues(mapValueType);

            return TrackedDicAreaProbe.AggregateValues(aggregation, mapValues);
        }

        private IEnumerable<double?> GetMapValues(MapValueType type)
        {
            switch (type)
            {
                case MapValueType.DeltaX:
                    // Select is deferred, so PositionData is read when the aggregation enumerates
                    // the sequence, not when this method returns.
                    return PositionData.Select(d => d == null ? (double?) null : d.Value.DeltaX);
                case MapValueType.DeltaY:
                    return PositionData.Select(d => d == null ? (double?) null : d.Value.DeltaY);
                case MapValueType.DeltaZ:
                    return PositionData.Select(d => d == null ? (double?) null : d.Value.DeltaZ);
                case MapValueType.DeltaXY:
                    return PositionData.Select(d => d == null ? (double?) null : d.Value.DeltaXY);
                case MapValueType.DeltaXYZ:
                    return PositionData.Select(d => d == null ? (double?) null : d.Value.DeltaXYZ);
                case MapValueType.DeltaRho:
                    return PositionData.Select(d => d == null ? (double?) null : d.Value.DeltaRho);
                case MapValueType.DeltaPhi:
                    return PositionData.Select(d => d == null ? (double?) null : d.Value.DeltaPhi);
                // Absolute positions, delta length and the strain percentages are rejected. Only
                // per-point delta components can be aggregated by this probe.
                case MapValueType.PositionX:
                    throw new NotSupportedException("The specified value type is not supported by this probe.");
                case MapValueType.PositionY:
                    throw new NotSupportedException("The specified value type is not supported by this probe.");
                case MapValueType.PositionZ:
                    throw new NotSupportedException("The specified value type is not supported by this probe.");
                case MapValueType.PositionRho:
                    throw new NotSupportedException("The specified value type is not supported by this probe.");
                case MapValueType.PositionPhi:
                    throw new NotSupportedException("The specified value type is not supported by this probe.");
                case MapValueType.DeltaLength:
                    throw new NotSupportedException("The specified value type is not supported by this probe.");
                case MapValueType.E1Percent:
                    throw new NotSupportedException("The specified value type is not supported by this probe.");
                case MapValueType.E2Percent:
                    throw new NotSupportedException("The specified value type is not supported by this probe.");
                case MapValueType.ExPercent:
                    throw new NotSupportedException("The specified value type is not supported by this probe.");
                case MapValueType.EyPercent:
                    throw new NotSupportedException("The specified value type is not supported by this probe.");
                case MapValueType.ExyPercent:
                    throw new NotSupportedException("The specified value type is not supported by this probe.");
                default:
                    // Catches any enum value not listed above.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
