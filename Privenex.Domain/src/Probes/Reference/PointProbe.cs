/*
 * Defines a single-point probe that tracks one reference position and offers position, derivative
 * and frequency value types. Which types are offered depends on whether the probe is 3D and on a
 * frequency license flag that is set when the probe is loaded. Reset, surface snapping and rigid
 * transforms each replace ReferencePoint with a newly computed point. Parameter updates also
 * replace it, but only after the parameters pass validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using GalriNor.Tracking.Options;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using MoreLinq;
using Sentinel.Licensing;
using Utils.Logger;
using ValueConverters = Privenex.Domain.Methods.ValueConverters;

namespace Privenex.Domain.Probes.Reference
{
    
    [DataContract(Name = "PointProbe", Namespace = "")]
    public class PointProbe : Probe
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(PointProbe));
        public override ProbeType Type => ProbeType.PointProbe;

        public override bool IsBackwardsComputationSupported => true;
        public override int ReferencePointCount => 1;

        [DataMember(Name = "ReferencePoint", Order = 10, IsRequired = true)]
        public Point3D ReferencePoint { get; private set; }

        public const bool PointDerivativesComputed = true;

        /// <summary>
        /// Field initializers do not run during data contract deserialization, so OnDeserializing
        /// restores this default. CheckLicenseOnLoaded then sets the licensed value.
        /// </summary>
        private bool _frequencyValuesSupported = true;

        /// <summary>
        /// Flags select the entries, and the result is sorted by enum integer value.
        /// PositionDeltaXY appears only in 2D and PositionDeltaXYZ only in 3D, so exactly one of
        /// them is present. Z-axis derivative and frequency types need both 3D and their own flag.
        /// </summary>
        public static IReadOnlyCollection<ComputedValueType> PointValueTypes(bool include3D, bool includeDerivatives, bool includeFrequencies) =>
            new[]
            {
                (ComputedValueType.PositionX, true),
                (ComputedValueType.PositionY, true),
                (ComputedValueType.PositionDeltaX, true),
                (ComputedValueType.PositionDeltaY, true),
                (ComputedValueType.PositionRho, true),
                (ComputedValueType.PositionPhi, true),
                (ComputedValueType.PositionDeltaRho, true),
                (ComputedValueType.PositionDeltaPhi, true),
                (ComputedValueType.FrequencyHz, includeFrequencies),
                (ComputedValueType.FrequencyHzX, includeFrequencies),
                (ComputedValueType.FrequencyHzY, includeFrequencies),
                (ComputedValueType.Velocity, includeDerivatives),
                (ComputedValueType.VelocityX, includeDerivatives),
                (ComputedValueType.VelocityY, includeDerivatives),
                (ComputedValueType.Acceleration, includeDerivatives),
                (ComputedValueType.AccelerationX, includeDerivatives),
                (ComputedValueType.AccelerationY, includeDerivatives),
                (ComputedValueType.PositionZ, include3D),
                (ComputedValueType.PositionDeltaZ, include3D),
                (ComputedValueType.PositionDeltaXYZ, include3D),
                (ComputedValueType.VelocityZ, include3D && includeDerivatives),
                (ComputedValueType.AccelerationZ, include3D && includeDerivatives),
                (ComputedValueType.FrequencyHzZ, include3D && includeFrequencies),
                (ComputedValueType.PositionDeltaXY, !include3D),
            }
                .Where(o => o.Item2)
                .Select(o => o.Item1)
                .OrderBy(o => (int)o)
                .ToList();

        /// <summary>
        /// Returns false for every value type; the argument is not examined.
        /// </summary>
        public static bool CanPointValueTypeBeAveraged(ComputedValueType c) => false;

        internal override bool DerivativesComputed => PointDerivativesComputed;

        public override IReadOnlyCollection<ComputedValueType> SupportedValueTypes => PointValueTypes(Is3D, DerivativesComputed, _frequencyValuesSupported);

        public PointProbe(string id, bool is3D, string lengthUnitName, Point3D referencePoint)
            : base(id, is3D, lengthUnitName)
        {
            ReferencePoint = referencePoint;
        }
        
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context) => _frequencyValuesSupported = true;

        public override bool CheckLicenseOnLoaded(ILicenseManager licenseManager)
        {
            // Without this feature, frequency types drop out of SupportedValueTypes.
            _frequencyValuesSupported = licenseManager.IsFeatureAvailable(Feature.LicensedFrequencyProbes_LicensedMarkers);
            var isAvailable = licenseManager.IsFeatureAvailable(Feature.PointProbeCanBeLoadedOrSaved);
            if (!isAvailable)
            {
                Log.Warn($"Point probe [{Id}] cannot be used with current license.");
            }
            // Loading fails only when frequency types are already configured while the feature is
            // missing. A probe without frequency types passes regardless.
            var frequencyValuesAvailableForComputation = !ComputedValueTypes.Any(item => item.IsFrequencyValue()) || _frequencyValuesSupported;
            if (!frequencyValuesAvailableForComputation)
            {
                Log.Warn($"Point probe [{Id}] contains frequency computed value(s) but frequency feature is not included in the current license.");
            }
            return isAvailable && frequencyValuesAvailableForComputation;
        }

        protected override bool TryUpdateProbeInternal(ProbeParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            // Validation runs before the cast, so invalid parameters of any type return false.
            // Valid parameters of the wrong type throw InvalidCastException.
            if (!parameters.IsValid())
            {
                return false;
            }
            var p = (PointProbeParameters)parameters;
            ReferencePoint = p.MovedReferencePoint;
            return true;
        }

        /// <summary>
        /// A single point defines no direction.
        /// </summary>
        protected override Line2D? GetMajorDirectionLine() => null;

        internal override void AddOptionsGroupsToManager(OptionsGroupManager optionsGroupManager, GlobalComputationOptions globalComputationOptions, IHasMajorImageDirection imageDirection)
        {
            // This method depends on computation options being assigned before options groups are
            // built.
            if (ComputationOptions == null) throw new InvalidOperationException("ComputationOptions must be set.");
            // The one reference point and the global axial search distance in pixels are passed
            // through to the options.
            ComputationOptions.AddOptionsGroupToManager(ReferencePointCount, globalComputationOptions.AxialMaxSearchDistancePx, optionsGroupManager, false);
        }

        public override bool MapsOutsideOfImage(IPointPositionChecker checker) => checker.MapsOutsideOfImage(ReferencePoint);

        public override void ResetToRectangle(Rectangle2D worldRectangle, ValueConverters.IValueConverter valueConverter)
        {
            // The reference point is placed at the rectangle center with a Z of 0.
            ReferencePoint = worldRectangle.GetCenterPoint().ToPoint3D(0);
        }

        public override void SnapToSurface(IDisplayCoordinatesMapper3D mapper)
        {
            var transformed = PointPositionChecker.SnapToSurface(mapper, ReferencePoint);
            if (transformed.HasValue)
            {
                ReferencePoint = transformed.Value;
            }
            else
            {
                // Unlike a failed parameter update, a failed snap throws rather than returning
                // false. The point is left unchanged.
                throw new InvalidOperationException("Cannot refresh planar 3D position. Probe maps outside of image.");
            }
        }

        public override void TransformAllPoints(RigidTransform3D transform)
        {
            ReferencePoint = transform.Map(ReferencePoint);
        }
    }
}
