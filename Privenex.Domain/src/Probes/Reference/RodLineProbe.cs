/*
 * Defines a line-shaped reference probe whose direction line, base length L0 and L0 segment count
 * determine a row of reference points laid out by an IRodLineLayoutService. Every change to the
 * geometry, L0 or the segment count ends in UpdateReferencePoints. That call asks the layout
 * service for TotalSegmentCount + 1 points and throws if it gets a different count. The layout
 * service comes from the constructor or, after deserialization, from SetValuesOnDeserialized,
 * which must run before the reference points exist. PostInitialize fills defaults after both
 * construction and deserialization, and CheckLicenseOnLoaded limits strain values and the strain
 * distribution display to what the license allows.
 */
using Privenex.Domain.Calibrations;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference.Common;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry;
using Sentinel.Licensing;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils.Logger;
using WpfCanvas.ProbeServices;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Probes.Reference
{
    [DataContract(Name = "RodLineProbe", Namespace = "")]
    public class RodLineProbe : Probe, IReadOnlyLineLikeProbe, ILengthSettable, IApiSettable, ITotalLengthSettable, IL0SubdivisionsSettable, ILineDetectable
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(RodLineProbe));

        public IRodLineLayoutService LayoutService { get; private set; }

        public override ProbeType Type => ProbeType.RodLineProbe;

        public override bool IsBackwardsComputationSupported => false;

        /// <summary>
        /// Points bound the segments, so for example 4 segments give 5 reference points.
        /// </summary>
        public override int ReferencePointCount => TotalSegmentCount + 1;

        /// <summary>
        /// Controls whether the strain value types are offered; it is set by CheckLicenseOnLoaded
        /// and reset to true before deserialization, because deserialization skips this
        /// initializer.
        /// </summary>
        private bool _strainValuesSupported = true;

        /// <summary>
        /// Computed on each read from DirectionLine, L0SegmentCount and L0, so it follows every
        /// change to them and so does ReferencePointCount.
        /// </summary>
        public int TotalSegmentCount => ExtremeLineProbe.GetTotalSegmentCount(DirectionLine, L0SegmentCount, L0);

        public double SegmentLength => ExtremeLineProbe.GetSegmentLength(L0, L0SegmentCount);

        [DataMember(Name = "L0", Order = 10, IsRequired = true)]
        public decimal L0 { get; private set; }

        [DataMember(Name = "DirectionLine", Order = 11, IsRequired = true)]
        public Line3D DirectionLine { get; private set; }

        Line3D ILineDetectable.DetectionGuidingLine => DirectionLine;

        Point3D IApiSettable.MainPoint => DirectionLine.Pt0;

        [DataMember(Name = "L0SegmentCount", Order = 12, IsRequired = true)]
        public int L0SegmentCount { get; private set; }

        [DataMember(Name = "LinearStrainThresholdPercent", Order = 13)]
        public decimal LinearStrainThresholdPercent { get; set; }

        [DataMember(Name = "VelocityThresholdPxPerFrame", Order = 14)]
        public double VelocityThresholdPxPerFrame { get; set; }

        [DataMember(Name = "PointsDistance", Order = 15)]
        public double PointsDistance { get; set; }

        [DataMember(Name = "ShowStrainDistribution", Order = 16)]
        public bool ShowStrainDistribution { get; set; }

        [DataMember(Name = "Map1DScaleRangeType", Order = 17)]
        public Methods.Values.MapScaleRangeType MapScaleRangeType
        {
            get;
            set;
        }

        [DataMember(Name = "CustomMinMapValue", Order = 18)]
        public double CustomMinMapValue { get; set; }

        [DataMember(Name = "CustomMaxMapValue", Order = 19)]
        public double CustomMaxMapValue { get; set; }

        [DataMember(Name = "TotalLengthOffset", Order = 20)]
        public decimal TotalLengthOffset { get; set; }

        [DataMember(Name = "ProbeDetectionOptions", Order = 21)]
        public SpecimenAiDetectionOptions ProbeDetectionOptions { get; set; }

        IProbeDetectionOptions ILineDetectable.ProbeDetectionOptions => ProbeDetectionOptions;

        /// <summary>
        /// Stays null until UpdateReferencePoints first runs; after deserialization that happens
        /// only in SetValuesOnDeserialized.
        /// </summary>
        public IReadOnlyList<Point3D> ReferencePoints { get; private set; }

        /// <summary>
        /// Pairs are filtered by their flag in the listed order; with includeStrains false only
        /// Length, DeltaLength, Length2X and DeltaLength2X remain.
        /// </summary>
        public static IReadOnlyCollection<ComputedValueType> RodLineValueTypes(bool includeStrains) =>
            new[]
            {
                (ComputedValueType.StrainPercent, includeStrains),
                (ComputedValueType.TrueStrainPercent, includeStrains),
                (ComputedValueType.Length, true),
                (ComputedValueType.DeltaLength, true),
                (ComputedValueType.StrainPercent2X, includeStrains),
                (ComputedValueType.TrueStrainPercent2X, includeStrains),
                (ComputedValueType.Length2X, true),
                (ComputedValueType.DeltaLength2X, true)
            }
            .Where(o => o.Item2).Select(o => o.Item1)
            .ToArray();

        public static bool CanRodLineValueTypeBeAveraged(ComputedValueType c) => false;

        internal override bool DerivativesComputed => false;

        public override IReadOnlyCollection<ComputedValueType> SupportedValueTypes => RodLineValueTypes(_strainValuesSupported);

        public RodLineProbe(string id, bool is3D, string lengthUnitName, decimal l0, Line3D directionLine, int l0SegmentCount, double pointsDistance, IRodLineLayoutService layoutService)
            : base(id, is3D, lengthUnitName)
        {
            // L0 and the direction length must be positive and the layout service must be present;
            // a failing check throws, so no probe is created.
            if (l0 <= decimal.Zero)
            {
                throw new ArgumentOutOfRangeException("L0", "L0 must be positive.");
            }

            if (directionLine.Length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(directionLine), "Direction length must be positive.");
            }

            LayoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
            L0 = l0;
            DirectionLine = directionLine;
            if (l0SegmentCount <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(l0SegmentCount), $"Minimal value for L0 segment count is 1, got {l0SegmentCount}.");
            }

            // L0 and L0SegmentCount are assigned before PostInitialize because its PointsDistance
            // default reads SegmentLength, and LayoutService before UpdateReferencePoints, which
            // calls it.
            L0SegmentCount = l0SegmentCount;
            PointsDistance = pointsDistance;
            PostInitialize();
            UpdateReferencePoints();
        }

        public override bool CheckLicenseOnLoaded(ILicenseManager licenseManager)
        {
            // Strain values count as supported exactly when the large-strain feature is reported
            // as not available.
            _strainValuesSupported = !licenseManager.IsFeatureAvailable(Feature.ProbeServicesLargeStrainMeasurements);
            bool rodLineSupported = licenseManager.IsFeatureAvailable(Feature.ProbeServicesLineProbeLicense);
            
            // The strain distribution display is turned off when high-quality display is
            // unavailable or strains are not supported.
            if (!licenseManager.IsFeatureAvailable(Feature.ProbeServicesHighQualityDisplay) || !_strainValuesSupported)
            {
                ShowStrainDistribution = false;
            }

            if (!rodLineSupported)
            {
                Log.Warn($"RodLine probe [{Id}] cannot be used with current license.");
            }

            // True when no selected computed value is a strain value, or when strains are
            // supported.
            bool strainSupported = !ComputedValueTypes.Any(item => item.IsStrainValue()) || _strainValuesSupported;

            if (!strainSupported)
            {
                Log.Warn($"RodLine probe [{Id}] contains strain computed value(s) but strain feature is not included in the current license.");
            }

            // Warnings are logged before returning, so a probe failing both checks reports both.
            return rodLineSupported && strainSupported;
        }

        private void PostInitialize()
        {
            // This decimal constructor with value 20 and scale 1 gives 2.0, so a zero or negative
            // threshold becomes 2.0 percent.
            if (LinearStrainThresholdPercent <= decimal.Zero)
            {
                LinearStrainThresholdPercent = new decimal(20, 0, 0, false, 1);
            }
            // Only negative values are replaced; a threshold of exactly 0 is kept.
            if (VelocityThresholdPxPerFrame < 0)
            {
                VelocityThresholdPxPerFrame = 1;
            }
            if (PointsDistance <= 0)
            {
                // A zero or negative spacing falls back to the length of one L0 segment.
                PointsDistance = SegmentLength;
            }
            // Keeps options already loaded and creates defaults only when they are null.
            ProbeDetectionOptions = ProbeDetectionOptions 
                ?? SpecimenAiDetectionOptions.CreateWithDefaults();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // DataContract deserialization skips field initializers, so the default of true is
            // restored here.
            _strainValuesSupported = true;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Only defaults are filled here; the layout service and reference points wait for
            // SetValuesOnDeserialized.
            PostInitialize();
        }

        internal void SetValuesOnDeserialized(IRodLineLayoutService layoutService)
        {
            // Must be called after deserialization, because LayoutService is null until then and
            // UpdateReferencePoints needs it.
            LayoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
            UpdateReferencePoints();
        }

        protected override bool TryUpdateProbeInternal(ProbeParameters parameters)
        {
            var rodLineParameters = (RodLineProbeParameters)parameters;

            // In this branch only the direction line moves; L0, the segment count and the spacing
            // keep their current values.
            if (rodLineParameters.UpdateOnlyPositionKeepL0)
            {
                // ReferencePointCount is still computed from the current, unmoved DirectionLine,
                // so the trial layout keeps the present point count.
                var refPoints = GetReferencePoints(rodLineParameters.MovedDirectionLine, ReferencePointCount, rodLineParameters.PointsDistance);
                // The moved line in the parameters is rewritten here, before the validity check,
                // so the check and the assignment both use the adjusted line.
                rodLineParameters.AdjustForEndPoints(refPoints[0], refPoints[refPoints.Count - 1]);
                if (!rodLineParameters.IsValid())
                {
                    return false;
                }
                DirectionLine = rodLineParameters.MovedDirectionLine;
            }
            else
            {
                // Validity is checked before any assignment, so a rejected update leaves the probe
                // unchanged.
                if (!rodLineParameters.IsValid())
                {
                    return false;
                }
                L0 = rodLineParameters.L0;
                DirectionLine = rodLineParameters.MovedDirectionLine;
                L0SegmentCount = rodLineParameters.L0SegmentCount;
                PointsDistance = rodLineParameters.PointsDistance;
            }

            // Reached only after a successful assignment; this throws if the layout service
            // returns the wrong point count.
            UpdateReferencePoints();
            return true;
        }

        private void UpdateReferencePoints()
        {
            // ReferencePoints is replaced before the count check, so after the exception it holds
            // the list that was returned.
            ReferencePoints = GetReferencePoints(DirectionLine, ReferencePointCount, PointsDistance);
            if (ReferencePoints.Count != ReferencePointCount)
            {
                throw new InvalidOperationException($"{ReferencePointCount} reference points expected but {ReferencePoints.Count} points received from layout service.");
            }
        }

        internal IReadOnlyList<Point3D> GetReferencePoints(Line3D directionLine, int referencePointCount, double pointsDistance)
        {
            // The layout service decides the point positions; this method only forwards the line,
            // the count and the spacing.
            return LayoutService.GetEndGroupPoints(directionLine, referencePointCount, pointsDistance);
        }

        protected override Line2D? GetMajorDirectionLine()
        {
            return DirectionLine.ToLine2D();
        }

        public override bool MapsOutsideOfImage(IPointPositionChecker checker)
        {
            return checker.MapsOutsideOfImage(DirectionLine);
        }

        public override void ResetToRectangle(Rectangle2D worldRectangle, Methods.ValueConverters.IValueConverter valueConverter)
        {
            // The probe is centered in the rectangle and its reference points are rebuilt for the
            // new line.
            DirectionLine = LineProbe.GetCenteredLine(worldRectangle).ToLine3D();
            UpdateReferencePoints();
        }

        public override void SnapToSurface(GalriNor.Types.Calibration.Stereo3D.IDisplayCoordinatesMapper3D mapper)
        {
            // When snapping fails the exception is thrown before anything is assigned, so the
            // direction line and points stay as they were.
            var updatedDirectionLine = PointPositionChecker.SnapToSurface(mapper, DirectionLine);
            if (updatedDirectionLine.HasValue)
            {
                DirectionLine = updatedDirectionLine.Value;
                UpdateReferencePoints();
            }
            else
            {
                throw new InvalidOperationException("Cannot refresh 3D position. A part of probe maps outside of image.");
            }
        }

        public override void TransformAllPoints(GalriNor.Types.Geometry.Transforms.RigidTransform3D transform)
        {
            // Both end points are mapped and the line rebuilt, then the reference points are laid
            // out again from the new line.
            var pt0 = transform.Map(DirectionLine.Pt0);
            var pt1 = transform.Map(DirectionLine.Pt1);
            DirectionLine = new Line3D(pt0, pt1);
            UpdateReferencePoints();
        }

        void ILengthSettable.SetL0(decimal l0, IPointPositionChecker checker, Methods.ValueConverters.IValueConverter valueConverter)
        {
            // The segment count and the reference point count can change with L0, so the points
            // are laid out again.
            L0 = l0;
            UpdateReferencePoints();
        }

        void ITotalLengthSettable.SetTotalLength(decimal length, IPointPositionChecker checker, Methods.ValueConverters.IValueConverter valueConverter)
        {
            SetTotalLength(length, checker.MapsOutsideOfImage);
        }

        private void SetTotalLength(decimal length, Func<Line3D, bool> mapsOutsideOfImage)
        {
            // The offset is taken off first; for example, length 50 with offset 5 asks for the end
            // point at 45 from Pt0, converted from decimal to double.
            var endPoint = DirectionLine.GetEndPointForLength((double)(length - TotalLengthOffset));
            var directionLine = new Line3D(DirectionLine.Pt0, endPoint);
            // The out-of-image check runs on the trial line, so a rejected length leaves
            // DirectionLine unchanged.
            if (mapsOutsideOfImage(directionLine))
            {
                throw new ArgumentException("Length is too large. The result line is mapped out of image.", nameof(length));
            }
            DirectionLine = directionLine;
            UpdateReferencePoints();
        }

        void IL0SubdivisionsSettable.SetL0SegmentCount(int l0SegmentCount)
        {
            // Changing the count changes TotalSegmentCount and so the number of points requested
            // from the layout service.
            L0SegmentCount = l0SegmentCount;
            UpdateReferencePoints();
        }

        void ILineDetectable.MoveLine(Line3D detectedLine, Methods.ValueConverters.IValueConverter valueConverter)
        {
            DirectionLine = detectedLine;
            UpdateReferencePoints();
        }
    }
}
