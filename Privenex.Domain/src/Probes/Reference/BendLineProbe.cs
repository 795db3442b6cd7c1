/*
 * Models a line probe that also keeps inner reference points between the ends of its reference
 * line, which feed the bend outputs such as maximum deflection. The inner points come from the
 * constructor, from parameter updates, or from an IBendLineLayoutService that computes division
 * points from the reference line, the point count and InitialDeflection. A reset to a rectangle or
 * a rigid transform always regenerates them. L0 and API line changes regenerate them only when
 * they are not mouse-editable. The layout service is not serialized, so after loading it must be
 * supplied through SetValuesOnDeserialized(layoutService) before anything regenerates points.
 */
using Privenex.Domain.Calibrations;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Methods.ValueConverters;
using GalriNor.Tracking.Options;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using Sentinel.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Utils.Common.Extensions;
using Utils.Logger;
using WpfCanvas.ProbeServices;
using Privenex.Domain.Settings;
namespace Privenex.Domain.Probes.Reference
{
    [DataContract(Name = "BendLineProbe", Namespace = "")]
    public class BendLineProbe : LineProbe
    {
        [IgnoreDataMember]
        private static readonly ILogger Log = LogManager.GetLogger(typeof(BendLineProbe));

        /// <summary>
        /// Read from older data under the name ShowStrainDistribution. After loading, a true value
        /// becomes ColoredSegmentValueType.Strain and the flag is reset. EmitDefaultValue = false
        /// keeps the reset value out of saved output.
        /// </summary>
        [DataMember(Name = "ShowStrainDistribution", Order = 22, IsRequired = false, EmitDefaultValue = false)]
        private bool _showStrainDistributionLegacy = false;

        /// <summary>
        /// Older 2D inner points stored under the ReferenceInnerPoints name. After loading they are
        /// lifted into _referenceInnerPoints with z = 0, and this field is cleared.
        /// </summary>
        [DataMember(Name = nameof(ReferenceInnerPoints), Order = 21, IsRequired = false)]
        private Point2D?[] _referenceInnerPointsLegacy;

        /// <summary>
        /// Current inner points, where entries may be null. Position-only updates overwrite them in
        /// place, keeping the length, while a full update replaces the whole array.
        /// </summary>
        [DataMember(Name = "ReferenceInnerPoints3D", Order = 24, IsRequired = false)]
        private Point3D?[] _referenceInnerPoints;

        /// <summary>
        /// When true, inner points keep user-supplied positions instead of being regenerated on L0
        /// or API line changes, and their positions take part in MapsOutsideOfImage.
        /// </summary>
        [DataMember(Name = nameof(AreInnerMarkersMouseEditable), Order = 20)]
        public bool AreInnerMarkersMouseEditable { get; set; }

        [DataMember(Name = nameof(ColoredSegmentValueType), Order = 28, IsRequired = false)]
        public ColoredSegmentValueType ColoredSegmentValueType { get; set; }

        /// <summary>
        /// Serialized under the older contract name Map1DScaleRangeType, so stored data keeps
        /// loading.
        /// </summary>
        [DataMember(Name = "Map1DScaleRangeType", Order = 23, IsRequired = false)]
        public MapScaleRangeType MapScaleRangeType { get; set; }

        [DataMember(Name = nameof(CustomMinMapValue), Order = 26)]
        public double CustomMinMapValue { get; set; }

        [DataMember(Name = nameof(CustomMaxMapValue), Order = 27)]
        public double CustomMaxMapValue { get; set; }

        /// <summary>
        /// Defaults to 10000 for loaded data that lacks it, because SetValuesOnDeserializing runs
        /// before members are read.
        /// </summary>
        [DataMember(Name = nameof(MaxRadius), Order = 30)]
        public double MaxRadius { get; set; }

        /// <summary>
        /// Passed to the layout service whenever inner points are regenerated.
        /// </summary>
        [DataMember(Name = nameof(InitialDeflection), Order = 29)]
        public double InitialDeflection { get; set; }

        [DataMember(Name = nameof(ComputationMethod), Order = 25)]
        public BendLineComputationMethod ComputationMethod { get; set; }

        /// <summary>
        /// Not a data member, so it is null after deserialization until the internal
        /// SetValuesOnDeserialized overload sets it.
        /// </summary>
        private IBendLineLayoutService _layoutService;

        public override ProbeType Type => ProbeType.BendLineProbe;

        /// <summary>
        /// Adds the inner points to the base count; for example, a base count of 2 with 3 inner
        /// points gives 5.
        /// </summary>
        public override int ReferencePointCount => base.ReferencePointCount + ReferenceInnerPoints.Count;

        public IReadOnlyList<Point3D?> ReferenceInnerPoints => _referenceInnerPoints;

        /// <summary>
        /// Each candidate type is paired with a flag and kept, in this order, only when the flag is
        /// true. For example, onlyBend = true yields just MaxDeflection and DeltaMaxDeflection.
        /// With onlyBend = false and includeStrains = false, the result is Length, DeltaLength,
        /// MaxDeflection and DeltaMaxDeflection.
        /// </summary>
        public static IReadOnlyCollection<ComputedValueType> BendLineValueTypes(bool onlyBend, bool includeStrains)
        {
            return new[]
                {
                    (ComputedValueType.StrainPercent, includeStrains && !onlyBend),
                    (ComputedValueType.TrueStrainPercent, includeStrains && !onlyBend),
                    (ComputedValueType.Length, !onlyBend),
                    (ComputedValueType.DeltaLength, !onlyBend),
                    (ComputedValueType.MaxDeflection, true),
                    (ComputedValueType.DeltaMaxDeflection, true),
                }
                .Where(o => o.Item2)
                .Select(o => o.Item1)
                .ToArray();
        }

        /// <summary>
        /// No bend line value can be averaged; the argument is ignored.
        /// </summary>
        public static bool CanBendLineValueTypeBeAveraged(ComputedValueType c)
            => false;

        public override IReadOnlyCollection<ComputedValueType> SupportedValueTypes
            => BendLineValueTypes(false, StrainValuesSupported);

        /// <summary>
        /// Requires a non-null, non-empty inner point collection and a layout service; null entries
        /// inside the collection are accepted. ToArray copies the points, so later changes to the
        /// caller's collection do not reach the probe.
        /// </summary>
        public BendLineProbe(string id, bool is3D, string lengthUnitName, decimal l0, Line3D referenceLine, IReadOnlyCollection<Point3D?> referenceInnerPoints, IBendLineLayoutService layoutService)
            : base(id, is3D, lengthUnitName, l0, referenceLine)
        {
            if (referenceInnerPoints == null)
            {
                throw new ArgumentNullException(nameof(referenceInnerPoints));
            }

            if (referenceInnerPoints.Count == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(referenceInnerPoints), $"At least one inner point is needed, got {referenceInnerPoints.Count}.");
            }

            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
            _referenceInnerPoints = referenceInnerPoints.ToArray();
        }

        /// <summary>
        /// Runs before stored members are applied, so a stored MaxRadius overwrites this default.
        /// </summary>
        [OnDeserializing]
        private void SetValuesOnDeserializing(StreamingContext context)
        {
            MaxRadius = 10000d;
        }

        /// <summary>
        /// Converts legacy members into their current form once the whole object has been read.
        /// </summary>
        [OnDeserialized]
        private void SetValuesOnDeserialized(StreamingContext context)
        {
            if (_referenceInnerPointsLegacy != null)
            {
                _referenceInnerPoints = _referenceInnerPointsLegacy
                    .Select(o => o == null ? null : (Point3D?)new Point3D(o.Value, 0d))
                    .ToArray();
                _referenceInnerPointsLegacy = null;
            }
            if (_showStrainDistributionLegacy)
            {
                ColoredSegmentValueType = ColoredSegmentValueType.Strain;
                _showStrainDistributionLegacy = false;
            }
        }

        /// <summary>
        /// Deserialization cannot pass constructor arguments, so the loader must call this before
        /// any regeneration of inner points.
        /// </summary>
        internal void SetValuesOnDeserialized(IBendLineLayoutService layoutService)
        {
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
        }

        /// <summary>
        /// Returns false when Axial is not licensed or when the stored outputs need features the
        /// license lacks; those cases are logged but the outputs are kept. It also downgrades the
        /// segment colouring and detection options in place; those changes do not affect the
        /// result.
        /// </summary>
        public override bool CheckLicenseOnLoaded(ILicenseManager licenseManager)
        {
            StrainValuesSupported = !licenseManager.IsFeatureAvailable(Feature.Strains);
            bool axialAllowed = licenseManager.IsFeatureAvailable(Feature.Axial);
            bool bendDeflectionAllowed = licenseManager.IsFeatureAvailable(Feature.BendDeflection);

            bool lineComputedValueApplicable =
                !LineValueTypes(StrainValuesSupported, Is3D, DerivativesComputed).Any(o => ComputedValueTypes.Contains(o))
                || bendDeflectionAllowed;
            if (!lineComputedValueApplicable)
            {
                Log.Warn($"BendLine [{Id}] contains axial computed value(s), but Axial feature is not included in current license.");
            }

            // Any strain output requires StrainValuesSupported.
            bool strainApplicable = !ComputedValueTypes.Any(item => item.IsStrainValue()) || StrainValuesSupported;
            if (!strainApplicable)
            {
                Log.Warn($"BendLine [{Id}] contains strain computed value(s), but strain feature is not included in current license.");
            }

            // Colouring needs the Contours feature. Strain colouring is also dropped when strain
            // values are unsupported.
            bool canDisplayStrain = licenseManager.IsFeatureAvailable(Feature.Contours);
            if (!canDisplayStrain
                || (!StrainValuesSupported && ColoredSegmentValueType == ColoredSegmentValueType.Strain))
            {
                ColoredSegmentValueType = ColoredSegmentValueType.None;
            }

            // specimen detection requires the corresponding license feature
            bool specimenDetectionUsable = licenseManager.IsFeatureAvailable(Feature.SpecimenDetection);
            // Falls back to circle-pair detection with default settings instead of keeping options
            // the license cannot run.
            if (!specimenDetectionUsable && ProbeDetectionOptions is SpecimenAiDetectionOptions)
            {
                ProbeDetectionOptions = CirclePairDetectionOptions.CreateWithDefaults();
            }

            return axialAllowed && lineComputedValueApplicable && strainApplicable;
        }

        /// <summary>
        /// Runs the base update first and changes nothing here if it fails. The cast throws when
        /// the parameters are not BendLineProbeParameters.
        /// </summary>
        protected override bool TryUpdateProbeInternal(ProbeParameters parameters)
        {
            if (!base.TryUpdateProbeInternal(parameters))
            {
                return false;
            }
            var p = (BendLineProbeParameters)parameters;
            if (p.UpdateOnlyPositionKeepL0)
            {
                // For a position-only update, editable points take the caller's positions one for
                // one, and the count must match. Non-editable points are rebuilt from the moved
                // line.
                if (AreInnerMarkersMouseEditable)
                {
                    if (p.InnerPoints.Count != ReferenceInnerPoints.Count)
                    {
                        throw new ArgumentOutOfRangeException(nameof(p.InnerPoints), $"Expected {ReferenceInnerPoints.Count} inner points, got {p.InnerPoints.Count}.");
                    }
                    for (int n = 0; n < _referenceInnerPoints.Length; n++)
                    {
                        _referenceInnerPoints[n] = p.InnerPoints[n];
                    }
                }
                else
                {
                    RegenerateInnerPoints();
                }
            }
            else
            {
                // A full update adopts the caller's points, so the inner point count may change
                // here.
                _referenceInnerPoints = p.InnerPoints.ToArray();
            }
            return true;
        }

        /// <summary>
        /// Inner points count only when they are editable, since regenerated points derive from the
        /// line; null entries are skipped.
        /// </summary>
        public override bool MapsOutsideOfImage(IPointPositionChecker checker)
        {
            return base.MapsOutsideOfImage(checker)
                || (AreInnerMarkersMouseEditable && _referenceInnerPoints.Any(pt => pt.HasValue && checker.MapsOutsideOfImage(pt.Value)));
        }

        /// <summary>
        /// Regenerates even editable inner points, so manual positions are replaced.
        /// </summary>
        public override void ResetToRectangle(Rectangle2D worldRectangle, IValueConverter valueConverter)
        {
            base.ResetToRectangle(worldRectangle, valueConverter);
            RegenerateInnerPoints();
        }

        /// <summary>
        /// Regenerates after the base transform, so the inner points follow the moved line rather
        /// than being transformed themselves.
        /// </summary>
        public override void TransformAllPoints(RigidTransform3D transform)
        {
            base.TransformAllPoints(transform);
            RegenerateInnerPoints();
        }

        /// <summary>
        /// Keeps the array length; the layout service must return at least that many points.
        /// </summary>
        private void RegenerateInnerPoints()
        {
            var points = GetDivisionPoints(ReferenceLine, _referenceInnerPoints.Length, InitialDeflection);
            for (int i = 0; i < _referenceInnerPoints.Length; i++)
            {
                _referenceInnerPoints[i] = points[i];
            }
        }

        /// <summary>
        /// Delegates to the layout service, which must already be set.
        /// </summary>
        public IReadOnlyList<Point3D> GetDivisionPoints(Line3D referenceLine, int innerPointsCount, double initialDeflection)
        {
            return _layoutService.GetDivisionPoints(referenceLine, innerPointsCount, initialDeflection);
        }

        /// <summary>
        /// Editable inner points stay where the user placed them; other points are rebuilt after
        /// the base sets L0.
        /// </summary>
        protected override void SetL0(decimal l0, Func<Line3D, bool> mapsOutsideOfImage, IValueConverter valueConverter)
        {
            base.SetL0(l0, mapsOutsideOfImage, valueConverter);
            if (!AreInnerMarkersMouseEditable)
            {
                RegenerateInnerPoints();
            }
        }

        /// <summary>
        /// Same rule as SetL0: only non-editable inner points follow the changed line.
        /// </summary>
        protected override void OnApiReferenceLineChanged(IValueConverter valueConverter)
        {
            base.OnApiReferenceLineChanged(valueConverter);
            if (!AreInnerMarkersMouseEditable)
            {
                RegenerateInnerPoints();
            }
        }
    }
}
