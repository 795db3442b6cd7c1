/*
 * Exposes one tracked point per update as the probe's positions, deltas, polar/cylindrical values,
 * velocities, accelerations and dominant frequencies. UpdatePositionsImpl stores the first
 * supplied position, clears the cached display point and, when a timestamp and history object
 * exist, appends the point to the shared history. Deltas compare TrackedPoint with the reference
 * probe's ReferencePoint. Velocity and acceleration walk back through the Previous chain one and
 * two steps. Frequencies are computed lazily from the history window through CachedValue
 * instances, which ResetCachedProperties clears.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Services;
using Privenex.Domain.Scripts.Probes;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;
using Utils.Common;

namespace Privenex.Domain.Probes
{
    /// <summary>
    /// Every value needing earlier samples comes either from the Previous instance or from the
    /// history object; nothing else here stores past points.
    /// </summary>
    internal class TrackedPointProbe : TrackedProbe, IComputedPointProbe, IComputedSpectrumProbe, IScriptPointProbe
    {
        /// <summary>
        /// Supplies ReferencePoint and VibrographyOptions, and is handed unchanged to each instance
        /// built by CreateNewInstance, so every instance in a chain shares it.
        /// </summary>
        private readonly ComputedPointProbe _referencePointProbe;
        /// <summary>
        /// May be null; then no points are recorded and every frequency value is null. The same
        /// object is shared with every instance created from this one.
        /// </summary>
        private readonly TrackedPointProbeDataHistoryBase _probeDataHistory;

        /// <summary>
        /// Inverse-transformed TrackedPoint, filled lazily by GetDisplayPoint and set back to null
        /// on every position update so it never lags the tracked point.
        /// </summary>
        private Point3D? _displayPoint;
        /// <summary>
        /// Range of history samples for the current timestamp; computed once per cache lifetime and
        /// reused by all three per-axis frequency computations.
        /// </summary>
        private readonly CachedValue<IntegerRange?> _cachedHistoryRange;
        /// <summary>
        /// Derived from the three per-axis caches, so reading it also fills them if they were not
        /// yet computed.
        /// </summary>
        private readonly CachedValue<ProminentFrequencyInfo?> _cachedFrequency;
        /// <summary>
        /// Each per-axis cache feeds one coordinate into ComputeFrequency; a null value means no
        /// timestamp, no history, or too few spectrum bins.
        /// </summary>
        private readonly CachedValue<(ProminentFrequencyInfo Info, Complex[] Spectrum)?>
            _cachedFrequencyX, _cachedFrequencyY, _cachedFrequencyZ;

        /// <summary>
        /// Older sample in the chain; velocity needs this one, acceleration also needs this one's
        /// own previous sample.
        /// </summary>
        private TrackedPointProbe _previous;


        /// <summary>
        /// The caches only capture delegates here; no range, spectrum or frequency is computed
        /// until a cache is first read.
        /// </summary>
        public TrackedPointProbe(ComputedPointProbe probe, TrackedPointProbeDataHistoryBase probeDataHistory) : base(probe)
        {
            _referencePointProbe = probe ?? throw new ArgumentNullException(nameof(probe));
            _probeDataHistory = probeDataHistory;
            _cachedHistoryRange = new CachedValue<IntegerRange?>(GetHistoryRange);
            _cachedFrequency = new CachedValue<ProminentFrequencyInfo?>(GetMostProminentFrequency);

            // Each selector turns one coordinate into a complex sample with a zero imaginary part,
            // so the spectrum is of a real signal.
            _cachedFrequencyX = new CachedValue<(ProminentFrequencyInfo, Complex[])?>(
                () => ComputeFrequency(pt => new Complex(pt.X, 0)));
            _cachedFrequencyY = new CachedValue<(ProminentFrequencyInfo, Complex[])?>(
                () => ComputeFrequency(pt => new Complex(pt.Y, 0)));
            _cachedFrequencyZ = new CachedValue<(ProminentFrequencyInfo, Complex[])?>(
                () => ComputeFrequency(pt => new Complex(pt.Z, 0)));
        }


        #region Properties for scripts

        /// <summary>
        /// Script properties route through the same methods as GetCurrentValue, so scripts and
        /// computed outputs report identical values.
        /// </summary>
        double? IScriptPointProbe.Velocity => GetCurrentPointValueInternal(ComputedValueType.Velocity);
        double? IScriptPointProbe.Acceleration => GetCurrentPointValueInternal(ComputedValueType.Acceleration);
        double? IScriptPointProbe.FrequencyHz => _cachedFrequency.Value?.FreqHz;
        /// <summary>
        /// Nullable subtraction: the result is null when either point is null.
        /// </summary>
        Vector3D? IScriptPointProbe.PositionDelta => TrackedPoint - ReferencePoint;
        /// <summary>
        /// The returned Point3D carries per-axis velocities, not a position; null unless all three
        /// components exist.
        /// </summary>
        Point3D? IScriptPointProbe.VelocityXYZ => ComputeVelocities();
        Point3D? IScriptPointProbe.AccelerationXYZ => ComputeAccelerations();
        double? IScriptPointProbe.PositionRho => GetCurrentPointValueInternal(ComputedValueType.PositionRho);
        double? IScriptPointProbe.PositionDeltaRho => GetCurrentPointValueInternal(ComputedValueType.PositionDeltaRho);
        double? IScriptPointProbe.PositionPhi => GetCurrentPointValueInternal(ComputedValueType.PositionPhi);
        double? IScriptPointProbe.PositionDeltaPhi => GetCurrentPointValueInternal(ComputedValueType.PositionDeltaPhi);

        #endregion


        public Point3D? ReferencePoint => _referencePointProbe.ReferencePoint;
        public Point3D? TrackedPoint { get; protected set; }

        /// <summary>
        /// Only TrackedPointProbe or null is accepted; null ends the chain, making velocity and
        /// acceleration null.
        /// </summary>
        public override TrackedProbe Previous
        {
            get { return _previous; }
            set
            {
                if (value != null && !(value is TrackedPointProbe))
                    throw new ArgumentException("TrackedPointProbe expected");
                _previous = (TrackedPointProbe) value;
            }
        }

        /// <summary>
        /// Cached values are copied only when already computed, so cloning never triggers a range
        /// or spectrum computation.
        /// </summary>
        protected override void DeepCloneFields(TrackedProbe deepClone)
        {
            base.DeepCloneFields(deepClone);
            var clone = (TrackedPointProbe) deepClone;
            clone.TrackedPoint = TrackedPoint;
            clone._displayPoint = _displayPoint;

            clone._cachedHistoryRange.SetValueIfCached(_cachedHistoryRange);
            clone._cachedFrequency.SetValueIfCached(_cachedFrequency);
            clone._cachedFrequencyX.SetValueIfCached(_cachedFrequencyX);
            clone._cachedFrequencyY.SetValueIfCached(_cachedFrequencyY);
            clone._cachedFrequencyZ.SetValueIfCached(_cachedFrequencyZ);
        }

        /// <summary>
        /// The new instance shares the reference probe and history object rather than copying them.
        /// </summary>
        protected override TrackedProbe CreateNewInstance()
        {
            return new TrackedPointProbe(_referencePointProbe, _probeDataHistory);
        }

        /// <summary>
        /// With a MotionRemover the inverse transform runs once and is cached until the next
        /// update; without one, or when it yields null, TrackedPoint is returned.
        /// </summary>
        public Point3D? GetDisplayPoint()
        {
            if (MotionRemover != null && _displayPoint == null)
                _displayPoint = MotionRemover.InverseTransform(TrackedPoint);
            return _displayPoint ?? TrackedPoint;
        }

        /// <summary>
        /// Clears only the range and frequency caches; the display point is cleared separately in
        /// UpdatePositionsImpl.
        /// </summary>
        protected internal override void ResetCachedProperties()
        {
            _cachedHistoryRange.Reset();
            _cachedFrequency.Reset();
            _cachedFrequencyX.Reset();
            _cachedFrequencyY.Reset();
            _cachedFrequencyZ.Reset();
        }

        /// <summary>
        /// The list length must match the reference point count, but only element 0 is used; the
        /// method always returns 1 for the single point.
        /// </summary>
        protected override int UpdatePositionsImpl(IReadOnlyList<Point3D?> trackedPositions,
            bool areComputationalObjectsCreated, bool arePositionsImported)
        {
            if (trackedPositions == null) throw new ArgumentNullException(nameof(trackedPositions));

            if (ReferenceProbe.GetReferencePointCount(false) != trackedPositions.Count)
                throw new ArgumentException("Number of reference points and provided array length must be the same.");

            TrackedPoint = trackedPositions[0];
            _displayPoint = null;

            // A null TrackedPoint is still appended when a timestamp exists; nothing is recorded
            // without a timestamp.
            if (TimeStampSeconds != null && _probeDataHistory != null)
                _probeDataHistory.AddPoint(TimeStampSeconds.Value, TrackedPoint);

            return 1;
        }

        /// <summary>
        /// Apart from the null check on movedPoints, the arguments are ignored and 1 is always
        /// returned.
        /// </summary>
        protected internal override int UpdateTrackerPoints(IList<Point3D?> movedPoints, IList<Point3D?> resetPoints,
            ICollection<int> clearIndexes)
        {
            if (movedPoints == null) throw new ArgumentNullException(nameof(movedPoints));

            return 1;
        }

        protected override void CommitLastUpdateImpl()
        {
            // nothing more to do
        }

        /// <summary>
        /// Always yields exactly one element, the display point, which may be null.
        /// </summary>
        public override IEnumerable<Point3D?> EnumerateRawPositions()
        {
            yield return GetDisplayPoint();
        }

        /// <summary>
        /// Never averaged, regardless of ignoreAveragingIfAny.
        /// </summary>
        public override ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveragingIfAny)
        {
            return new ComputedValue {IsAveraged = false, Value = GetCurrentPointValueInternal(valueType)};
        }

        /// <summary>
        /// For each spectrum value type configured on the reference probe, writes or overwrites an
        /// entry keyed by this probe's Id and the type; the stored value is null when no spectrum
        /// could be computed.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        public void CopySpectrumValues(IDictionary<ProbeValueId, (ProminentFrequencyInfo FrequencyInfo, Complex[] Amplitudes)?>
            spectrumValues)
        {
            foreach (var cType in ReferenceProbe.ComputedValueTypes
                .Where(t => t.IsSpectrumValue()))
            {
                var id = new ProbeValueId(Id, cType);
                // Only the three per-axis frequency types map to spectra; any other spectrum type
                // throws.
                spectrumValues[id] = cType switch
                {
                    ComputedValueType.FrequencyHzX => _cachedFrequencyX.Value,
                    ComputedValueType.FrequencyHzY => _cachedFrequencyY.Value,
                    ComputedValueType.FrequencyHzZ => _cachedFrequencyZ.Value,
                    _ => throw new NotSupportedException($"Value type {cType} not supported for spectrum.")
                };
            }
        }

        #region Internal computation members

        /// <summary>
        /// Central dispatch for all point value types; types not listed throw
        /// ArgumentOutOfRangeException naming this probe's Id.
        /// </summary>
        internal double? GetCurrentPointValueInternal(ComputedValueType valueType)
        {
            switch (valueType)
            {
                case ComputedValueType.PositionX:
                    return TrackedPoint?.X;
                case ComputedValueType.PositionY:
                    return TrackedPoint?.Y;
                case ComputedValueType.PositionZ:
                    return TrackedPoint?.Z;
                case ComputedValueType.PositionDeltaX:
                    return ComputeCurrentPositionDeltaX();
                case ComputedValueType.PositionDeltaY:
                    return ComputeCurrentPositionDeltaY();
                case ComputedValueType.PositionDeltaZ:
                    return ComputeCurrentPositionDeltaZ();
                // XY uses the planar distance, while XYZ uses the full 3D distance.
                case ComputedValueType.PositionDeltaXY:
                    return ComputeCurrentPositionDeltaXY();
                case ComputedValueType.PositionDeltaXYZ:
                    return ComputeCurrentPositionDelta();
                case ComputedValueType.PositionRho:
                    return ComputeCurrentPositionRho();
                case ComputedValueType.PositionDeltaRho:
                    return ComputeCurrentPositionDeltaRho();
                case ComputedValueType.PositionPhi:
                    return ComputeCurrentPositionPhi();
                case ComputedValueType.PositionDeltaPhi:
                    return ComputeCurrentPositionDeltaPhi();
                case ComputedValueType.Velocity:
                    return ComputeVelocity();
                case ComputedValueType.VelocityX:
                    return ComputeVelocityX();
                case ComputedValueType.VelocityY:
                    return ComputeVelocityY();
                case ComputedValueType.VelocityZ:
                    return ComputeVelocityZ();
                case ComputedValueType.Acceleration:
                    return ComputeAcceleration();
                case ComputedValueType.AccelerationX:
                    return ComputeAccelerationX();
                case ComputedValueType.AccelerationY:
                    return ComputeAccelerationY();
                case ComputedValueType.AccelerationZ:
                    return ComputeAccelerationZ();
                case ComputedValueType.FrequencyHz:
                    return _cachedFrequency.Value?.FreqHz;
                case ComputedValueType.FrequencyHzX:
                    return _cachedFrequencyX.Value?.Info.FreqHz;
                case ComputedValueType.FrequencyHzY:
                    return _cachedFrequencyY.Value?.Info.FreqHz;
                case ComputedValueType.FrequencyHzZ:
                    return _cachedFrequencyZ.Value?.Info.FreqHz;
                default:
                    throw new ArgumentOutOfRangeException(nameof(valueType), valueType,
                        "Output value type not supported for " + Id + " probe.");
            }
        }

        /// <summary>
        /// Signed component of TrackedPoint minus ReferencePoint; null when either point is null.
        /// </summary>
        private double? ComputeCurrentPositionDeltaX()
        {
            var deltaPosition = TrackedPoint - ReferencePoint;
            return deltaPosition?.X;
        }

        private double? ComputeCurrentPositionDeltaY()
        {
            var deltaPosition = TrackedPoint - ReferencePoint;
            return deltaPosition?.Y;
        }

        private double? ComputeCurrentPositionDeltaZ()
        {
            var deltaPosition = TrackedPoint - ReferencePoint;
            return deltaPosition?.Z;
        }

        /// <summary>
        /// Full Euclidean distance: reference (0,0,0) and tracked (3,4,12) give 13, while the XY
        /// variant gives 5.
        /// </summary>
        private double? ComputeCurrentPositionDelta()
        {
            if (ReferencePoint == null)
                return null;
            if (TrackedPoint == null)
                return null;
            return TrackedPoint.Value.DistanceTo(ReferencePoint.Value);
        }

        /// <summary>
        /// Ignores Z, so for the same points as above it returns sqrt(9+16) = 5.
        /// </summary>
        private double? ComputeCurrentPositionDeltaXY()
        {
            var deltaPosition = TrackedPoint - ReferencePoint;
            if (deltaPosition == null)
                return null;
            return Math.Sqrt(deltaPosition.Value.X * deltaPosition.Value.X + deltaPosition.Value.Y * deltaPosition.Value.Y);
        }

        /// <summary>
        /// Uses a 2D polar conversion on X and Y when the reference probe is not 3D, otherwise a
        /// cylindrical conversion of the full point.
        /// </summary>
        private double? ComputeCurrentPositionRho()
        {
            if (!ReferenceProbe.Is3D)
                return ComputeCurrentPositionRhoPolar();
            return ComputeCurrentPositionRhoCylindrical();
        }

        private double? ComputeCurrentPositionRhoPolar()
        {
            if (TrackedPoint == null)
                return null;
            // ToPoint2DNoZ drops Z before the polar conversion.
            var curr = PointPolar2D.FromCartesian(TrackedPoint.Value.ToPoint2DNoZ());
            return curr.R;
        }

        private double? ComputeCurrentPositionRhoCylindrical()
        {
            if (TrackedPoint == null)
                return null;
            var curr = PointCylindrical3D.FromCartesianPrivenex(TrackedPoint.Value);
            return curr.R;
        }

        private double? ComputeCurrentPositionDeltaRho()
        {
            if (!ReferenceProbe.Is3D)
                return ComputeCurrentPositionDeltaRhoPolar();
            return ComputeCurrentPositionDeltaRhoCylindrical();
        }

        private double? ComputeCurrentPositionDeltaRhoPolar()
        {
            if (ReferencePoint == null || TrackedPoint == null)
                return null;
            var polar0 = PointPolar2D.FromCartesian(ReferencePoint.Value.ToPoint2DNoZ());
            var polar1 = PointPolar2D.FromCartesian(TrackedPoint.Value.ToPoint2DNoZ());
            // Difference of radii, not distance moved: going from (1,0) to (0,1) gives 0.
            return polar1.R - polar0.R;
        }

        private double? ComputeCurrentPositionDeltaRhoCylindrical()
        {
            if (ReferencePoint == null || TrackedPoint == null)
                return null;
            var cyl0 = PointCylindrical3D.FromCartesianPrivenex(ReferencePoint.Value);
            var cyl1 = PointCylindrical3D.FromCartesianPrivenex(TrackedPoint.Value);
            return cyl1.R - cyl0.R;
        }

        private double? ComputeCurrentPositionPhi()
        {
            if (!ReferenceProbe.Is3D)
                return ComputeCurrentPositionPhiPolar();
            return ComputeCurrentPositionPhiCylindrical();
        }

        private double? ComputeCurrentPositionPhiPolar()
        {
            if (TrackedPoint == null)
                return null;
            var polar = PointPolar2D.FromCartesian(TrackedPoint.Value.ToPoint2DNoZ());
            // Angle is returned in degrees: pi/2 radians becomes 90.
            return polar.Phi * (180.0 / Math.PI);
        }

        private double? ComputeCurrentPositionPhiCylindrical()
        {
            if (TrackedPoint == null)
                return null;
            var cyl = PointCylindrical3D.FromCartesianPrivenex(TrackedPoint.Value);
            return cyl.Phi * (180.0 / Math.PI);
        }

        private double? ComputeCurrentPositionDeltaPhi()
        {
            if (!ReferenceProbe.Is3D)
                return ComputeCurrentPositionDeltaPhiPolar();
            return ComputeCurrentPositionDeltaPhiCylindrical();
        }

        private double? ComputeCurrentPositionDeltaPhiPolar()
        {
            if (ReferencePoint == null || TrackedPoint == null)
                return null;
            var polar0 = PointPolar2D.FromCartesian(ReferencePoint.Value.ToPoint2DNoZ());
            var polar1 = PointPolar2D.FromCartesian(TrackedPoint.Value.ToPoint2DNoZ());
            // The raw radian difference is passed through NormalizeAngleRadToPi before conversion
            // to degrees, so the result is not simply phi1 minus phi0.
            return MathUtilities.NormalizeAngleRadToPi(polar1.Phi - polar0.Phi) * (180.0 / Math.PI);
        }

        private double? ComputeCurrentPositionDeltaPhiCylindrical()
        {
            if (ReferencePoint == null || TrackedPoint == null)
                return null;
            var cyl0 = PointCylindrical3D.FromCartesianPrivenex(ReferencePoint.Value);
            var cyl1 = PointCylindrical3D.FromCartesianPrivenex(TrackedPoint.Value);
            return MathUtilities.NormalizeAngleRadToPi(cyl1.Phi - cyl0.Phi) * (180.0 / Math.PI);
        }

        /// <summary>
        /// Speed magnitude over the last step: moving from (0,0,0) to (3,4,0) in 0.5 s gives 5 /
        /// 0.5 = 10. Null when either point or either timestamp is null.
        /// </summary>
        private double? ComputeVelocity()
        {
            if (_previous == null)
                return null;
            var delta = TrackedPoint - _previous.TrackedPoint;
            // Abs makes the result independent of timestamp order, so dt is never negative.
            var dt = (NullableMath.Abs(TimeStampSeconds - _previous.TimeStampSeconds));
            return delta?.Length / dt;
        }

        private double? ComputeVelocityX()
        {
            if (_previous == null)
                return null;
            // Signed component, unlike ComputeVelocity, which returns a non-negative magnitude.
            var velX = (TrackedPoint - _previous.TrackedPoint)?.X;
            var dt = NullableMath.Abs(TimeStampSeconds - _previous.TimeStampSeconds);
            return velX / dt;
        }

        private double? ComputeVelocityY()
        {
            if (_previous == null)
                return null;
            var velY = (TrackedPoint - _previous.TrackedPoint)?.Y;
            var dt = NullableMath.Abs(TimeStampSeconds - _previous.TimeStampSeconds);
            return velY / dt;
        }

        private double? ComputeVelocityZ()
        {
            if (_previous == null)
                return null;
            var velZ = (TrackedPoint - _previous.TrackedPoint)?.Z;
            var dt = NullableMath.Abs(TimeStampSeconds - _previous.TimeStampSeconds);
            return velZ / dt;
        }

        /// <summary>
        /// All three components must exist; one null component nulls the whole vector.
        /// </summary>
        private Point3D? ComputeVelocities()
        {
            var velX = ComputeVelocityX();
            var velY = ComputeVelocityY();
            var velZ = ComputeVelocityZ();
            if (velX == null || velY == null || velZ == null)
                return null;
            return new Point3D(velX.Value, velY.Value, velZ.Value);
        }

        /// <summary>
        /// Change in speed magnitude over the latest interval: speeds 10 and 6 with dt 0.5 s give
        /// 8. Needs two earlier samples, because the previous probe's velocity is null without its
        /// own previous.
        /// </summary>
        private double? ComputeAcceleration()
        {
            if (_previous == null)
                return null;
            var accel = ComputeVelocity() - _previous.ComputeVelocity();
            // Divides by the latest interval only, not by the earlier one used for the previous
            // velocity.
            var dt = NullableMath.Abs(TimeStampSeconds - _previous.TimeStampSeconds);
            return accel / dt;
        }

        private double? ComputeAccelerationX()
        {
            if (_previous == null)
                return null;
            // Signed per-axis velocities, so a reversal of direction shows as a large change.
            var accelX = ComputeVelocityX() - _previous.ComputeVelocityX();
            var dt = NullableMath.Abs(TimeStampSeconds - _previous.TimeStampSeconds);
            return accelX / dt;
        }

        private double? ComputeAccelerationY()
        {
            if (_previous == null)
                return null;
            var accelY = ComputeVelocityY() - _previous.ComputeVelocityY();
            var dt = NullableMath.Abs(TimeStampSeconds - _previous.TimeStampSeconds);
            return accelY / dt;
        }

        private double? ComputeAccelerationZ()
        {
            if (_previous == null)
                return null;
            var accelZ = ComputeVelocityZ() - _previous.ComputeVelocityZ();
            var dt = NullableMath.Abs(TimeStampSeconds - _previous.TimeStampSeconds);
            return accelZ / dt;
        }

        /// <summary>
        /// Same all-or-nothing rule as ComputeVelocities.
        /// </summary>
        private Point3D? ComputeAccelerations()
        {
            var accelX = ComputeAccelerationX();
            var accelY = ComputeAccelerationY();
            var accelZ = ComputeAccelerationZ();
            if (accelX == null || accelY == null || accelZ == null)
                return null;
            return new Point3D(accelX.Value, accelY.Value, accelZ.Value);
        }

        /// <summary>
        /// Null without a timestamp or history; otherwise the history object decides which samples
        /// belong to the current timestamp.
        /// </summary>
        private IntegerRange? GetHistoryRange()
        {
            if (TimeStampSeconds == null || _probeDataHistory == null)
                return null;
            return _probeDataHistory.GetRange(TimeStampSeconds.Value);
        }

        /// <summary>
        /// Reads the cached range, asks the history for a spectrum of the selected coordinate and
        /// finds its most prominent frequency; returns both for CopySpectrumValues.
        /// </summary>
        private (ProminentFrequencyInfo Info, Complex[] Spectrum)? ComputeFrequency(
            Func<Point3D, Complex> selector)
        {
            var historyRange = _cachedHistoryRange.Value;
            if (historyRange == null || _probeDataHistory == null)
                return null;
            // When WindowSizeSamples is not set, the whole range length is used as the window
            // size.
            var (rangeP, spectrum) = _probeDataHistory.GetHistory(historyRange.Value,
                _referencePointProbe.VibrographyOptions.WindowSizeSamples ?? historyRange.Value.Length,
                selector);
            // At least DcBinSkipCount + 1 bins are needed: with a skip count of 2 a spectrum of 2
            // bins returns null.
            if (spectrum.Length < _referencePointProbe.VibrographyOptions.DcBinSkipCount + 1)
                return null;
            // The absolute span of the range returned by GetHistory is passed along with the
            // spectrum and skip count.
            var bestInfo = ProminentFrequencyFinder.FindFrequencyReal(Math.Abs(rangeP.Span), spectrum,
                _referencePointProbe.VibrographyOptions.DcBinSkipCount);
            return (bestInfo, spectrum);
        }

        /// <summary>
        /// Picks whichever axis has the largest amplitude; null when any axis is missing or
        /// MaxIndexBy returns a negative index.
        /// </summary>
        private ProminentFrequencyInfo? GetMostProminentFrequency()
        {
            var freqX = _cachedFrequencyX.Value?.Info;
            var freqY = _cachedFrequencyY.Value?.Info;
            var freqZ = _cachedFrequencyZ.Value?.Info;
            // Return XYZ frequency only if all exists
            if (freqX == null || freqY == null || freqZ == null)
                return null;
            if (new[] {freqX, freqY, freqZ}.MaxIndexBy(f => f.Amplitude, out var mostAmplified) < 0)
                return null;
            return mostAmplified;
        }

        #endregion
    }
}
