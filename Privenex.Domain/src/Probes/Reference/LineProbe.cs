/*
 * Defines a two-point line probe whose reference segment and its nominal length L0 must stay equal
 * within 0.001. Every operation that moves the segment either recomputes L0 from the new segment
 * or sets both together and then checks that they match. The constructor and the deserialization
 * callback both run PostInitialize, which fills gaps in the state: a zero L0 is taken from the
 * segment, and missing detection options come from the legacy "MarkerDetection" member or from AI
 * defaults. License checks on load decide whether strain value types are offered, and they replace
 * AI detection options when AI is not licensed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference.Common;
using GalriNor.Calibration.Common;
using GalriNor.Tracking.Options;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using MoreLinq;
using Sentinel.Licensing;
using Utils.Logger;
using ValueConverters = Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Probes.Reference
{
    /// <summary>
    /// The KnownType attributes let the data contract serializer restore the interface-typed
    /// ProbeDetectionOptions as either of these concrete classes.
    /// </summary>
    [KnownType(typeof(CirclePairDetectionOptions))]
    [KnownType(typeof(SpecimenAiDetectionOptions))]
    [DataContract(Name = "LineProbe", Namespace = "")]
    public class LineProbe : Probe, IReadOnlyLineLikeProbe, ILengthSettable, IApiSettable, ITotalLengthSettable, IReferenceLineSettable, ILineDetectable
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(LineProbe));
        /// <summary>
        /// Old saved data only. PostInitialize moves this value into ProbeDetectionOptions and then
        /// clears it, and EmitDefaultValue = false keeps the cleared value out of later saves.
        /// </summary>
        [DataMember(Name = "MarkerDetection", Order = 12, EmitDefaultValue = false)]
        private CirclePairDetectionOptions _markerDetectionLegacy;
        
        public override ProbeType Type => ProbeType.LineProbe;
        public override bool IsBackwardsComputationSupported => true;
        public override int ReferencePointCount => 2;

        [DataMember(Name = "L0", Order = 10)]
        public decimal L0 { get; private set; }

        [DataMember(Name = "ReferenceLine", Order = 11, IsRequired = true)]
        public Line3D ReferenceLine { get; private set; }

        Line3D ILineDetectable.DetectionGuidingLine => ReferenceLine;

        Point3D IApiSettable.MainPoint => ReferenceLine.Pt0;

        [DataMember(Name = "TotalLengthOffset", Order = 13)]
        public decimal TotalLengthOffset { get; set; }

        [DataMember(Name = "ProbeDetectionOptions", Order = 14)]
        public IProbeDetectionOptions ProbeDetectionOptions { get; set; }

        public const bool LineDerivativesComputed = true;

        public static IReadOnlyCollection<ComputedValueType> LineValueTypes(bool includeStrains, bool include3D, bool includeDerivatives)
        {
            // Each pair couples a value type with its inclusion flag. The OrderBy on the enum's
            // integer value makes the result order independent of the order of this array. For
            // example, with includeStrains false and include3D false, only the eight unconditional
            // types and any derivative types remain.
            var values = new[]
            {
                (ComputedValueType.StrainPercent, includeStrains),
                (ComputedValueType.TrueStrainPercent, includeStrains),
                (ComputedValueType.Length, true),
                (ComputedValueType.DeltaLength, true),
                (ComputedValueType.DeltaLengthX, true),
                (ComputedValueType.DeltaLengthY, true),
                (ComputedValueType.DeltaLengthRho, true),
                (ComputedValueType.DeltaLengthPhi, true),
                (ComputedValueType.CcwAngleDegreesXY, true),
                (ComputedValueType.DeltaCcwAngleDegreesXY, true),
                (ComputedValueType.VelocityLengthX, includeDerivatives),
                (ComputedValueType.VelocityLengthY, includeDerivatives),
                (ComputedValueType.VelocityLength, includeDerivatives),
                (ComputedValueType.AccelerationLengthX, includeDerivatives),
                (ComputedValueType.AccelerationLengthY, includeDerivatives),
                (ComputedValueType.AccelerationLength, includeDerivatives),
                (ComputedValueType.DeltaLengthZ, include3D),
                (ComputedValueType.CcwAngleDegreesXZ, include3D),
                (ComputedValueType.CcwAngleDegreesYZ, include3D),
                (ComputedValueType.DeltaCcwAngleDegreesXZ, include3D),
                (ComputedValueType.DeltaCcwAngleDegreesYZ, include3D),
                (ComputedValueType.VelocityLengthZ, include3D && includeDerivatives),
                (ComputedValueType.AccelerationLengthZ, include3D && includeDerivatives),
            }
                .Where(o => o.Item2)
                .Select(o => o.Item1)
                .OrderBy(o => (int)o)
                .ToList();
            return values;
        }

        /// <summary>
        /// Returns false for every value type; the argument is not examined.
        /// </summary>
        public static bool CanLineValueTypeBeAveraged(ComputedValueType c) => false;

        internal override bool DerivativesComputed => LineDerivativesComputed;

        public override IReadOnlyCollection<ComputedValueType> SupportedValueTypes => LineValueTypes(StrainValuesSupported, Is3D, DerivativesComputed);

        /// <summary>
        /// Starts true; CheckLicenseOnLoaded turns it off when the no-strain feature is licensed,
        /// and that removes strain types from SupportedValueTypes.
        /// </summary>
        internal bool StrainValuesSupported { get; private protected set; } = true;

        public LineProbe(string id, bool is3D, string lengthUnitName, decimal l0, Line3D referenceLine)
            : base(id, is3D, lengthUnitName)
        {
            // Validation order matters: PostInitialize would treat a zero L0 as "estimate from
            // line", so zero or negative values are rejected here first.
            if (l0 <= 0) throw new ArgumentOutOfRangeException("L0", "L0 must be positive.");
            if (referenceLine.Length <= 0) throw new ArgumentOutOfRangeException(nameof(referenceLine), "Line length must be positive.");
            L0 = l0;
            ReferenceLine = referenceLine;
            
            // At construction L0 is already non-zero, so PostInitialize only installs default
            // detection options here.
            PostInitialize();

            // For example, l0 = 10 with a segment of 10.0005 passes, but a segment of 10.002
            // throws InvalidOperationException.
            CheckL0();
        }

        public override bool CheckLicenseOnLoaded(ILicenseManager licenseManager)
        {
            // The feature is a prohibition, so its presence disables strain values.
            StrainValuesSupported = !licenseManager.IsFeatureAvailable(Feature.BasicLine_NoStrain);
            var isAvailable = licenseManager.IsFeatureAvailable(Feature.LineProbeCanBeLoadedOrSaved);
            if (!isAvailable)
            {
                Log.Warn($"Line probe [{Id}] cannot be used with current license.");
            }
            // The load fails when strain types are already configured and strain is not licensed.
            // A probe with no strain types passes regardless.
            var strainValuesAvailableForComputation = !ComputedValueTypes.Any(item => item.IsStrainValue()) || StrainValuesSupported;
            if (!strainValuesAvailableForComputation)
            {
                Log.Warn($"Line probe [{Id}] contains strain computed value(s), but strain feature is not included in current license.");
            }
            // Unlicensed AI detection is replaced with circle-pair defaults without affecting the
            // returned result.
            if (!licenseManager.IsFeatureAvailable(Feature.LicensedAI) && ProbeDetectionOptions is SpecimenAiDetectionOptions)
            {
                ProbeDetectionOptions = CirclePairDetectionOptions.CreateWithDefaults();
            }
            return isAvailable && strainValuesAvailableForComputation;
        }

        private double EstimateL0() => ReferenceLine.Length;

        private void CheckL0() => CheckL0ForLine(L0, EstimateL0());

        private static void CheckL0ForLine(decimal l0, double estimatedL0Length)
        {
            // The decimal L0 is compared as a double against the geometric length, with an
            // absolute tolerance of 0.001 in length units.
            var diff = Math.Abs((double)l0 - estimatedL0Length);
            if (diff > 0.001)
            {
                throw new InvalidOperationException($"Specified L0 of {l0} is not equal to base line length of {estimatedL0Length}.");
            }
        }

        private void PostInitialize()
        {
            // A zero L0 only arises from deserialized data that lacked the L0 member; the
            // constructor rejects it.
            if (L0 == 0)
            {
                L0 = (decimal)EstimateL0();
            }
            if (ProbeDetectionOptions == null)
            {
                // The legacy marker options win when present. Otherwise AI defaults are used.
                ProbeDetectionOptions = _markerDetectionLegacy ?? (IProbeDetectionOptions)SpecimenAiDetectionOptions.CreateWithDefaults();
                _markerDetectionLegacy = null;
            }
        }
        
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // The data contract serializer skips constructors and field initializers, so the
            // property default is restored here before the data members are read.
            StrainValuesSupported = true;   //[deserializace LineProbe]
        }

        
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            PostInitialize();
        }
        
        protected override bool TryUpdateProbeInternal(ProbeParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            // The cast throws InvalidCastException if the caller passes another parameters type.
            var p = (LineProbeParameters)parameters;
            if (p.UpdateOnlyPositionKeepL0)
            {
                // Keeping L0 means the parameters first rescale the requested moved line to the
                // current L0. Validation therefore runs on the adjusted values, not on the raw
                // ones.
                p.AdjustForL0(L0, ReferenceLine);
                if (!p.IsValid())
                {
                    return false;
                }
                ReferenceLine = p.MovedReferenceLine;
            }
            else
            {
                if (!p.IsValid())
                {
                    return false;
                }
                L0 = p.L0;
                ReferenceLine = p.MovedReferenceLine;
            }
            // Both branches end here, so a moved line whose length differs from L0 by more than
            // 0.001 throws instead of returning false.
            CheckL0();
            return true;
        }

        protected override Line2D? GetMajorDirectionLine() => ReferenceLine.ToLine2D();

        public override bool MapsOutsideOfImage(IPointPositionChecker checker) => checker.MapsOutsideOfImage(ReferenceLine);

        public override void ResetToRectangle(Rectangle2D worldRectangle, ValueConverters.IValueConverter valueConverter)
        {
            // Places a horizontal segment through the rectangle's center, and L0 then follows from
            // its length.
            Line2D line = GetCenteredLine(worldRectangle);
            ReferenceLine = line.ToLine3D();
            L0 = (decimal)EstimateL0();
        }

        public override void SnapToSurface(IDisplayCoordinatesMapper3D mapper)
        {
            var transformed = PointPositionChecker.SnapToSurface(mapper, ReferenceLine);
            if (transformed.HasValue)
            {
                ReferenceLine = transformed.Value;
                // Snapping changes the segment's 3D geometry, so L0 is re-derived to keep the
                // tolerance check satisfied.
                L0 = (decimal)EstimateL0();
            }
            else
            {
                throw new InvalidOperationException("Cannot refresh 3D position. A part of probe maps outside of image.");
            }
        }

        public override void TransformAllPoints(RigidTransform3D transform)
        {
            var pt0 = transform.Map(ReferenceLine.Pt0);
            var pt1 = transform.Map(ReferenceLine.Pt1);
            ReferenceLine = new Line3D(pt0, pt1);
            // A rigid transform preserves length, so this mostly absorbs floating-point drift in
            // L0.
            L0 = (decimal)EstimateL0();
        }

        /// <summary>
        /// The segment spans half the rectangle width. For example, width 200 and center (50, 30)
        /// give endpoints (0, 30) and (100, 30), a length of 100.
        /// </summary>
        public static Line2D GetCenteredLine(Rectangle2D worldRect)
        {
            var center = worldRect.GetCenterPoint();
            var p0 = new Point2D(center.X - worldRect.Width / 4, center.Y);
            var p1 = new Point2D(center.X + worldRect.Width / 4, center.Y);
            return new Line2D(p0, p1);
        }

        void ILengthSettable.SetL0(decimal l0, IPointPositionChecker checker, ValueConverters.IValueConverter valueConverter) => 
            SetL0(l0, checker.MapsOutsideOfImage, valueConverter);
        /// <summary>
        /// Total length includes a fixed offset. For example, length 120 with TotalLengthOffset 20
        /// sets L0 to 100.
        /// </summary>
        void ITotalLengthSettable.SetTotalLength(decimal length, IPointPositionChecker checker, ValueConverters.IValueConverter valueConverter) => 
            SetL0(length - TotalLengthOffset, checker.MapsOutsideOfImage, valueConverter);

        void IReferenceLineSettable.SetReferenceLine(Line3D referenceLine, ValueConverters.IValueConverter valueConverter)
        {
            ReferenceLine = referenceLine;
            L0 = (decimal)EstimateL0();
            // L0 is already updated from the new line before the hook runs, so overrides see a
            // consistent state.
            OnApiReferenceLineChanged(valueConverter);
        }
        
        /// <summary>
        /// Detection results take the same path as an API-set line, including the hook.
        /// </summary>
        void ILineDetectable.MoveLine(Line3D detectedLine, ValueConverters.IValueConverter valueConverter) => 
            ((IReferenceLineSettable)this).SetReferenceLine(detectedLine, valueConverter);

        protected virtual void SetL0(decimal l0, Func<Line3D, bool> mapsOutsideOfImage, ValueConverters.IValueConverter valueConverter)
        {
            // Pt0 stays fixed and Pt1 moves along the current direction to the requested length.
            var pt1 = ReferenceLine.GetEndPointForLength((double)l0);
            var newLine = new Line3D(ReferenceLine.Pt0, pt1);
            // The image check runs before any state changes, so a rejected length leaves L0 and
            // the line untouched.
            if (mapsOutsideOfImage(newLine))
            {
                throw new ArgumentException("L0 is too large. The result line is mapped out of image.", nameof(l0));
            }
            L0 = l0;
            ReferenceLine = newLine;
            CheckL0();
        }

        /// <summary>
        /// Does nothing here; derived probes can react to reference line changes made through the
        /// API or detection.
        /// </summary>
        protected virtual void OnApiReferenceLineChanged(ValueConverters.IValueConverter valueConverter)
        {
        }
    }
}
