/*
 * Defines a crack probe: a guiding line along which a layout service places a set number of width
 * lines, with two reference points reported per width line, plus the update parameters used to
 * move it. The serialized state is the guiding line, line count, width, offset, thresholds and
 * display options. The width lines are not serialized. They are rebuilt through
 * GetUniformWidthLines in each method that moves or reshapes the probe. After deserialization the
 * serializer callbacks restore defaults, but SetValuesOnDeserialized must still be called to
 * supply the layout service and build the width lines before they are read.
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
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using Sentinel.Licensing;
using Utils.Logger;
using WpfCanvas.ProbeServices;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Probes.Reference
{
    [DataContract(Name = "CrackProbe", Namespace = "")]
    public class CrackProbe : Probe, ICrackThresholdSettable, IApiSettable, ILineDetectable
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CrackProbe));

        /// <summary>
        /// Pairs each value type with an include flag and keeps the flagged ones in order. With
        /// strains there are seven types; without them only crack length and the three delta-width
        /// values remain.
        /// </summary>
        public static IReadOnlyCollection<ComputedValueType> CrackProbeValueTypes(bool includeStrains) =>
            new[]
            {
                (ComputedValueType.CrackLength, true),
                (ComputedValueType.MinTransStrainPercent, includeStrains),
                (ComputedValueType.MaxTransStrainPercent, includeStrains),
                (ComputedValueType.AverageTransStrainPercent, includeStrains),
                (ComputedValueType.MinDeltaWidth, true),
                (ComputedValueType.MaxDeltaWidth, true),
                (ComputedValueType.AverageDeltaWidth, true)
            }.Where(o => o.Item2).Select(o => o.Item1).ToArray();

        /// <summary>
        /// Returns false for every value type; the parameter is ignored.
        /// </summary>
        public static bool CanCrackProbeValueTypeBeAveraged(ComputedValueType _) => false;

        #region Properties

        public override ProbeType Type => ProbeType.CrackProbe;

        public override bool IsBackwardsComputationSupported => false;

        /// <summary>
        /// Two points per width line, so the default of 20 lines reports 40.
        /// </summary>
        public override int ReferencePointCount => 2 * LineCount;

        [DataMember(Name = "GuidingLine", Order = 10, IsRequired = true)]
        public Line3D GuidingLine { get; private set; }

        Line3D ILineDetectable.DetectionGuidingLine => GuidingLine;

        [DataMember(Name = "LineCount", Order = 11, IsRequired = true)]
        public int LineCount { get; private set; }

        [DataMember(Name = "UniformWidth", Order = 12, IsRequired = true)]
        public decimal UniformWidth { get; private set; }

        [DataMember(Name = "StartOffset", Order = 13)]
        public decimal StartOffset { get; private set; }

        /// <summary>
        /// The stored member name differs from the property name. The data member name is what
        /// appears in saved data, so changing it would leave values in existing data unread.
        /// </summary>
        [DataMember(Name = "CrackStrainThresholdPercent", Order = 14)]
        public decimal CrackStrainStartThresholdPercent { get; set; }

        [DataMember(Name = "CrackStrainEndThresholdPercent", Order = 22)]
        public decimal CrackStrainEndThresholdPercent { get; set; }

        [DataMember(Name = "CrackAbsoluteExtensionThreshold", Order = 15)]
        public decimal CrackAbsoluteExtensionStartThreshold { get; set; }

        [DataMember(Name = "CrackAbsoluteExtensionEndThreshold", Order = 24)]
        public decimal CrackAbsoluteExtensionEndThreshold { get; set; }

        [DataMember(Name = "UseAbsoluteThreshold", Order = 16)]
        public bool UseAbsoluteThreshold { get; set; }

        [DataMember(Name = "InterpolationDegree", Order = 17)]
        public int InterpolationDegree { get; set; }

        [DataMember(Name = "DetectEdgesAtStart", Order = 18)]
        public bool DetectEdgesAtStart { get; set; }

        /// <summary>
        /// Nullable and private, so data written without this member deserializes as null.
        /// PostInitialize then fills in true, and the public getter throws while the value is still
        /// null.
        /// </summary>
        [DataMember(Name = "ShowWidthLines", Order = 19)]
        private bool? _showWidthLines;

        [DataMember(Name = "EdgeDetection", Order = 20)]
        public EdgeDetectionOptions EdgeDetection { get; set; }

        [DataMember(Name = "ShowAxialLine", Order = 21)]
        private bool? _showAxialLine;

        public bool ShowWidthLines
        {
            get => _showWidthLines ?? throw new InvalidOperationException("Must be initialized.");
            set => _showWidthLines = value;
        }

        public bool ShowAxialLine
        {
            get => _showAxialLine ?? throw new InvalidOperationException("Must be initialized.");
            set => _showAxialLine = value;
        }

        /// <summary>
        /// The null-forgiving initializer only runs on construction. A deserialized instance gets
        /// its value from the data or from PostInitialize.
        /// </summary>
        [DataMember(Name = "ProbeDetectionOptions", Order = 23)]
        public SpecimenAiDetectionOptions ProbeDetectionOptions { get; set; } = null!;

        IProbeDetectionOptions ILineDetectable.ProbeDetectionOptions => ProbeDetectionOptions;

        public IReadOnlyList<Line3D> ReferenceWidthLines => _referenceWidthLines;

        /// <summary>
        /// Takes the middle of the first width line, so it fails before the width lines are built
        /// or if the layout produced none.
        /// </summary>
        Point3D IApiSettable.MainPoint => ReferenceWidthLines[0].GetMiddlePoint();

        /// <summary>
        /// Starts true and is reset to true before deserialization. It decides whether
        /// SupportedValueTypes includes the three strain types.
        /// </summary>
        private bool _strainValuesSupported = true;

        [DataMember(Name = "ShowCrackLine", Order = 25)]
        public bool ShowCrackLine { get; set; } = true;

        internal override bool DerivativesComputed => false;

        public override IReadOnlyCollection<ComputedValueType> SupportedValueTypes =>
            CrackProbeValueTypes(_strainValuesSupported);

        #endregion Properties

        #region Constructors

        public CrackProbe(string id, bool is3D, string lengthUnitName, decimal startOffset, Line3D guidingLine,
            int lineCount, decimal uniformWidth, ICrackProbeLayoutService layoutService)
            : base(id, is3D, lengthUnitName)
        {
            // Only the guiding line and line count are rejected here. A non-positive width or a
            // negative offset is replaced with a default in PostInitialize instead.
            if (guidingLine.Length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(guidingLine), "Line length must be positive.");
            }

            if (lineCount < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(lineCount),
                    $"At least 2 width line are needed, got {lineCount}.");
            }

            GuidingLine = guidingLine;
            UniformWidth = uniformWidth;
            LineCount = lineCount;
            StartOffset = startOffset;
            // Must be set before the width lines are computed, because GetUniformWidthLines calls
            // this service.
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
            // Runs before the width lines are built, so the layout sees the clamped offset and the
            // defaulted width; for example, a width of -3 becomes 10.
            PostInitialize();

            _referenceWidthLines = GetUniformWidthLines(GuidingLine, (double)UniformWidth);
        }

        #endregion Constructors

        public override bool CheckLicenseOnLoaded(ILicenseManager licenseManager)
        {
            _strainValuesSupported =
                !licenseManager.IsFeatureAvailable(Feature.CrackProbeStrainValues);

            var availableByBase = licenseManager.IsFeatureAvailable(Feature.CrackProbe);

            if (!availableByBase)
            {
                Log.Warn($"Crack probe [{Id}] cannot be used with current license.");
            }

            // True when no configured value type is a strain value, or when strain values are
            // supported. Both this and the base crack feature must hold for the probe to load, and
            // each failure is logged separately.
            var valueTypesAreAllowed = ComputedValueTypes.Any(item => item.IsStrainValue()) == false
                                       || _strainValuesSupported;

            if (!valueTypesAreAllowed)
            {
                Log.Warn(
                    $"Crack probe [{Id}] has strain value types but the license does not support strain values.");
            }

            return availableByBase && valueTypesAreAllowed;
        }

        /// <summary>
        /// Replaces unset or out-of-range values with defaults. It runs from the constructor and
        /// after deserialization, so it must work on a partly filled instance. A LineCount below 2
        /// can only reach here from stored data, since the constructor rejects it.
        /// </summary>
        private void PostInitialize()
        {
            if (LineCount < 2)
            {
                LineCount = 20;
            }

            if (InterpolationDegree < 1)
            {
                InterpolationDegree = 1;
            }

            if (StartOffset < 0)
            {
                StartOffset = 0;
            }

            if (UniformWidth <= 0)
            {
                UniformWidth = 10;
            }

            if (CrackStrainStartThresholdPercent <= 0)
            {
                CrackStrainStartThresholdPercent = 0.25m;
            }

            if (CrackAbsoluteExtensionStartThreshold <= 0)
            {
                CrackAbsoluteExtensionStartThreshold = 0.25m;
            }

            // End thresholds fall back to the start thresholds after those have received their own
            // defaults. A stored start of 0.4 with an end of 0 gives an end of 0.4; with nothing
            // stored, both become 0.25.
            if (CrackStrainEndThresholdPercent <= 0)
            {
                CrackStrainEndThresholdPercent = CrackStrainStartThresholdPercent;
            }

            if (CrackAbsoluteExtensionEndThreshold <= 0)
            {
                CrackAbsoluteExtensionEndThreshold = CrackAbsoluteExtensionStartThreshold;
            }

            _showWidthLines ??= true;
            _showAxialLine ??= true;

            EdgeDetection ??= new();

            ProbeDetectionOptions ??= SpecimenAiDetectionOptions.CreateWithDefaults();
        }

        /// <summary>
        /// The data contract serializer runs no constructors or field initializers, so these
        /// defaults are set here before the members are read. ShowCrackLine stays true when the
        /// stored data lacks it.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            ShowCrackLine = true;
            _strainValuesSupported = true;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Leaves the layout service and the width lines unset; SetValuesOnDeserialized
            // supplies them.
            PostInitialize();
        }

        /// <summary>
        /// Must follow deserialization before any width line, MainPoint or geometry change is used,
        /// since those rely on the service or on the built lines.
        /// </summary>
        internal void SetValuesOnDeserialized(ICrackProbeLayoutService layoutService)
        {
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
            _referenceWidthLines = GetUniformWidthLines(GuidingLine, (double)UniformWidth);
        }

        protected override bool TryUpdateProbeInternal(ProbeParameters parameters)
        {
            // A direct cast, so a parameters object of any other type throws instead of returning
            // false.
            CrackProbeParameters crackParameters = (CrackProbeParameters)parameters;

            // An invalid request returns false and leaves every property unchanged.
            if (!crackParameters.IsValid())
            {
                return false;
            }

            GuidingLine = crackParameters.MovedGuidingLine;

            // Width and offset are taken as given here. PostInitialize does not run again, so its
            // defaults are not reapplied.
            UniformWidth = crackParameters.ChangedWidth;
            LineCount = crackParameters.LineCount;
            StartOffset = crackParameters.ChangedOffset;

            // Rebuilt last because GetUniformWidthLines reads the new LineCount and StartOffset
            // from the properties just set.
            _referenceWidthLines = GetUniformWidthLines(GuidingLine, (double)UniformWidth);

            return true;
        }

        /// <summary>
        /// Updates only the pair chosen by isAbsolute and leaves the other pair unchanged. A
        /// missing end threshold copies the start, so (false, 0.3, null) sets both strain
        /// thresholds to 0.3 and switches to relative thresholds.
        /// </summary>
        void ICrackThresholdSettable.SetThreshold(bool isAbsolute, decimal threshold0, decimal? threshold1)
        {
            if (isAbsolute)
            {
                CrackAbsoluteExtensionStartThreshold = threshold0;
                CrackAbsoluteExtensionEndThreshold = threshold1 ?? threshold0;
            }
            else
            {
                CrackStrainStartThresholdPercent = threshold0;
                CrackStrainEndThresholdPercent = threshold1 ?? threshold0;
            }

            UseAbsoluteThreshold = isAbsolute;
        }

        #region Implementation Details

        private ICrackProbeLayoutService _layoutService;

        private Line3D[] _referenceWidthLines;

        /// <summary>
        /// Offset and count come from the current properties, while the line and width are
        /// arguments. The decimal offset is converted to double for the layout service.
        /// </summary>
        internal Line3D[] GetUniformWidthLines(Line3D guidingLine, double uniformWidth)
        {
            return _layoutService.GetWidthLines((double)StartOffset, guidingLine, LineCount, uniformWidth);
        }

        protected override Line2D? GetMajorDirectionLine()
        {
            return GuidingLine.ToLine2D();
        }

        #endregion Implementation Details

        public override bool MapsOutsideOfImage(IPointPositionChecker checker)
        {
            return checker.MapsOutsideOfImage(GuidingLine);
        }

        /// <summary>
        /// Centres the guiding line in the rectangle and keeps the width, count and offset.
        /// </summary>
        public override void ResetToRectangle(Rectangle2D worldRectangle, IValueConverter valueConverter)
        {
            GuidingLine = LineProbe.GetCenteredLine(worldRectangle).ToLine3D();
            _referenceWidthLines = GetUniformWidthLines(GuidingLine, (double)UniformWidth);
        }

        public override void SnapToSurface(IDisplayCoordinatesMapper3D mapper)
        {
            // On failure the probe is left unchanged and the call throws.
            Line3D? lineSnap = PointPositionChecker.SnapToSurface(mapper, GuidingLine);

            if (lineSnap != null)
            {
                GuidingLine = lineSnap.Value;
                _referenceWidthLines = GetUniformWidthLines(GuidingLine, (double)UniformWidth);
            }
            else
            {
                throw new InvalidOperationException("Cannot refresh 3D position. A part of probe maps outside of image.");
            }
        }

        public override void TransformAllPoints(RigidTransform3D transform)
        {
            // Only the two guiding-line end points are mapped. The width lines are then laid out
            // again around the moved line rather than transformed.
            var pt0 = transform.Map(GuidingLine.Pt0);
            var pt1 = transform.Map(GuidingLine.Pt1);
            GuidingLine = new Line3D(pt0, pt1);
            _referenceWidthLines = GetUniformWidthLines(GuidingLine, (double)UniformWidth);
        }

        void ILineDetectable.MoveLine(Line3D detectedLine, IValueConverter valueConverter)
        {
            // The detected line replaces the guiding line as it is, with no length or validity
            // check.
            GuidingLine = detectedLine;
            _referenceWidthLines = GetUniformWidthLines(GuidingLine, (double)UniformWidth);
        }
    }

    /// <summary>
    /// Requested new crack-probe geometry, which TryUpdateProbeInternal applies only when IsValid
    /// holds.
    /// </summary>
    public class CrackProbeParameters : ProbeParameters
    {
        public Line3D MovedGuidingLine { get; }
        public int LineCount { get; }
        public decimal ChangedWidth { get; }
        public decimal ChangedOffset { get; }

        public CrackProbeParameters(Line3D movedGuidingLine, int lineCount, decimal changedWidth, decimal changedOffset,
            bool updateOnlyPositionKeepL0, IDisplayCoordinatesMapper mapper) : base(updateOnlyPositionKeepL0, mapper)
        {
            MovedGuidingLine = movedGuidingLine;
            LineCount = lineCount;
            ChangedWidth = changedWidth;
            ChangedOffset = changedOffset;
        }

        public override bool IsValid()
        {
            // Mirrors the constructor's minimum of two width lines; width and offset are not
            // checked.
            return LineCount >= 2 && IsValidLine(MovedGuidingLine);
        }
    }
}
