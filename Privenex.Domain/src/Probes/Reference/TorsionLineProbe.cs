/*
 * Defines a line probe that adds torsion values (twist in degrees and, when strain is allowed,
 * shear strain) and keeps a set of inner points laid out along its reference line. The inner
 * points are not serialized. The layout service recomputes them from the reference line and
 * InnerPointCount after construction, updates, resets, transforms, L0 changes and API line
 * changes. Data contract deserialization skips the constructor, so OnDeserialized only restores
 * defaults, and SetValuesOnDeserialized must supply the layout service before any nonzero count
 * can be regenerated. CheckLicenseOnLoaded decides whether the stored value types remain usable
 * under the current license.
 */
using Privenex.Domain.Settings;
namespace Privenex.Domain.Probes.Reference
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using Privenex.Domain.Computation;
    using Privenex.Domain.Methods.Values;
    using Privenex.Domain.Probes.Reference.Common;
    using GalriNor.Types.Geometry;
    using GalriNor.Types.Geometry.Lines;
    using GalriNor.Types.Geometry.Transforms;
    using Sentinel.Licensing;
    using Utils.Logger;
    using WpfCanvas.ProbeServices;

    [DataContract(Name = "TorsionLineProbe", Namespace = "")]
    public class TorsionLineProbe : LineProbe
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(TorsionLineProbe));
        /// <summary>
        /// Not a data member, so it stays null on a deserialized object until
        /// SetValuesOnDeserialized assigns it.
        /// </summary>
        private ITorsionLineLayoutService _layoutService;

        /// <summary>
        /// Feeds DerivativesComputed, so derivative value types are left out of SupportedValueTypes
        /// and out of the axial compatibility check.
        /// </summary>
        public const bool TorsionLineDerivativesComputed = false;

        #region Public Constructors

        public TorsionLineProbe(
            string id,
            bool is3D,
            string lengthUnitName,
            decimal l0,
            Line3D referenceLine,
            decimal circularSampleDiameter,
            int innerPointCount,
            decimal startOffset,
            ITorsionLineLayoutService layoutService)
            : base(id, is3D, lengthUnitName, l0, referenceLine)
        {
            // Diameter must be strictly positive. Zero inner points is allowed and yields an empty
            // list.
            if (circularSampleDiameter <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(circularSampleDiameter));
            }

            if (innerPointCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(innerPointCount));
            }

            this._layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));

            CircularSampleDiameter = circularSampleDiameter;
            InnerPointCount = innerPointCount;
            StartOffset = startOffset;

            // Here this only supplies a default EdgeDetection, since the diameter was already
            // checked above.
            PostInitialize();

            // Uses _layoutService, which is why it is assigned before this call.
            this.RegenerateInnerPoints();
        }

        #endregion Public Constructors

        #region Public Properties

        public override ProbeType Type => ProbeType.TorsionLineProbe;

        public override bool IsBackwardsComputationSupported => false;

        // MVP: za sada reference (running) derivacije nisu podrzane za TorsionLine.
        internal override bool DerivativesComputed => TorsionLineDerivativesComputed;

        /// <summary>
        /// Adds one per inner point; for example, with InnerPointCount 3 the total is the base
        /// count plus 3.
        /// </summary>
        public override int ReferencePointCount => base.ReferencePointCount + this.InnerPointCount;

        /// <summary>
        /// Computed, not serialized; the whole list is replaced each time it is regenerated.
        /// </summary>
        public IReadOnlyList<Point3D> ReferenceInnerPoints { get; private set; }

        /// <summary>
        /// Names and orders 20 to 24 fix how these members appear in serialized data, so changing
        /// them affects reading existing data.
        /// </summary>
        [DataMember(Name = "CircularSampleDiameter", Order = 20)]
        public decimal CircularSampleDiameter { get; private set; }

        [DataMember(Name = "DetectAxisAtStart", Order = 21)]
        public bool DetectAxisAtStart { get; set; }

        [DataMember(Name = "EdgeDetection", Order = 22)]
        public EdgeDetectionOptions EdgeDetection { get; set; }

        [DataMember(Name = "InnerPointCount", Order = 23)]
        public int InnerPointCount { get; private set; }

        [DataMember(Name = "StartOffset", Order = 24)]
        public decimal StartOffset { get; private set; }

        /// <summary>
        /// TwistDegrees is always included and ShearStrainPercent only with includeStrains. With
        /// onlyTorsion these are returned alone; otherwise they are appended after the line value
        /// types. Example: onlyTorsion false and includeStrains false gives the line types for the
        /// flags followed only by TwistDegrees.
        /// </summary>
        public static IReadOnlyCollection<ComputedValueType> TorsionLineValueTypes(
            bool include3D,
            bool onlyTorsion,
            bool includeStrains,
            bool includeDerivatives)
        {
            var torsionTypes = new[]
            {
                (ComputedValueType.TwistDegrees, true),
                (ComputedValueType.ShearStrainPercent, includeStrains),
            }.Where(o => o.Item2).Select(o => o.Item1).ToList();

            if (onlyTorsion)
            {
                return torsionTypes;
            }

            return LineProbe.LineValueTypes(includeStrains, include3D, includeDerivatives).Concat(torsionTypes).ToList();
        }

        /// <summary>
        /// No torsion value type can be averaged, whatever the input.
        /// </summary>
        public static bool CanTorsionLineValueTypeBeAveraged(ComputedValueType c) => false;

        public override IReadOnlyCollection<ComputedValueType> SupportedValueTypes =>
            TorsionLineValueTypes(this.Is3D, false, this.StrainValuesSupported, this.DerivativesComputed);

        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Returns true only when the Axial feature is licensed and the stored computed value types
        /// fit the license. Incompatibilities are logged as warnings, and the return value reports
        /// them to the caller.
        /// </summary>
        public override bool CheckLicenseOnLoaded(ILicenseManager licenseManager)
        {
            var axialLicense = licenseManager.IsFeatureAvailable(Feature.Axial);
            var treLicense = licenseManager.IsFeatureAvailable(Feature.Transversal);

            // Side effect: this sets StrainValuesSupported, which the checks below and
            // SupportedValueTypes read, so it must run first.
            this.StrainValuesSupported = !licenseManager.IsFeatureAvailable(Feature.StrainDisabled);

            // Compatible when no computed type is a plain line value type, or when the Transversal
            // feature is licensed.
            var axialCompatibility = !LineValueTypes(this.StrainValuesSupported, this.Is3D, this.DerivativesComputed).Any(o => this.ComputedValueTypes.Contains(o)) || treLicense;

            if (!axialCompatibility)
            {
                Log.Warn(
                    $"TorsionLine [{this.Id}] contains axial computed value(s), but Axial feature is not included in current license.");
            }

            var strainCompatibility = !this.ComputedValueTypes.Any(o => o.IsStrainValue()) || this.StrainValuesSupported;
            if (!strainCompatibility)
            {
                Log.Warn(
                    $"TorsionLine [{this.Id}] contains strain computed value(s), but strain feature is not included in current license.");
            }

            // AI specimen detection is replaced by default circle-pair detection when
            // ObjectDetection is missing; this does not change the returned result.
            if (!licenseManager.IsFeatureAvailable(Feature.ObjectDetection) && this.ProbeDetectionOptions is SpecimenAiDetectionOptions)
            {
                this.ProbeDetectionOptions = CirclePairDetectionOptions.CreateWithDefaults();
            }

            var result = axialLicense && axialCompatibility && strainCompatibility;
            return result;
        }

        /// <summary>
        /// Restores defaults after construction or deserialization: a non-positive diameter becomes
        /// 20, and a missing EdgeDetection gets a new instance.
        /// </summary>
        private void PostInitialize()
        {
            if (this.CircularSampleDiameter <= 0)
            {
                this.CircularSampleDiameter = 20;
            }

            if (this.EdgeDetection == null)
            {
                this.EdgeDetection = new EdgeDetectionOptions();
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            this.PostInitialize();
        }

        /// <summary>
        /// The base update runs first, and if it fails nothing here changes. The cast throws if the
        /// parameters are not TorsionLineProbeParameters. With UpdateOnlyPositionKeepL0 set,
        /// diameter, count and offset are kept; either way the inner points are rebuilt from the
        /// updated reference line.
        /// </summary>
        protected override bool TryUpdateProbeInternal(ProbeParameters parameters)
        {
            if (!base.TryUpdateProbeInternal(parameters))
            {
                return false;
            }

            TorsionLineProbeParameters probeParameters = (TorsionLineProbeParameters)parameters;

            if (!probeParameters.UpdateOnlyPositionKeepL0)
            {
                this.CircularSampleDiameter = probeParameters.CircularSampleDiameter;
                this.InnerPointCount = probeParameters.InnerPointCount;
                this.StartOffset = probeParameters.StartOffset;
            }

            this.RegenerateInnerPoints();
            return true;
        }

        #endregion Protected Methods

        /// <summary>
        /// The base may move the reference line, so the inner points are rebuilt afterwards.
        /// </summary>
        public override void ResetToRectangle(Rectangle2D worldRectangle, Methods.ValueConverters.IValueConverter valueConverter)
        {
            base.ResetToRectangle(worldRectangle, valueConverter);
            this.RegenerateInnerPoints();
        }

        /// <summary>
        /// The inner points are recomputed from the transformed line, not transformed themselves.
        /// </summary>
        public override void TransformAllPoints(RigidTransform3D transform)
        {
            base.TransformAllPoints(transform);
            this.RegenerateInnerPoints();
        }

        /// <summary>
        /// Throws on null, then rebuilds the inner points that deserialization left unset.
        /// </summary>
        internal void SetValuesOnDeserialized(ITorsionLineLayoutService layoutService)
        {
            this._layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));

            this.RegenerateInnerPoints();
        }

        private void RegenerateInnerPoints()
        {
            this.ReferenceInnerPoints = this.GetDivisionPoints(this.ReferenceLine, this.InnerPointCount);
        }

        /// <summary>
        /// A count of zero returns an empty array without calling the service. Any other count goes
        /// to the layout service with 0 as the third argument.
        /// </summary>
        public IReadOnlyList<Point3D> GetDivisionPoints(Line3D referenceLine, int innerPointsCount)
        {
            if (innerPointsCount == 0)
            {
                return Array.Empty<Point3D>();
            }

            return this._layoutService
                .GetDivisionPoints(referenceLine, innerPointsCount, 0);
        }

        /// <summary>
        /// Rebuild after the base adjusts the line for the new L0.
        /// </summary>
        protected override void SetL0(decimal l0, Func<Line3D, bool> mapsOutsideOfImage, Methods.ValueConverters.IValueConverter valueConverter)
        {
            base.SetL0(l0, mapsOutsideOfImage, valueConverter);

            this.RegenerateInnerPoints();
        }

        protected override void OnApiReferenceLineChanged(Methods.ValueConverters.IValueConverter valueConverter)
        {
            base.OnApiReferenceLineChanged(valueConverter);
            this.RegenerateInnerPoints();
        }
    }
}
