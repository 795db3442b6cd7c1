/*
 * Holds one frame of a probe made of two tracked points, and derives measurements of the line
 * between them relative to a reference line probe. UpdatePositionsImpl supplies the positions: it
 * stores the tracked line and clears the display line, while the length is computed lazily through
 * a cache that ResetCachedProperties clears. Scalar requests from GetCurrentValue and from most
 * script-interface members go through GetCurrentLineValueInternal, which picks a computation by
 * value type; the vector members combine the per-axis methods directly. Velocity and acceleration
 * compare this frame with the frame linked through Previous, so they need one or two earlier
 * frames respectively.
 */
namespace Privenex.Domain.Probes
{
    using System;
    using System.Collections.Generic;
    using Domain.Computation.MotionRemoval;
    using Domain.Methods.Values;
    using Domain.Probes.ComputedReference;
    using Domain.Probes.Services;
    using Domain.Scripts.Probes;
    using GalriNor.Types.Geometry;
    using GalriNor.Types.Geometry.Lines;
    using GalriNor.Types.Geometry.Transforms;
    using GalriNor.Types.Utilities;
    using Utils.Common;

    /// <summary>
    /// Probe defined by two tracked points which represent a line in each frame.
    /// </summary>
    internal class TrackedLineProbe : TrackedProbe, IComputedLineProbe, IScriptLineProbe
    {
        /// <summary>
        /// Lazily computed length of TrackedLine, filled by ComputeCurrentLength on the first read
        /// of Value and kept until ResetCachedProperties runs. Length, DeltaLength, both strains
        /// and the length velocity all read it, so a stale cache makes all of them stale together.
        /// </summary>
        private readonly CachedValue<double?> _cachedLength;

        /// <summary>
        /// Reference probe this frame is measured against; it supplies ReferenceLine and
        /// AdjustedL0, and CreateNewInstance passes this same object to new instances, so it is
        /// shared rather than duplicated.
        /// </summary>
        protected ComputedLineProbe ReferenceLineProbe { get; }

        public TrackedLineProbe(ComputedLineProbe probe)
            : base(probe)
        {
            this.ReferenceLineProbe = probe ?? throw new ArgumentNullException(nameof(probe));
            // Only a delegate to the virtual ComputeCurrentLength is stored here and nothing is
            // computed during construction, so a derived override first runs on a Value read,
            // after the derived constructor has finished.
            this._cachedLength = new CachedValue<double?>(this.ComputeCurrentLength);
        }

        /// <summary>
        /// Comes from the reference probe, not from this frame; the axis, polar and angle deltas
        /// subtract its extents from the tracked ones and return null while it is unset.
        /// </summary>
        public Line3D? ReferenceLine => this.ReferenceLineProbe.ReferenceLine;
        /// <summary>
        /// Set only by UpdatePositionsImpl and by deep cloning.
        /// </summary>
        public Line3D? TrackedLine { get; private set; }

        /// <summary>
        /// Motion-removed form of TrackedLine, cleared whenever new positions arrive so that
        /// GetDisplayLine rebuilds it from the new line.
        /// </summary>
        private Line3D? _displayLine;

        /// <summary>
        /// Stabilized line--if MotionRemover exists for this probe, otherwise just line. It is computed only when it is asked for, cached.
        /// </summary>
        public Line3D? GetDisplayLine()
        {
            // The cache is filled only when a MotionRemover exists; without one, TrackedLine is
            // returned directly and nothing is stored. If the rebuilt line comes out null, the
            // null check lets the next call try again.
            if (this.MotionRemover != null && this._displayLine == null)
            {
                // Each endpoint is passed through InverseTransform separately and the two results
                // are rejoined into a line.
                var displayPt0 = this.MotionRemover.InverseTransform(this.TrackedLine?.Pt0);
                var displayPt1 = this.MotionRemover.InverseTransform(this.TrackedLine?.Pt1);
                this._displayLine = NullablePointsToLine(displayPt0, displayPt1);
            }

            return this._displayLine ?? this.TrackedLine;
        }

        /// <summary>
        /// Explicit interface members forward to the same value-type dispatch as GetCurrentValue,
        /// so script results match computed values; they are reachable only through an
        /// IScriptLineProbe reference.
        /// </summary>
        double? IScriptLineProbe.DeltaLength => this.GetCurrentLineValueInternal(ComputedValueType.DeltaLength);
        double? IScriptLineProbe.StrainPercent => this.GetCurrentLineValueInternal(ComputedValueType.StrainPercent);
        double? IScriptLineProbe.TrueStrainPercent => this.GetCurrentLineValueInternal(ComputedValueType.TrueStrainPercent);
        double? IScriptLineProbe.VelocityLength => this.GetCurrentLineValueInternal(ComputedValueType.VelocityLength);
        double? IScriptLineProbe.AccelerationLength => this.GetCurrentLineValueInternal(ComputedValueType.AccelerationLength);

        double? IScriptLineProbe.CcwAngleDegreesXY =>
            this.GetCurrentLineValueInternal(ComputedValueType.CcwAngleDegreesXY);
        double? IScriptLineProbe.CcwAngleDegreesXZ =>
            this.GetCurrentLineValueInternal(ComputedValueType.CcwAngleDegreesXZ);
        double? IScriptLineProbe.CcwAngleDegreesYZ =>
            this.GetCurrentLineValueInternal(ComputedValueType.CcwAngleDegreesYZ);
        double? IScriptLineProbe.DeltaCcwAngleDegreesXY =>
            this.GetCurrentLineValueInternal(ComputedValueType.DeltaCcwAngleDegreesXY);
        double? IScriptLineProbe.DeltaCcwAngleDegreesXZ =>
            this.GetCurrentLineValueInternal(ComputedValueType.DeltaCcwAngleDegreesXZ);

        double? IScriptLineProbe.DeltaCcwAngleDegreesYZ =>
            this.GetCurrentLineValueInternal(ComputedValueType.DeltaCcwAngleDegreesYZ);

        /// <summary>
        /// The vector members build a point from the three per-axis methods and give null if any
        /// single axis is null.
        /// </summary>
        Point3D? IScriptLineProbe.DeltaLengthXYZ => this.ComputeCurrentDeltaLengthXYZ();
        Point3D? IScriptLineProbe.VelocityLengthXYZ => this.ComputeVelocityLengthXYZ();
        /// <summary>
        /// Built from the per-axis acceleration methods, so it needs the same two earlier frames as
        /// AccelerationLength.
        /// </summary>
        Point3D? IScriptLineProbe.AccelerationXYZ => this.ComputeAccelerationLengthXYZ();

        double? IScriptLineProbe.DeltaLengthRho => this.GetCurrentLineValueInternal(ComputedValueType.DeltaLengthRho);
        double? IScriptLineProbe.DeltaLengthPhi => this.GetCurrentLineValueInternal(ComputedValueType.DeltaLengthPhi);


        /// <summary>
        /// Typed backing field for Previous, so velocity and acceleration can read the earlier
        /// frame's tracked line, cached length and velocity methods without casting.
        /// </summary>
        private TrackedLineProbe? _previous;
        /// <summary>
        /// Returns previous tracked point frame.
        /// </summary>
        public override TrackedProbe? Previous {
            get => this._previous;
            set {
                // Null is allowed, so the first frame can have no predecessor; any other probe
                // type is rejected here, before the cast below would throw InvalidCastException.
                if (value != null && !(value is TrackedLineProbe))
                {
                    throw new ArgumentException("TrackedLineProbe expected");
                }

                this._previous = (TrackedLineProbe?)value;
            }

        }

        /// <summary>
        /// DeepClones invoke this method when all object graph copied but before DEEP object with no parents.
        /// In that method new instances should clone deeper objects according to parents set earlier.
        /// At the end of this method newly created deep cloned object should be returned without any association with original object, so all new objects are copied.
        /// </summary>
        protected override void DeepCloneFields(TrackedProbe deepClone)
        {
            // Base fields are copied first; the cast expects an instance of this class and throws
            // InvalidCastException for anything else.
            base.DeepCloneFields(deepClone);
            var clone = (TrackedLineProbe)deepClone;
            // Line3D values are structs, so the clone gets its own copies of the tracked and
            // display lines and does not have to rebuild the display line.
            clone.TrackedLine = this.TrackedLine;
            clone._displayLine = this._displayLine;
            clone._cachedLength.SetValueIfCached(this._cachedLength);
        }

        protected override TrackedProbe CreateNewInstance()
        {
            // The new instance receives the same ReferenceLineProbe object, so all instances
            // created this way measure against one shared reference.
            return new TrackedLineProbe(this.ReferenceLineProbe);
        }

        protected internal override void ResetCachedProperties()
        {
            // Only the length cache is cleared here; the display line is cleared separately, in
            // UpdatePositionsImpl.
            this._cachedLength.Reset();
        }

        protected override int UpdatePositionsImpl(
            IReadOnlyList<Point3D?>? trackedPositions,
            bool areComputationalObjectsCreated,
            bool arePositionsImported)
        {
            if (trackedPositions == null)
            {
                throw new ArgumentNullException(nameof(trackedPositions));
            }

            // The caller must pass exactly as many positions as the reference probe reports.
            // Entries 0 and 1 are read below, so that count has to be at least two.
            if (this.ReferenceProbe.GetReferencePointCount(false) != trackedPositions.Count)
            {
                throw new ArgumentException("Number of reference points and provided array " +
                                            "length must be the same.");
            }

            // Entries 0 and 1 become the endpoints. Clearing _displayLine afterwards forces
            // GetDisplayLine to rebuild from the new line instead of returning the previous
            // frame's stabilized line.
            this.TrackedLine = NullablePointsToLine(trackedPositions[0], trackedPositions[1]);
            this._displayLine = null;
            return 2;
        }

        protected internal override int UpdateTrackerPoints(
            IList<Point3D?> movedPoints,
            IList<Point3D?>? resetPoints,
            ICollection<int>? clearIndexes)
        {
            // Only a null movedPoints is rejected; the tracked line is left as UpdatePositionsImpl
            // last stored it.
            if (movedPoints == null)
            {
                throw new ArgumentNullException(nameof(movedPoints));
            }

            return 2;
        }

        protected override void CommitLastUpdateImpl() { }

        public override IEnumerable<Point3D?> EnumerateRawPositions()
        {
            // Because this is an iterator, GetDisplayLine runs on the first MoveNext rather than
            // at the call; exactly two items are yielded, and both are null when there is no line.
            var displayLine = this.GetDisplayLine();
            yield return displayLine?.Pt0;
            yield return displayLine?.Pt1;
        }

        /// <summary>
        /// ignoreAveragingIfAny is not used: IsAveraged is always false, and Value comes straight
        /// from the dispatch below.
        /// </summary>
        public override ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveragingIfAny) => new ComputedValue()
        {
            IsAveraged = false,
            Value = this.GetCurrentLineValueInternal(valueType)
        };

        /// <summary>
        /// Single dispatch point for scalar line measurements; any value type not listed here
        /// throws ArgumentOutOfRangeException, with this probe's Id in the message.
        /// </summary>
        internal double? GetCurrentLineValueInternal(ComputedValueType valueType)
        {
            switch (valueType)
            {
                case ComputedValueType.Length:
                    // Length is the only value served straight from the cache; the other cases
                    // compute on each call.
                    return this._cachedLength.Value;
                case ComputedValueType.DeltaLength:
                    return this.ComputeCurrentDeltaLength();
                case ComputedValueType.DeltaLengthX:
                    return this.ComputeCurrentDeltaLengthX();
                case ComputedValueType.DeltaLengthY:
                    return this.ComputeCurrentDeltaLengthY();
                case ComputedValueType.DeltaLengthZ:
                    return this.ComputeCurrentDeltaLengthZ();
                case ComputedValueType.DeltaLengthRho:
                    return this.ComputeCurrentDeltaLengthRho();
                case ComputedValueType.DeltaLengthPhi:
                    return this.ComputeCurrentDeltaLengthPhi();
                case ComputedValueType.StrainPercent:
                    return this.ComputeCurrentStrainPercent();
                case ComputedValueType.TrueStrainPercent:
                    return this.ComputeCurrentTrueStrainPercent();
                case ComputedValueType.VelocityLength:
                    return this.ComputeVelocityLength();
                case ComputedValueType.VelocityLengthX:
                    return this.ComputeVelocityLengthX();
                case ComputedValueType.VelocityLengthY:
                    return this.ComputeVelocityLengthY();
                case ComputedValueType.VelocityLengthZ:
                    return this.ComputeVelocityLengthZ();
                case ComputedValueType.AccelerationLength:
                    return this.ComputeAccelerationLength();
                case ComputedValueType.AccelerationLengthX:
                    return this.ComputeAccelerationLengthX();
                case ComputedValueType.AccelerationLengthY:
                    return this.ComputeAccelerationLengthY();
                case ComputedValueType.AccelerationLengthZ:
                    return this.ComputeAccelerationLengthZ();
                case ComputedValueType.CcwAngleDegreesXY:
                    // The selector projects the line's 3D vector onto one coordinate plane before
                    // the angle is taken; XY keeps X and Y and drops Z.
                    return this.ComputeCurrentCcwAngleDegrees(v => new Vector2D(v.X, v.Y));
                case ComputedValueType.CcwAngleDegreesXZ:
                    return this.ComputeCurrentCcwAngleDegrees(v => new Vector2D(v.X, v.Z));
                case ComputedValueType.CcwAngleDegreesYZ:
                    return this.ComputeCurrentCcwAngleDegrees(v => new Vector2D(v.Y, v.Z));
                case ComputedValueType.DeltaCcwAngleDegreesXY:
                    return this.ComputeCurrentDeltaCcwAngleDegrees(v => new Vector2D(v.X, v.Y));
                case ComputedValueType.DeltaCcwAngleDegreesXZ:
                    return this.ComputeCurrentDeltaCcwAngleDegrees(v => new Vector2D(v.X, v.Z));
                case ComputedValueType.DeltaCcwAngleDegreesYZ:
                    return this.ComputeCurrentDeltaCcwAngleDegrees(v => new Vector2D(v.Y, v.Z));

                default:
                    throw new ArgumentOutOfRangeException(nameof(valueType), valueType,
                        "Output value type not supported for "
                        + this.Id
                        + " probe.");
            }
        }

        /// <summary>
        /// Factory for the length cache. Overriding it changes Length and every value built on it:
        /// DeltaLength, both strains, and length velocity and acceleration.
        /// </summary>
        protected virtual double? ComputeCurrentLength()
        {
            return this.TrackedLine?.Length;
        }

        /// <summary>
        /// The baseline comes from the reference probe's AdjustedL0 rather than from
        /// ReferenceLine's length. Example: AdjustedL0 50 and a current length of 55 give 5; if
        /// either value is missing, the result is null.
        /// </summary>
        private double? ComputeCurrentDeltaLength()
        {
            var currentL = this._cachedLength.Value;
            var referenceL = this.ReferenceLineProbe.AdjustedL0;

            if (!currentL.HasValue || !referenceL.HasValue)
            {
                return null;
            }

            return currentL.Value - referenceL.Value;
        }

        /// <summary>
        /// Compares absolute X extents, so the line's direction along X is ignored. Example:
        /// reference (0,0,0)-(3,4,0) and tracked (0,0,0)-(-5,4,0) give |−5| − |3| = 2. The Y and Z
        /// methods below follow the same pattern.
        /// </summary>
        private double? ComputeCurrentDeltaLengthX()
        {
            if (this.TrackedLine == null || this.ReferenceLine == null)
            {
                return null;
            }

            var trackedDeltaX = this.TrackedLine.Value.Pt1.X - this.TrackedLine.Value.Pt0.X;
            var referenceDeltaX = this.ReferenceLine.Value.Pt1.X - this.ReferenceLine.Value.Pt0.X;

            return Math.Abs(trackedDeltaX) - Math.Abs(referenceDeltaX);
        }

        private double? ComputeCurrentDeltaLengthY()
        {
            if (this.TrackedLine == null || this.ReferenceLine == null)
            {
                return null;
            }

            var trackedDeltaY = this.TrackedLine.Value.Pt1.Y - this.TrackedLine.Value.Pt0.Y;
            var referenceDeltaY = this.ReferenceLine.Value.Pt1.Y - this.ReferenceLine.Value.Pt0.Y;

            return Math.Abs(trackedDeltaY) - Math.Abs(referenceDeltaY);
        }

        private double? ComputeCurrentDeltaLengthZ()
        {
            if (this.TrackedLine == null || this.ReferenceLine == null)
            {
                return null;
            }

            var trackedDeltaZ = this.TrackedLine.Value.Pt1.Z - this.TrackedLine.Value.Pt0.Z;
            var referenceDeltaZ = this.ReferenceLine.Value.Pt1.Z - this.ReferenceLine.Value.Pt0.Z;

            return Math.Abs(trackedDeltaZ) - Math.Abs(referenceDeltaZ);
        }

        /// <summary>
        /// Null unless all three axis deltas exist, which requires both the tracked and the
        /// reference line to be set.
        /// </summary>
        private Point3D? ComputeCurrentDeltaLengthXYZ()
        {
            var deltaLengthX = this.ComputeCurrentDeltaLengthX();
            var deltaLengthY = this.ComputeCurrentDeltaLengthY();
            var deltaLengthZ = this.ComputeCurrentDeltaLengthZ();

            if (!deltaLengthX.HasValue || !deltaLengthY.HasValue || !deltaLengthZ.HasValue)
            {
                return null;
            }

            return new Point3D(deltaLengthX.Value, deltaLengthY.Value, deltaLengthZ.Value);
        }

        /// <summary>
        /// Is3D on the reference probe chooses between cylindrical coordinates of the full 3D
        /// points and polar coordinates of the points with Z dropped; the Phi delta below makes the
        /// same choice.
        /// </summary>
        private double? ComputeCurrentDeltaLengthRho()
        {
            return this.ReferenceProbe.Is3D
                ? this.ComputeCurrentDeltaLengthRhoCylindrical()
                : this.ComputeCurrentDeltaLengthRhoPolar();
        }

        /// <summary>
        /// Takes each endpoint's distance from the origin and compares the absolute radial spread
        /// of the tracked line with that of the reference. Example: reference endpoints at radii 10
        /// and 12 (spread 2) and tracked endpoints at 15 and 10 (spread 5) give 3.
        /// </summary>
        private double? ComputeCurrentDeltaLengthRhoPolar()
        {
            if (this.TrackedLine == null || this.ReferenceLine == null)
            {
                return null;
            }

            var r0 = PointPolar2D.FromCartesian(this.ReferenceLine.Value.Pt0.ToPoint2DNoZ());
            var r1 = PointPolar2D.FromCartesian(this.ReferenceLine.Value.Pt1.ToPoint2DNoZ());
            var c0 = PointPolar2D.FromCartesian(this.TrackedLine.Value.Pt0.ToPoint2DNoZ());
            var c1 = PointPolar2D.FromCartesian(this.TrackedLine.Value.Pt1.ToPoint2DNoZ());
            var trackedDelta = c1.R - c0.R;
            var referenceDelta = r1.R - r0.R;
            return Math.Abs(trackedDelta) - Math.Abs(referenceDelta);
        }

        /// <summary>
        /// Same comparison as the polar variant, using the R component that
        /// PointCylindrical3D.FromCartesianPrivenex gives for the full 3D endpoints.
        /// </summary>
        private double? ComputeCurrentDeltaLengthRhoCylindrical()
        {
            if (this.TrackedLine == null || this.ReferenceLine == null)
            {
                return null;
            }

            var r0 = PointCylindrical3D.FromCartesianPrivenex(this.ReferenceLine.Value.Pt0);
            var r1 = PointCylindrical3D.FromCartesianPrivenex(this.ReferenceLine.Value.Pt1);
            var c0 = PointCylindrical3D.FromCartesianPrivenex(this.TrackedLine.Value.Pt0);
            var c1 = PointCylindrical3D.FromCartesianPrivenex(this.TrackedLine.Value.Pt1);
            var trackedDelta = c1.R - c0.R;
            var referenceDelta = r1.R - r0.R;
            return Math.Abs(trackedDelta) - Math.Abs(referenceDelta);
        }

        private double? ComputeCurrentDeltaLengthPhi()
        {
            return this.ReferenceProbe.Is3D
                ? this.ComputeCurrentDeltaLengthPhiCylindrical()
                : this.ComputeCurrentDeltaLengthPhiPolar();
        }

        /// <summary>
        /// Takes the Phi difference between each line's two endpoints, subtracts the reference
        /// difference from the tracked one, wraps the result and converts it to degrees. Example: a
        /// reference span of 0.2 rad and a tracked span of 0.5 rad give 0.3 rad, about 17.19°.
        /// </summary>
        private double? ComputeCurrentDeltaLengthPhiPolar()
        {
            if (this.TrackedLine == null || this.ReferenceLine == null)
            {
                return null;
            }

            var r0 = PointPolar2D.FromCartesian(this.ReferenceLine.Value.Pt0.ToPoint2DNoZ());
            var r1 = PointPolar2D.FromCartesian(this.ReferenceLine.Value.Pt1.ToPoint2DNoZ());
            var c0 = PointPolar2D.FromCartesian(this.TrackedLine.Value.Pt0.ToPoint2DNoZ());
            var c1 = PointPolar2D.FromCartesian(this.TrackedLine.Value.Pt1.ToPoint2DNoZ());
            var trackedDelta = c1.Phi - c0.Phi;
            var referenceDelta = r1.Phi - r0.Phi;
            return MathUtilities.NormalizeAngleRadToPi(trackedDelta - referenceDelta) * (180 / Math.PI);
        }

        /// <summary>
        /// Cylindrical counterpart of the polar Phi delta, with the same wrapping and degree
        /// conversion.
        /// </summary>
        private double? ComputeCurrentDeltaLengthPhiCylindrical()
        {
            if (this.TrackedLine == null || this.ReferenceLine == null)
            {
                return null;
            }

            var r0 = PointCylindrical3D.FromCartesianPrivenex(this.ReferenceLine.Value.Pt0);
            var r1 = PointCylindrical3D.FromCartesianPrivenex(this.ReferenceLine.Value.Pt1);
            var c0 = PointCylindrical3D.FromCartesianPrivenex(this.TrackedLine.Value.Pt0);
            var c1 = PointCylindrical3D.FromCartesianPrivenex(this.TrackedLine.Value.Pt1);
            var trackedDelta = c1.Phi - c0.Phi;
            var referenceDelta = r1.Phi - r0.Phi;
            return MathUtilities.NormalizeAngleRadToPi(trackedDelta - referenceDelta) * (180 / Math.PI);
        }

        /// <summary>
        /// Both strains use AdjustedL0 as the reference length and the cached current length as the
        /// tracked length.
        /// </summary>
        private double? ComputeCurrentStrainPercent()
        {
            return ComputeStrainPercent(this.ReferenceLineProbe.AdjustedL0, this._cachedLength.Value);
        }

        private double? ComputeCurrentTrueStrainPercent()
        {
            return ComputeTrueStrainPercent(this.ReferenceLineProbe.AdjustedL0, this._cachedLength.Value);
        }

        /// <summary>
        /// Absolute direction of the tracked line in the chosen plane. No reference line is needed,
        /// so this can have a value while the delta angles are null.
        /// </summary>
        private double? ComputeCurrentCcwAngleDegrees(Func<Vector3D, Vector2D> toVec2D)
        {
            if (this.TrackedLine == null)
            {
                return null;
            }

            return ComputeCurrentCcwAngleDegrees(this.TrackedLine.Value, toVec2D);
        }

        private double? ComputeCurrentDeltaCcwAngleDegrees(Func<Vector3D, Vector2D> toVec2D)
        {
            if (this.TrackedLine == null || this.ReferenceLine == null)
            {
                return null;
            }

            // Example: a reference at 170° and a tracked line at −170° differ by −340°, which
            // wraps to 20°.
            var reference = ComputeCurrentCcwAngleDegrees(this.ReferenceLine.Value, toVec2D);
            var tracked = ComputeCurrentCcwAngleDegrees(this.TrackedLine.Value, toVec2D);
            // Like the polar and cylindrical Phi differences, this subtraction is wrapped, so a
            // result stays within ±180° when one of the angles crosses the seam of GetAngleRad's
            // range.
            return MathUtilities.RadToDeg(MathUtilities.NormalizeAngleRadToPi((tracked - reference) * (Math.PI / 180)));
        }

        /// <summary>
        /// Takes the angle of the projected line vector from GetAngleRad and converts it to
        /// degrees; the absolute and the delta angle methods above both use this.
        /// </summary>
        private static double ComputeCurrentCcwAngleDegrees(Line3D line, Func<Vector3D, Vector2D> toVec2D)
        {
            var vec3D = line.GetVector();
            var vec2D = toVec2D(vec3D);
            return MathUtilities.RadToDeg(vec2D.GetAngleRad());
        }

        /// <summary>
        /// elongation = l / L
        /// </summary>
        protected internal static double? ComputeStrainPercent(
            double? referenceLength,
            double? trackedLength)
        {
            // Null for a missing length or a zero reference length, so there is no division by
            // zero. The result is relative change in percent: reference 50 and tracked 55 give
            // (1.1 − 1) × 100 = 10.
            if (!referenceLength.HasValue || !trackedLength.HasValue || referenceLength == 0)
            {
                return null;
            }

            return (trackedLength / referenceLength - 1) * 100;
        }

        /// <summary>
        /// Line overload that passes each line's Length, so a missing line arrives as a null length
        /// and gives null.
        /// </summary>
        protected internal static double? ComputeStrainPercent(
            Line3D? referenceLine,
            Line3D? trackedLine) => ComputeStrainPercent(referenceLine?.Length, trackedLine?.Length);

        protected internal static double? ComputeTrueStrainPercent(
            double? referenceLength,
            double? trackedLength)
        {
            // Same guards as engineering strain; the result is the natural logarithm of the length
            // ratio in percent, so 50 to 55 gives ln(1.1) × 100 ≈ 9.53. A zero tracked length
            // gives negative infinity from Math.Log.
            if (!referenceLength.HasValue || !trackedLength.HasValue || referenceLength == 0)
            {
                return null;
            }

            return Math.Log(trackedLength.Value / referenceLength.Value) * 100;
        }

        /// <summary>
        /// Change of the cached length since the previous frame, divided by the absolute time gap
        /// so that the divisor is never negative. Nullable arithmetic gives null when either length
        /// or the gap is null, and equal time stamps give infinity or NaN rather than null.
        /// </summary>
        private double? ComputeVelocityLength()
        {
            if (this._previous == null)
            {
                return null;
            }

            // Reading _previous._cachedLength.Value may compute and cache the previous frame's
            // length at this point.
            var currentDeltaLength = this._cachedLength.Value - this._previous._cachedLength.Value;
            var currentTimeStampDeltaLength = NullableMath.Abs(this.TimeStampSeconds - this._previous.TimeStampSeconds);

            return currentDeltaLength / currentTimeStampDeltaLength;
        }

        /// <summary>
        /// Change of the line vector's X component between frames, per second of elapsed time; both
        /// frames need a tracked line. Example: X components 4 and 6, 0.5 s apart, give 4. Y and Z
        /// follow the same pattern.
        /// </summary>
        private double? ComputeVelocityLengthX()
        {
            if (this.TrackedLine == null || this._previous?.TrackedLine == null)
            {
                return null;
            }

            var currentDeltaLength = this.TrackedLine.Value.GetVector().X - this._previous.TrackedLine.Value.GetVector().X;
            var currentTimeStampDeltaLength = NullableMath.Abs(this.TimeStampSeconds - this._previous.TimeStampSeconds);

            return currentDeltaLength / currentTimeStampDeltaLength;
        }

        private double? ComputeVelocityLengthY()
        {
            if (this.TrackedLine == null || this._previous?.TrackedLine == null)
            {
                return null;
            }

            var currentDeltaLength = this.TrackedLine.Value.GetVector().Y - this._previous.TrackedLine.Value.GetVector().Y;
            var currentTimeStampDeltaLength = NullableMath.Abs(this.TimeStampSeconds - this._previous.TimeStampSeconds);

            return currentDeltaLength / currentTimeStampDeltaLength;
        }

        private double? ComputeVelocityLengthZ()
        {
            if (this.TrackedLine == null || this._previous?.TrackedLine == null)
            {
                return null;
            }

            var currentDeltaLength = this.TrackedLine.Value.GetVector().Z - this._previous.TrackedLine.Value.GetVector().Z;
            var currentTimeStampDeltaLength = NullableMath.Abs(this.TimeStampSeconds - this._previous.TimeStampSeconds);

            return currentDeltaLength / currentTimeStampDeltaLength;
        }

        /// <summary>
        /// Null unless all three axis velocities exist.
        /// </summary>
        private Point3D? ComputeVelocityLengthXYZ()
        {
            var velX = this.ComputeVelocityLengthX();
            var velY = this.ComputeVelocityLengthY();
            var velZ = this.ComputeVelocityLengthZ();

            return velX == null || velY == null || velZ == null
                ? null
                : new Point3D(velX.Value, velY.Value, velZ.Value);
        }

        /// <summary>
        /// Difference between this frame's length velocity and the previous frame's, over the same
        /// absolute time gap. The previous velocity needs its own predecessor, so three linked
        /// frames are required. Example: lengths 10, 12 and 15 at 0, 1 and 2 s give velocities 2
        /// and 3, and so an acceleration of 1.
        /// </summary>
        private double? ComputeAccelerationLength()
        {
            if (this._previous == null)
            {
                return null;
            }
            var currentHarmMean = this.ComputeVelocityLength();
            var prevHarmMean = this._previous.ComputeVelocityLength();
            var currentDeltaHarmMean = currentHarmMean - prevHarmMean;
            var currentTimeStampDeltaTime = NullableMath.Abs(this.TimeStampSeconds - this._previous.TimeStampSeconds);

            return
                currentDeltaHarmMean / currentTimeStampDeltaTime;
        }

        /// <summary>
        /// Uses the X velocities of this frame and the previous one; a null velocity on either side
        /// makes the result null. The Y and Z methods below are the same for their axes.
        /// </summary>
        private double? ComputeAccelerationLengthX()
        {
            if (this._previous == null)
            {
                return null;
            }
            var currentHarmMean = this.ComputeVelocityLengthX();
            var prevHarmMean = this._previous.ComputeVelocityLengthX();
            var currentDeltaHarmMean = currentHarmMean - prevHarmMean;
            var currentTimeStampDeltaTime = NullableMath.Abs(this.TimeStampSeconds - this._previous.TimeStampSeconds);

            return
                currentDeltaHarmMean / currentTimeStampDeltaTime;
        }

        private double? ComputeAccelerationLengthY()
        {
            if (this._previous == null)
            {
                return null;
            }
            var currentHarmMean = this.ComputeVelocityLengthY();
            var prevHarmMean = this._previous.ComputeVelocityLengthY();
            var currentDeltaHarmMean = currentHarmMean - prevHarmMean;
            var currentTimeStampDeltaTime = NullableMath.Abs(this.TimeStampSeconds - this._previous.TimeStampSeconds);

            return
                currentDeltaHarmMean / currentTimeStampDeltaTime;
        }

        private double? ComputeAccelerationLengthZ()
        {
            if (this._previous == null)
            {
                return null;
            }
            var currentHarmMean = this.ComputeVelocityLengthZ();
            var prevHarmMean = this._previous.ComputeVelocityLengthZ();
            var currentDeltaHarmMean = currentHarmMean - prevHarmMean;
            var currentTimeStampDeltaTime = NullableMath.Abs(this.TimeStampSeconds - this._previous.TimeStampSeconds);

            return
                currentDeltaHarmMean / currentTimeStampDeltaTime;
        }

        /// <summary>
        /// Combines the three per-axis accelerations into one point; any null component makes the
        /// whole result null.
        /// </summary>
        private Point3D? ComputeAccelerationLengthXYZ()
        {
            var velX = this.ComputeAccelerationLengthX();
            var velY = this.ComputeAccelerationLengthY();
            var velZ = this.ComputeAccelerationLengthZ();

            return velX == null || velY == null || velZ == null
                ? null
                : new Point3D(velX.Value, velY.Value, velZ.Value);
        }
    }
}
