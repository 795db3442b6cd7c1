using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GalriNor.Types.Calibration.Stereo3D;
using Privenex.Domain.Calibrations;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes.Reference.Common;
using Sentinel.Licensing;
using Privenex.Domain.Computation;
using WpfCanvas.ProbeServices;
using Privenex.Domain.Methods;
using Utils.Logger;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Probes.Reference
{
    /// <summary>
    /// Represents a virtual measurement probe along a 3D line. The probe is defined by one main line (<see cref="DirectionLine"/>),
    /// which defines the measured strain direction and one control segment (<see cref="L0"/>). The active segment
    /// is determined by a set of <see cref="ReferencePoints"/> uniformly distributed along the main line with
    /// the segment length equal to <see cref="L0"/>. See also <seealso cref="ReferencePointsMask"/> and <see cref="L0LineCount"/>
    /// to get the number of used (i.e. shown) points.
    /// </summary>
    [DataContract(Name = "ExtremeLineProbe", Namespace = "")]
    public class ExtremeLineProbe : Probe,
        IReadOnlyExtremeLineProbe,
        ILengthSettable, ILineDetectable,
        IApiSettable, ITotalLengthSettable, IL0SubdivisionsSettable
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ExtremeLineProbe));

        private IExtremeLineLayoutService _layoutService;

        [DataMember(Order = 12, Name = "AverageUntilStrainPercentReached")]
        private decimal? _averageUntilAbsStrainPercentReached = null;

        /// <summary>
        /// Length value of the L0-segment corresponding to the initial configuration.
        /// </summary>
        [DataMember(Order = 10, Name = "L0")]
        public decimal L0 { get; private set; }

        /// <summary>
        /// Contains start point and end point of the line whose segments represent L0.
        /// </summary>
        [DataMember(Order = 11, Name = "ReferenceLine", IsRequired = true)]
        public Line3D DirectionLine { get; private set; }

        Line3D ILineDetectable.DetectionGuidingLine => DirectionLine;

        Point3D IApiSettable.MainPoint => DirectionLine.Pt0;

        /// <summary>
        /// Returns <see cref="ProbeType.ExtremeLineProbe"/>
        /// </summary>
        public override ProbeType Type => ProbeType.ExtremeLineProbe;

        /// <summary>
        /// Returns false.
        /// </summary>
        public override bool IsBackwardsComputationSupported => false;

        /// <summary>
        /// Returns the number of reference points in <see cref="ReferencePoints"/>.
        /// Note that many of these points are contained within a single L0 segment
        /// and therefore provide identically the same computed value.
        /// </summary>
        public override int ReferencePointCount => TotalSegmentCount + 1;

        /// <summary>
        /// Returns the number of L0 segments, i.e. a number of accessible lines with the probe.
        /// </summary>
        public int L0LineCount => GetL0LineCount(L0SegmentCount, TotalSegmentCount);

        internal static int GetL0LineCount(int l0SegmentCount, int totalSegmentCount)
        {
            // Number of L0-wide windows that fit when sliding one segment at a time. Example: 10
            // total segments with L0SegmentCount 4 gives 7 lines; if L0 is longer than the whole
            // line the result is clamped to 0.
            var result = totalSegmentCount - l0SegmentCount + 1;
            return result < 1 ? 0 : result;
        }

        /// <summary>
        /// Gets or sets a value of strain percentage at which the L0-segment mode should change to average-length mode.
        /// </summary>
        public decimal? LinearStrainThresholdPercent
        {
            get => _averageUntilAbsStrainPercentReached;
            set
            {
                // A null value compares false and is accepted, which turns the threshold off.
                if (value < 0m) throw new ArgumentOutOfRangeException(nameof(LinearStrainThresholdPercent), "Value must be positive.");
                _averageUntilAbsStrainPercentReached = value;
            }
        }

        /// <summary>
        /// The count of individual segments (distances between reference points) that fit into the <see cref="L0"/> length.
        /// </summary>
        [DataMember(Order = 13, Name = nameof(L0SegmentCount), IsRequired = true)]
        public int L0SegmentCount { get; private set; }

        /// <summary>
        /// Gets or sets a value determining whether to stop tracking the probe (i.e. take literally <see cref="MovedProbeResult.StopTracking"/> flag)
        /// if one tracked point is lost.
        /// </summary>
        [DataMember(Order = 14, Name = nameof(StopTrackingWhenLost))]
        public bool StopTrackingWhenLost { get; set; }

        /// <summary>
        /// Gets or sets a value determining whether to track moves of all points along the <see cref="DirectionLine"/>.
        /// </summary>
        [DataMember(Order = 15, Name = nameof(ComputeAllPoints))]
        public bool ComputeAllPoints { get; set; }

        /// <summary>
        /// Gets or sets a value describing the settings of the tracker of particular probe points.
        /// </summary>
        [DataMember(Order = 16, Name = nameof(TensileTrackerOptions))]
        public TensileTrackerOptions TensileTrackerOptions { get; set; }

        /// <summary>
        /// Gets or sets a value determining whether to display strains through whole <see cref="DirectionLine"/>.
        /// </summary>
        [DataMember(Order = 17, Name = nameof(ShowStrainDistribution))]
        public bool ShowStrainDistribution { get; set; } = false;

        /// <summary>
        /// Gets or sets a value determining how is the range of color palette determined from the lowest and highest value
        /// for the given line probe during time.
        /// </summary>
        [DataMember(Order = 18, Name = "Map1DScaleRangeType")]
        public MapScaleRangeType MapScaleRangeType { get; set; }

        /// <summary>
        /// Gets or sets the custom value applied to the low limit of the map value range.
        /// </summary>
        [DataMember(Order = 19, Name = nameof(CustomMinMapValue))]
        public double CustomMinMapValue { get; set; }
        /// <summary>
        /// Gets or sets the custom value applied to the upper limit of the map value range.
        /// </summary>
        [DataMember(Order = 20, Name = nameof(CustomMaxMapValue))]
        public double CustomMaxMapValue { get; set; }

        /// <summary>
        /// Gets or sets value for the offset used when computing total length (a feedback from FEM solver).
        /// </summary>
        [DataMember(Order = 21, Name = nameof(TotalLengthOffset))]
        public decimal TotalLengthOffset { get; set; }

        /// <summary>
        /// Gets or sets the settings for the specimen detection when moving probe to a new position.
        /// </summary>
        [DataMember(Order = 22, Name = nameof(ProbeDetectionOptions))]
        public SpecimenAiDetectionOptions ProbeDetectionOptions { get; set; }

        IProbeDetectionOptions ILineDetectable.ProbeDetectionOptions => ProbeDetectionOptions;

        /// <summary>
        /// Gets a value determining the count of individual segments (distances between reference points) that fit
        /// into the whole <see cref="DirectionLine"/>.
        /// </summary>
        public int TotalSegmentCount => GetTotalSegmentCount(DirectionLine, L0SegmentCount, L0);

        internal static int GetTotalSegmentCount(Line3D directionLine, int l0SegmentCount, decimal l0)
            => (int)(directionLine.Length / GetSegmentLength(l0, l0SegmentCount));

        /// <summary>
        /// Gets a single segment length in reality space coordinates.
        /// </summary>
        public double SegmentLength => GetSegmentLength(L0, L0SegmentCount);

        internal static double GetSegmentLength(decimal l0, int l0SegmentCount)
            => (double)l0 / l0SegmentCount;

        /// <summary>
        /// Returns a list of points, where some contained point coordinates are visible representation of the probe.
        /// </summary>
        public IReadOnlyList<Point3D> ReferencePoints { get; private set; }

        /// <summary>
        /// Gets the information whether a particular point in <see cref="ReferencePoints"/> at the same index serves only as I-point.
        /// In this case, the value `index` is associated with the end of L0-segment (start at 0) and `index-1` is represented by the same value.
        /// </summary>
        public IReadOnlyList<bool> ReferencePointsMask => _referencePointsMask;
        private bool[] _referencePointsMask;

        /// <summary>
        /// Determines value types in the given list valid for new line in 3D probe over
        /// a new range.
        /// </summary>
        public static IReadOnlyCollection<ComputedValueType> ExtremeLineValueTypes(bool includeStrain) => new[]
        {
            (ComputedValueType.AverageStrainPercent, includeStrain),
            (ComputedValueType.AverageTrueStrainPercent, includeStrain),
            (ComputedValueType.AverageLength, true),
            (ComputedValueType.AverageDeltaLength, true),
            (ComputedValueType.ActiveSegmentIndex, true),
            (ComputedValueType.StrainPercent, includeStrain),
            (ComputedValueType.TrueStrainPercent, includeStrain),
            (ComputedValueType.Length, true),
            (ComputedValueType.DeltaLength, true),

            (ComputedValueType.AverageStrainPercent2X, includeStrain),
            (ComputedValueType.AverageTrueStrainPercent2X, includeStrain),
            (ComputedValueType.AverageLength2X, true),
            (ComputedValueType.AverageDeltaLength2X, true),
            (ComputedValueType.ActiveSegmentIndex2X, true),
            (ComputedValueType.StrainPercent2X, includeStrain),
            (ComputedValueType.TrueStrainPercent2X, includeStrain),
            (ComputedValueType.Length2X, true),
            (ComputedValueType.DeltaLength2X, true)

        }.Where(o => o.Item2).Select(o => o.Item1).ToArray();

        /// <summary>
        /// Determines, whether the given value type can be averaged using the spacing probe.
        /// </summary>
        public static bool CanExtremeLineValueTypeBeAveraged(ComputedValueType valueType) => valueType switch
        {
            ComputedValueType.AverageStrainPercent => true,
            ComputedValueType.AverageTrueStrainPercent => true,
            ComputedValueType.AverageLength => true,
            ComputedValueType.AverageDeltaLength => true,
            ComputedValueType.StrainPercent => true,
            ComputedValueType.TrueStrainPercent => true,
            ComputedValueType.Length => true,
            ComputedValueType.DeltaLength => true,
            _ => false
        };

        internal override bool DerivativesComputed => false;

        /// <summary>
        /// Return the list of supported computed values.
        /// </summary>
        public override IReadOnlyCollection<ComputedValueType> SupportedValueTypes => ExtremeLineValueTypes(_strainValuesSupported);

        private bool _strainValuesSupported = true;

        public ExtremeLineProbe(
            string id,
            bool is3D,
            string lengthUnitName,
            decimal l0,
            Line3D directionLine,
            int l0SegmentCount,
            IExtremeLineLayoutService layoutService)
            : base(id, is3D, lengthUnitName)
        {
            // These checks keep GetSegmentLength and GetTotalSegmentCount away from zero or
            // negative inputs.
            if (l0 <= 0m) throw new ArgumentOutOfRangeException("L0", "L0 must be positive.");
            if (directionLine.Length <= 0.0) throw new ArgumentOutOfRangeException(nameof(directionLine), "Direction length must be positive.");
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));

            L0 = l0;
            DirectionLine = directionLine;

            if (l0SegmentCount <= 0) throw new ArgumentOutOfRangeException(nameof(l0SegmentCount), $"Minimal value for L0 segment count is 1, got {l0SegmentCount}.");
            L0SegmentCount = l0SegmentCount;

            // PostInitialize must run before UpdatePointsAndMasks so that the options objects and
            // the L0 fallback are in place.
            PostInitialize();
            UpdatePointsAndMasks();
        }

        public override bool CheckLicenseOnLoaded(ILicenseManager licenseManager)
        {
            // Strain values are turned off whenever the StandardLegacyFEM feature is present, even
            // though the remaining checks still run.
            _strainValuesSupported = !licenseManager.IsFeatureAvailable(Feature.StandardLegacyFEM);
            var isAvailable = licenseManager.IsFeatureAvailable(Feature.SpecimenTracking);

            // Point prediction and outlier correction need the additional TensileSpecimenTracking
            // feature on top of SpecimenTracking.
            if (TensileTrackerOptions.PointPredictionEnabled || TensileTrackerOptions.OutlierCorrectionEnabled)
            {
                isAvailable &= licenseManager.IsFeatureAvailable(Feature.TensileSpecimenTracking);
            }

            // Strain distribution is forced off when either the display feature is missing or
            // strain values are disabled, so a loaded probe never shows strain it cannot supply.
            if (!licenseManager.IsFeatureAvailable(Feature.ExtremeLineProbeFemStrainDistributionDisplay) || !_strainValuesSupported)
            {
                // strain distribution is disabled in probe if the feature does not fit with license
                ShowStrainDistribution = false;
            }

            if (!isAvailable)
            {
                Log.Warn("ExtremeLine probe [" + Id + "] cannot be used with current license.");
            }

            // This is true when no selected value is a strain value, so non-strain probes pass
            // regardless of licence.
            var isValueTypesWithStrainAvailable = !ComputedValueTypes.Any(item => item.IsStrainValue()) || _strainValuesSupported;
            if (!isValueTypesWithStrainAvailable)
            {
                Log.Warn("ExtremeLine probe [" + Id + "] contains strain computed value(s) but strain feature is not included in the current license.");
            }

            // The non-short-circuit & is used so that both checks have already logged their
            // warnings before the result is combined.
            return isAvailable & isValueTypesWithStrainAvailable;
        }

        private void PostInitialize()
        {
            // This fallback applies mainly to deserialized data that lacks L0, since the
            // constructor rejects non-positive values earlier.
            if (L0 == 0)
            {
                L0 = 20m;
            }

            // Negative thresholds can only arrive through deserialization, which writes the
            // backing field directly and bypasses the setter's check. They are made positive here
            // instead of being rejected.
            if (LinearStrainThresholdPercent < 0)
            {
                LinearStrainThresholdPercent = Math.Abs(LinearStrainThresholdPercent.Value);
            }
            // Showing the strain distribution needs every point tracked, so it forces
            // ComputeAllPoints on.
            if (ShowStrainDistribution)
            {
                ComputeAllPoints = true;
            }
            TensileTrackerOptions ??= new TensileTrackerOptions();
            ProbeDetectionOptions ??= SpecimenAiDetectionOptions.CreateWithDefaults();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // Deserialization does not run field initializers, so the default is restored here
            // before the licence check may lower it.
            _strainValuesSupported = true;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Points and mask are not rebuilt here because the layout service is not available
            // yet; SetValuesOnDeserialized has to be called afterwards.
            PostInitialize();
        }

        internal void SetValuesOnDeserialized(IExtremeLineLayoutService layoutService)
        {
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
            UpdatePointsAndMasks();
        }

        protected override bool TryUpdateProbeInternal(ProbeParameters parameters)
        {
            var paraGeneric = (ExtremeLineProbeParameters)parameters;

            if (paraGeneric.UpdateOnlyPositionKeepL0)
            {
                // Only the line is moved, while the current point count and segment length are
                // kept, so L0 and its subdivision stay unchanged. The first and last laid-out
                // points are passed back so the parameters can adjust to the actual end points
                // before validation.
                var movedPoints = _layoutService.DistributePointsUniformly(paraGeneric.MovedDirectionLine, ReferencePointCount, SegmentLength);

                paraGeneric.AdjustForEndPoints(movedPoints[0], movedPoints[movedPoints.Length - 1]);

                // Validation runs after the end-point adjustment, so it checks the adjusted
                // parameters. On failure the probe state is left untouched.
                if (!paraGeneric.IsValid()) return false;

                DirectionLine = paraGeneric.MovedDirectionLine;
            }
            else
            {
                // All three values are assigned only after validation passes, so a rejected update
                // never leaves the probe partly changed.
                if (!paraGeneric.IsValid()) return false;

                L0 = paraGeneric.L0;
                DirectionLine = paraGeneric.MovedDirectionLine;
                L0SegmentCount = paraGeneric.L0SegmentCount;
            }

            UpdatePointsAndMasks();
            return true;
        }

        private void UpdatePointsAndMasks()
        {
            ReferencePoints = GetReferencePoints(DirectionLine, ReferencePointCount, SegmentLength);
            // The layout service is asked for exactly ReferencePointCount points; the mask
            // indexing below relies on that count, so a mismatch is rejected before the mask is
            // built.
            if (ReferencePoints.Count != ReferencePointCount)
            {
                throw new InvalidOperationException($"{ReferencePointCount} reference points expected but {ReferencePoints.Count} points received from layout service.");
            }

            // The mask is rebuilt from scratch, so points left unmarked by the loop are always
            // false. If L0LineCount is 0 the whole mask is false.
            _referencePointsMask = new bool[ReferencePointCount];
            // Each L0 line i runs from point i to point i + L0SegmentCount, so only window
            // endpoints are marked true. Example: L0SegmentCount 4 and 10 total segments mark
            // points 0..10 (every point), while L0SegmentCount 8 and 10 total segments mark 0, 1,
            // 2, 8, 9 and 10.
            for (int i = 0; i < L0LineCount; ++i)
            {
                var a = i;
                var b = i + L0SegmentCount;

                _referencePointsMask[a] = true;
                _referencePointsMask[b] = true;
            }
        }

        internal Point3D[] GetReferencePoints(Line3D directionLine, int pointCount, double segmentLength)
            => _layoutService.DistributePointsUniformly(directionLine, pointCount, segmentLength);

        /// <summary>
        /// Returns <see cref="DirectionLine"/> as <see cref="Line2D"/>.
        /// </summary>
        protected override Line2D? GetMajorDirectionLine() => DirectionLine.ToLine2D();

        public override bool MapsOutsideOfImage(IPointPositionChecker checker)
            => checker.MapsOutsideOfImage(DirectionLine);

        public override void ResetToRectangle(Rectangle2D worldRectangle, IValueConverter valueConverter)
        {
            // Only the line is replaced here; L0 and the segment count are kept.
            DirectionLine = LineProbe.GetCenteredLine(worldRectangle).ToLine3D();
            UpdatePointsAndMasks();//may throw
        }

        public override void SnapToSurface(IDisplayCoordinatesMapper3D mapper)
            => throw new NotSupportedException("Extreme line probe is not supported in 3D");

        public override void TransformAllPoints(RigidTransform3D transform)
        {
            // Only the two end points are mapped; reference points are laid out again from the new
            // line rather than transformed one by one.
            var pt0 = transform.Map(DirectionLine.Pt0);
            var pt1 = transform.Map(DirectionLine.Pt1);

            DirectionLine = new Line3D(pt0, pt1);

            UpdatePointsAndMasks();//may throw
        }

        void ILengthSettable.SetL0(decimal l0, IPointPositionChecker checker, IValueConverter valueConverter)
        {
            // No range check is made here, unlike in the constructor, so a non-positive L0 reaches
            // the segment computations.
            L0 = l0;
            UpdatePointsAndMasks();//may throw
        }

        void ITotalLengthSettable.SetTotalLength(decimal length, IPointPositionChecker checker, IValueConverter valueConverter)
            => SetTotalLength(length, checker.MapsOutsideOfImage);

        private void SetTotalLength(decimal length, Func<Line3D, bool> mapsOutsideOfImage)
        {
            // The stored offset is subtracted so that the requested total length includes it. Pt0
            // stays fixed and only the end point moves along the current direction.
            var newEndPoint = DirectionLine.GetEndPointForLength((double)(length - TotalLengthOffset));
            var movedLine = new Line3D(DirectionLine.Pt0, newEndPoint);

            // The check runs before any assignment, so a line that would map outside the image
            // leaves the probe unchanged.
            if (mapsOutsideOfImage(movedLine)) throw new ArgumentException("Length is too large. The result line is mapped out of image.", nameof(length));

            DirectionLine = movedLine;
            UpdatePointsAndMasks();//may throw
        }

        void IL0SubdivisionsSettable.SetL0SegmentCount(int l0SegmentCount)
        {
            // This setter has no lower bound check, unlike the constructor.
            L0SegmentCount = l0SegmentCount;
            UpdatePointsAndMasks();//may throw
        }

        void ILineDetectable.MoveLine(Line3D detectedLine, IValueConverter valueConverter)
        {
            DirectionLine = detectedLine;
            UpdatePointsAndMasks();//may throw
        }
    }
}
