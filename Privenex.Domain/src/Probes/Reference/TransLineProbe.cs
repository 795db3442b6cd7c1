/*
 * Defines a line probe that also carries width lines across its axial reference line and exposes
 * width, transverse strain and related computed values. Width lines are created and repositioned
 * by the layout service, which the constructor takes and SetValuesOnDeserialized supplies after
 * loading; it must be set before any width line is rebuilt or moved. Both the constructor and the
 * deserialization callback run PostInitialize, which converts legacy 2D width lines and fills
 * defaults for unset or out-of-range settings. Whenever the base class changes the reference line,
 * L0 or the probe rectangle, the width lines are regenerated from UniformWidth at their current
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference.Common;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using Sentinel.Licensing;
using Utils.Logger;
using WpfCanvas.ProbeServices;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Probes.Reference
{
    [DataContract(Name = nameof(TransLineProbe), Namespace = "")]
    public class TransLineProbe : LineProbe, IWidthSettable, IApiSettable
    {
        private const int PrecisionMinPolynomialDegree = 2;
        private const int PrecisionDefaultNumberOfPoints = 3;

        /// <summary>
        /// Older data stores the width lines as 2D lines under this name; PostInitialize converts
        /// them into _referenceWidthLines and then clears this field, so the next save writes only
        /// the 3D member.
        /// </summary>
        [DataMember(Name="ReferenceWidthLines", Order = 21, IsRequired = false)]
        private Line2D?[] _originalReferenceWidthLinesLegacy;

        /// <summary>
        /// Entries may be null; every loop over these lines skips null entries, and the array
        /// length stays the width line count.
        /// </summary>
        [DataMember(Name="ReferenceWidthLines3D", Order = 26, IsRequired = false)]
        private Line3D?[] _referenceWidthLines;

        [DataMember(Name="AverageUntilStrainPercentReached", Order = 24)]
        private decimal? _averageUntilAbsStrainPercentReached;

        [DataMember(Name="RValueStrainThresholdPercent", Order = 26)]
        private decimal _advancedValueLowerStrainThresholdPercent;

        [DataMember(Name="AdvancedValueUpperStrain", Order = 27)]
        private decimal _advancedValueUpperStrainThresholdPercent;

        [DataMember(Name="AdvancedValueSmoothingWindowSize", Order = 28)]
        private int _advancedValueSmoothingWindowSize;

        [DataMember(Name="PrecisionValuePolynomialDegree", Order = 30)]
        private int _precisionValuePolynomialDegree;

        [DataMember(Name="PrecisionValueNumberOfPoints", Order = 31)]
        private int? _precisionValueNumberOfPoints;

        /// <summary>
        /// Feeds DerivativesComputed, so derivative value types are requested as excluded for this
        /// probe type.
        /// </summary>
        public const bool TransLineDerivativesComputed = false;
        private static readonly ILogger Log = LogManager.GetLogger(typeof(TransLineProbe));

        /// <summary>
        /// Not a data member, so it is null after deserialization until SetValuesOnDeserialized is
        /// called; GetWidthLines and position-only updates use it.
        /// </summary>
        internal ITransLineLayoutService LayoutService { get; private set; }
        public override ProbeType Type => ProbeType.TransLineProbe;
        public override bool IsBackwardsComputationSupported => false;
        /// <summary>
        /// Two points per width line, plus the base probe's points when the axial line is tracked;
        /// for example, three width lines without axial tracking give 6.
        /// </summary>
        public override int ReferencePointCount => IsAxialLineTracked? base.ReferencePointCount + 2*ReferenceWidthLines.Count : 2*ReferenceWidthLines.Count;
        #region Data members

        [DataMember(Name="DetectEdgesAtStart", Order = 20)]
        public bool DetectEdgesAtStart { get; set; }

        [DataMember(Name="AlignDetectedEdges", Order = 29)]
        public bool AlignDetectedEdges { get; set; }

        public IReadOnlyList<Line3D?> ReferenceWidthLines => _referenceWidthLines;

        [DataMember(Name="TransComputationOptions", Order = 22)]
        public PointComputationOptions TransComputationOptions { get; set; }

        [DataMember(Name="UniformWidth", Order = 23)]
        public decimal UniformWidth { get; set; }
       

        [DataMember(Name="IsWidthMaintained", Order = 19)]
        public bool IsWidthMaintained { get; set; }


        [DataMember(Name="IsAxialLineTracked", Order = 30)]
        public bool IsAxialLineTracked { get; set; }

        public decimal? AverageUntilAbsStrainPercentReached
        {
            get { return _averageUntilAbsStrainPercentReached; }
            set
            {
                // Only negative values are rejected; null and zero are accepted.
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(AverageUntilAbsStrainPercentReached), "Value must be positive.");
                _averageUntilAbsStrainPercentReached = value;
            }
        }
        
        [DataMember(Name="EdgeDetection", Order = 25)]
        public EdgeDetectionOptions EdgeDetection { get; set; }

        public decimal AdvancedValueLowerStrainThresholdPercent
        {
            get {  return _advancedValueLowerStrainThresholdPercent; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(AdvancedValueLowerStrainThresholdPercent), "Value must be positive.");
                _advancedValueLowerStrainThresholdPercent = value;
            }
        }

        public decimal AdvancedValueUpperStrainThresholdPercent
        {
            get { return _advancedValueUpperStrainThresholdPercent; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(AdvancedValueUpperStrainThresholdPercent), "Value must be positive.");
                _advancedValueUpperStrainThresholdPercent = value;
            }
        }

        public int AdvancedValueSmoothingWindowSize
        {
            get { return _advancedValueSmoothingWindowSize; }
            set
            {
                // Zero is rejected here, unlike the strain thresholds, which accept zero.
                if (value <= 0) throw new ArgumentOutOfRangeException(nameof(AdvancedValueSmoothingWindowSize), "Value must be positive.");
                _advancedValueSmoothingWindowSize = value;
            }
        }

        [DataMember(Name = "AreWidthLinesOverEndPoints", Order = 35)]
        public bool AreWidthLinesOverEndPoints { get; set; }

        public int PrecisionValuePolynomialDegree
        {
            get { return _precisionValuePolynomialDegree; }
            set
            {
                // Checked against the field-level minimum of 2, which PostInitialize also applies
                // as the fallback.
                if (value < PrecisionMinPolynomialDegree)
                    throw new ArgumentOutOfRangeException(nameof(PrecisionValuePolynomialDegree), $"Value must be {PrecisionMinPolynomialDegree} or larger.");
                _precisionValuePolynomialDegree = value;
            }
        }

        public int? PrecisionValueNumberOfPoints
        {
            get { return _precisionValueNumberOfPoints; }
            set
            {
                if (value != null)
                {
                    // A non-null value must exceed the current degree; with degree 2 the smallest
                    // accepted value is 3. The degree must therefore be set before this property.
                    if (value <= PrecisionValuePolynomialDegree) throw new ArgumentOutOfRangeException(nameof(PrecisionValueNumberOfPoints), $"Value must be higher than {nameof(PrecisionValuePolynomialDegree)}.");
                }
                
                _precisionValueNumberOfPoints = value;
            }
        }

        [DataMember(Name="PrecisionValueSkipMissingAndBoundaryPoints", Order = 32)]
        public bool PrecisionValueSkipMissingAndBoundaryPoints { get; set; } = true;

        [DataMember(Name="AlignAxialLine", Order = 33)]
        public bool AlignAxialLine { get; set; }

        [DataMember(Name = "TensileTrackerOptions", Order = 34)]
        public TensileTrackerOptions TensileTrackerOptions { get; set; }

        #endregion

        internal override bool DerivativesComputed => TransLineDerivativesComputed;

        /// <summary>
        /// Each tuple pairs a value type with its inclusion flag; only the three strain percentages
        /// depend on includeStrains, and all others are always kept. Unless onlyTrans is set, the
        /// line probe's own value types come first, followed by these.
        /// </summary>
        public static IReadOnlyCollection<ComputedValueType> TransLineValueTypes(
            bool includeStrains, bool include3D, bool onlyTrans, bool includeDerivatives)
        {
            var transValueTypes = new (ComputedValueType, bool)[]
            {
                (ComputedValueType.AverageTransStrainPercent, includeStrains),
                (ComputedValueType.AverageWidth, true),
                (ComputedValueType.AverageDeltaWidth, true),
                (ComputedValueType.PoissonsRatio, true),
                (ComputedValueType.RValue, true),
                (ComputedValueType.MinWidthPrecisionNormal, true),
                (ComputedValueType.MinWidthPrecisionEuclidean, true),
                (ComputedValueType.MinTransStrainPercent, includeStrains),
                (ComputedValueType.MaxTransStrainPercent, includeStrains),
                (ComputedValueType.MinWidth, true),
                (ComputedValueType.MaxWidth, true),
                (ComputedValueType.MinDeltaWidth, true),
                (ComputedValueType.MaxDeltaWidth, true)
            }.Where(o => o.Item2).Select(o => o.Item1).ToList();

            return onlyTrans
                ? transValueTypes
                : LineProbe.LineValueTypes(includeStrains, include3D, includeDerivatives).Concat(transValueTypes).ToList();
        }

        /// <summary>
        /// Only the plain width and delta-width values return true; strain percentages, Poisson's
        /// ratio, R-value and the precision widths return false.
        /// </summary>
        public static bool CanTransLineValueTypeBeAveraged(ComputedValueType valueType)
        {
            switch (valueType)
            {
                case ComputedValueType.AverageWidth:
                case ComputedValueType.AverageDeltaWidth:
                case ComputedValueType.MinWidth:
                case ComputedValueType.MaxWidth:
                case ComputedValueType.MinDeltaWidth:
                case ComputedValueType.MaxDeltaWidth:
                    return true;
            }

            return false;
        }
        
        public override IReadOnlyCollection<ComputedValueType> SupportedValueTypes =>
            TransLineValueTypes(StrainValuesSupported, Is3D, false, DerivativesComputed);

        /// <summary>
        /// True only when the transverse options track in the transversal direction.
        /// </summary>
        internal bool AdjustWidthPointsRelativeToLine => TransComputationOptions.TrackingDirection == PointTrackingDirection.Transversal;
        public TransLineProbe(string id, bool is3D, string lengthUnitName, decimal l0, Line3D referenceLine, IReadOnlyCollection<Line3D?> referenceWidthLines, ITransLineLayoutService layoutService) : base(id, is3D, lengthUnitName, l0, referenceLine)
        {
            if (referenceWidthLines== null) throw new ArgumentNullException(nameof(referenceWidthLines));
            // An empty width line collection is rejected; null entries inside a non-empty
            // collection are accepted.
            if(referenceWidthLines.Count == 0)throw new ArgumentOutOfRangeException(nameof(referenceWidthLines), $"At least one width line is needed, got {referenceWidthLines.Count}.");
            LayoutService = layoutService?? throw new ArgumentNullException(nameof(layoutService));
            // Copied into a new array so the probe does not share the caller's collection.
            _referenceWidthLines = referenceWidthLines.ToArray();
            PostInitialize();
        }

        public override bool CheckLicenseOnLoaded(ILicenseManager licenseManager)
        {
            var trackerHasLicense = licenseManager.IsFeatureAvailable(Feature.TensileTracker);
            // Compliant when neither point prediction nor outlier correction is enabled, or when
            // the tensile tracker license is present.
            var tensileTrackerCompliant = (!TensileTrackerOptions.PointPredictionEnabled && !TensileTrackerOptions.OutlierCorrectionEnabled) || trackerHasLicense;
            if (!tensileTrackerCompliant)
            {
                Log.Warn($"TransLine [{Id}] contains TensileTracker feature, but TensileTracker feature is not included in current license.");
            }

            var hasLicenseForStrain = licenseManager.IsFeatureAvailable(Feature.Strain);
            var hasLicenseForAxial = licenseManager.IsFeatureAvailable(Feature.Axial);
            StrainValuesSupported = !licenseManager.IsFeatureAvailable(Feature.Spectrum);
            // Non-compliant only when some computed value belongs to the plain line value types
            // and the Axial feature is missing.
            bool licenseCompliant = !ComputedValueTypes.Any(o => LineProbe.LineValueTypes(StrainValuesSupported, Is3D, DerivativesComputed).Contains(o)) || hasLicenseForAxial;
            if (!licenseCompliant)
            {
                Log.Warn($"TransLine [{Id}] contains axial computed value(s), but Axial feature is not included in current license.");
            }
            
            var strainValueTypeCompliant = !ComputedValueTypes.Any(o => o.IsStrainValue()) || StrainValuesSupported;
            if (!strainValueTypeCompliant)
            {
                Log.Warn($"TransLine [{Id}] contains strain computed value(s), but strain feature is not included in current license.");
            }
          
            // Without the specimen detection feature, AI-based detection options are replaced by
            // circle-pair defaults; this replacement does not affect the returned value.
            if (!licenseManager.IsFeatureAvailable(Feature.TensionSpecimenDetection) && 
                ProbeDetectionOptions is SpecimenAiDetectionOptions _)
            {
                ProbeDetectionOptions = CirclePairDetectionOptions.CreateWithDefaults();
            }

            // All checks are combined, so a missing Strain feature, or any logged violation, makes
            // the method return false even though the probe stays loaded.
            return hasLicenseForStrain && licenseCompliant && tensileTrackerCompliant && strainValueTypeCompliant;
        }

        private void PostInitialize()
        {
            if (_originalReferenceWidthLinesLegacy != null)
            { 
                // Each 2D line is converted with ToLine3D, and null entries stay null.
                _referenceWidthLines = _originalReferenceWidthLinesLegacy.Select(o => o == null? null : o?.ToLine3D()).ToArray();
                _originalReferenceWidthLinesLegacy = null;
            }
            if (TransComputationOptions == null) TransComputationOptions = PointComputationOptions.CreateWithTransversalDefaults();
            if (UniformWidth <= 0) UniformWidth = 20;
            // Deserialized data writes the field directly, so a negative value can arrive here; it
            // is replaced by its absolute value, for example -1.5 becomes 1.5. A null value fails
            // the comparison and stays null.
            if (AverageUntilAbsStrainPercentReached < 0) AverageUntilAbsStrainPercentReached = Math.Abs((decimal)AverageUntilAbsStrainPercentReached);
            if (EdgeDetection == null) EdgeDetection = new EdgeDetectionOptions();
            if (AdvancedValueLowerStrainThresholdPercent <= 0) AdvancedValueLowerStrainThresholdPercent = 0.05m;
            // The upper threshold defaults to four times the lower one; with the lower default of
            // 0.05 it becomes 0.2.
            if (AdvancedValueUpperStrainThresholdPercent <= 0) AdvancedValueUpperStrainThresholdPercent = AdvancedValueLowerStrainThresholdPercent * 4;
            if (AdvancedValueSmoothingWindowSize <= 0) AdvancedValueSmoothingWindowSize = 100;
            // The degree is fixed before the point count because the point count is compared with
            // it and its setter validates against it.
            if (PrecisionValuePolynomialDegree < PrecisionMinPolynomialDegree) PrecisionValuePolynomialDegree = PrecisionMinPolynomialDegree;
            // A null point count fails the comparison and stays null. Otherwise the count becomes
            // at least degree + 1 and never less than 3; degree 2 gives 3, degree 5 gives 6.
            if (PrecisionValueNumberOfPoints <= PrecisionValuePolynomialDegree) PrecisionValueNumberOfPoints = Math.Max(PrecisionDefaultNumberOfPoints, PrecisionValuePolynomialDegree + 1);
            if (TensileTrackerOptions == null) TensileTrackerOptions = new TensileTrackerOptions();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // Data contract deserialization skips constructors, so this sets the value that
            // remains whenever the stored data has no IsAxialLineTracked member.
            IsAxialLineTracked = true;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Fills the same defaults and legacy conversion as the constructor does for newly
            // created probes.
            PostInitialize();
        }

      
        /// <summary>
        /// Restores the layout service that deserialization leaves unset; it must be called before
        /// width lines are rebuilt or moved.
        /// </summary>
        internal void SetValuesOnDeserialized(ITransLineLayoutService layoutService)
        {
            LayoutService = layoutService??throw new ArgumentNullException(nameof(layoutService));
        }

      
        protected override bool TryUpdateProbeInternal(ProbeParameters parameters)
        {
            // The base update runs first; when it refuses, the width lines stay unchanged.
            if (!base.TryUpdateProbeInternal(parameters)) return false;
          
            // The cast throws if the parameters are of another type.
            var par = (TransLineProbeParameters) parameters;
            if (par.UpdateOnlyPositionKeepL0)
            {
                if (par.WidthLines.Count != ReferenceWidthLines.Count) throw new ArgumentOutOfRangeException(nameof(par.WidthLines), $"Expected {ReferenceWidthLines.Count} inner points, got {par.WidthLines.Count}.");
                // Only the count must match; each incoming line is re-placed by the layout service
                // relative to the current ReferenceLine at its own index, and null entries stay
                // null.
                _referenceWidthLines = CreateMovedWidthLines(LayoutService, ReferenceLine, par.WidthLines, AreWidthLinesOverEndPoints);
            }
            else
            {
                // For a full update the supplied lines are taken as they are, so the count may
                // change.
                _referenceWidthLines = par.WidthLines.ToArray();
            }
                     
            return true;
        }

       

        public void SetUniformWidth(decimal uniformWidth, IValueConverter valueConverter)
        {
            // The width lines are regenerated at their current count from the new width;
            // UniformWidth is stored only after the layout service has returned.
            _referenceWidthLines = GetWidthLines(ReferenceLine, ReferenceWidthLines.Count, uniformWidth, valueConverter);
            UniformWidth = uniformWidth;
        }

       

        internal Line3D?[] GetWidthLines(Line3D referenceLine, int count, decimal uniformWidth, IValueConverter valueConverter)
        {
            // The width is scaled by the converter's correction factor before layout; for example,
            // a width of 20 with a factor of 2.5 gives 50.0.
            var uniformWidthPx = (double)uniformWidth*valueConverter.WidthCorrectionFactor;
            // Every returned line is non-null, so uniform width resets any null entries.
            return LayoutService.GetWidthLines(referenceLine, count, uniformWidthPx, AreWidthLinesOverEndPoints).Cast<Line3D?>().ToArray();
        }

        protected override void SetL0(decimal l0, Func<Line3D, bool> mapsOutsideOfImage, IValueConverter valueConverter)
        {
            base.SetL0(l0, mapsOutsideOfImage, valueConverter);
            // Rebuilt after the base call so the width lines follow the reference line as updated
            // by the base class.
            SetUniformWidth(UniformWidth, valueConverter);
        }

        protected override void OnApiReferenceLineChanged(IValueConverter valueConverter)
        {
            base.OnApiReferenceLineChanged(valueConverter);
            // Keeps the width lines aligned with the reference line after the base class has
            // handled the API change.
            SetUniformWidth(UniformWidth, valueConverter);
        }

        /// <summary>
        /// The result has the same length as the input; null inputs leave null at that index, and
        /// each other line is placed using its index and the total count.
        /// </summary>
        private static Line3D?[] CreateMovedWidthLines(ITransLineLayoutService layoutService, Line3D axialLine, IReadOnlyList<Line3D?> widthLines, bool areWidthLinesOverEndPoints)
        {
            var res = new Line3D?[widthLines.Count];
            for (var index = 0; index < widthLines.Count; index++)
            {
                var widthLine = widthLines[index];
                if (widthLine == null) continue;
                res[index] = layoutService.PlaceWidthLineAtIndex(axialLine, (Line3D)widthLine, index, widthLines.Count, areWidthLinesOverEndPoints);
            }

            return res;
        }

        internal override void AddOptionsGroupsToManager(GalriNor.Tracking.Options.OptionsGroupManager optionsGroupManager, GlobalComputationOptions globalComputationOptions, IHasMajorImageDirection imageDirection)
        {
            // Computed before the null check below, from the major direction line.
            var patternOnXAxis = imageDirection.IsWorldLineHorizontal(GetMajorDirectionLine());
            
            if (ComputationOptions == null) throw new InvalidOperationException($"{nameof(ComputationOptions)} must be set.");

            if (IsAxialLineTracked)
            {
                // The axial group covers two points and is added only when the axial line is
                // tracked, matching ReferencePointCount.
                ComputationOptions.AddOptionsGroupToManager(2, globalComputationOptions.AxialMaxSearchDistancePx, optionsGroupManager,  patternOnXAxis);
            }
            // The transverse group always covers two points per width line, including null
            // entries, each searched up to the global transverse distance.
            TransComputationOptions.AddOptionsGroupToManager(2 * ReferenceWidthLines.Count, globalComputationOptions.TransMaxSearchDistancePx, optionsGroupManager, patternOnXAxis);
        }

        public override void ResetToRectangle(Rectangle2D worldRectangle, IValueConverter valueConverter)
        {
            base.ResetToRectangle(worldRectangle, valueConverter);
            // Width lines are regenerated at UniformWidth after the base class resets the
            // reference line to the rectangle.
            SetUniformWidth(UniformWidth, valueConverter);
        }
      

        public override void TransformAllPoints(RigidTransform3D transform)
        {
            base.TransformAllPoints(transform);
            // Both endpoints of each non-null width line are mapped with the rigid transform, and
            // a new line is stored at the same index; null entries stay null.
            for (var i = 0; i < _referenceWidthLines.Length; i++) 
            {
                if (ReferenceWidthLines[i] == null) continue;
                var widthLine = (Line3D)ReferenceWidthLines[i];
                var pt0 = transform.Map(widthLine.Pt0);
                var pt1 = transform.Map(widthLine.Pt1);
                
                _referenceWidthLines[i] = new Line3D(pt0,pt1);
            }
        }
    }
}
