/*
 * Defines a rosette probe: a centre point and shape settings from which a layout service generates
 * reference points and edge index pairs, plus the parameters used to move it. Only the centre and
 * the shape settings are serialized. Points and edges are rebuilt by UpdateReferencePoints in each
 * method that moves the probe and in SetValuesOnDeserialized, which must run after deserialization
 * to supply the layout service. A stored inner-hole percentage, if present, is converted into
 * InnerRadius on load.
 */
using System;
using System.Collections.Generic;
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

namespace Privenex.Domain.Probes.Reference
{
    [DataContract(Name = "RosetteProbe", Namespace = "")]
    public class RosetteProbe : Probe
    {

        private static readonly ILogger Log = LogManager.GetLogger(typeof(RosetteProbe));

        /// <summary>
        /// Fifteen types: the average, minimum and maximum of each of five area deltas. The list is
        /// fixed and does not depend on licensing.
        /// </summary>
        public static IReadOnlyCollection<ComputedValueType> RosetteProbeValueTypes { get; } =
            new[]
            {
                ComputedValueType.AreaAvgDeltaX,
                ComputedValueType.AreaMinDeltaX,
                ComputedValueType.AreaMaxDeltaX,
                ComputedValueType.AreaAvgDeltaY,
                ComputedValueType.AreaMinDeltaY,
                ComputedValueType.AreaMaxDeltaY,
                ComputedValueType.AreaAvgDeltaXY,
                ComputedValueType.AreaMinDeltaXY,
                ComputedValueType.AreaMaxDeltaXY,
                ComputedValueType.AreaAvgDeltaRho,
                ComputedValueType.AreaMinDeltaRho,
                ComputedValueType.AreaMaxDeltaRho,
                ComputedValueType.AreaAvgDeltaPhi,
                ComputedValueType.AreaMinDeltaPhi,
                ComputedValueType.AreaMaxDeltaPhi,
            };


        /// <summary>
        /// Gets the reference points of the rosette layout
        /// </summary>
        public IReadOnlyList<Point3D> ReferencePoints { get; private set; } = new List<Point3D>();

        /// <summary>
        /// Gets the list of edge (segment) indices between points
        /// </summary>
        public IReadOnlyList<(int, int)> EdgeIndices { get; private set; } = Array.Empty<(int, int)>();

        #region Constructors

        public RosetteProbe(string id, bool is3D, string lengthUnitName, Point3D centerPoint,
            double rosetteRadius, int radialsCount, int ringCount, double ringGradient, double innerRadius, IRosetteProbeLayoutService layoutService)
            : base(id, is3D, lengthUnitName)
        {
            // Assigned first because UpdateReferencePoints calls the service, and all shape values
            // are set before that call reads them.
            _layoutService = layoutService;

            CenterPoint = centerPoint;
            RosetteRadius = rosetteRadius;
            RadialsCount = radialsCount;
            RingCount = ringCount;
            RingGradient = ringGradient;
            InnerRadius = innerRadius;

            UpdateReferencePoints();

            // Runs after the layout, since it only defaults CircleDetectionOptions, which the
            // layout does not read.
            PostInitialize();
        }

        #endregion Constructors

        #region Properties


        public override ProbeType Type => ProbeType.RosetteProbe;

        public override bool IsBackwardsComputationSupported => true;

        /// <summary>
        /// Depends on the last generated layout, not on the serialized shape values.
        /// </summary>
        public override int ReferencePointCount => ReferencePoints.Count;

        internal override bool DerivativesComputed => false;

        public override IReadOnlyCollection<ComputedValueType> SupportedValueTypes => RosetteProbeValueTypes;

        [DataMember(Name = "CenterPoint", Order = 10, IsRequired = true)]
        public Point3D CenterPoint { get; private set; }

        /// <summary>
        /// The shape setters do not rebuild the points. New values take effect only at the next
        /// call that runs UpdateReferencePoints.
        /// </summary>
        [DataMember(Name = "RosetteRadius", Order = 11, IsRequired = true)]
        public double RosetteRadius { get; set; }

        [DataMember(Name = "RadialsCount", Order = 12, IsRequired = true)]
        public int RadialsCount { get; set; }

        [DataMember(Name = "RingCount", Order = 13, IsRequired = true)]
        public int RingCount { get; set; }

        [DataMember(Name = "RingGradient", Order = 14, IsRequired = true)]
        public double RingGradient { get; set; }

        [DataMember(Name = "CircleDetectionOptions", Order = 16, IsRequired = true)]
        public CircleDetectionOptions CircleDetectionOptions { get; set; }

        /// <summary>
        /// Not required, so data without this member leaves it at 0 unless the stored percentage
        /// below sets it.
        /// </summary>
        [DataMember(Name = "InnerRadius", Order = 17, IsRequired = false)]
        public double InnerRadius { get; set; }

        #endregion Properties

        public override bool CheckLicenseOnLoaded(ILicenseManager licenseManager)
        {
            var available = licenseManager.IsFeatureAvailable(Feature.RosetteProbe);
            if (!available)
            {
                Log.Warn($"Rosette probe [{Id}] cannot be used with current license.");
            }

            return available;
        }

        private void PostInitialize()
        {
            if (CircleDetectionOptions == null)
                CircleDetectionOptions = CircleDetectionOptions.CreateWithDefaults();
        }

        /// <summary>
        /// Read only from stored data and cleared after conversion. With EmitDefaultValue false, a
        /// null value is not written out again.
        /// </summary>
        [DataMember(Name = "InnerHolePercent", Order = 15, IsRequired = false, EmitDefaultValue = false)]
        private int? _innerHolePercentLegacy;

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (_innerHolePercentLegacy.HasValue)
            {
                // A percentage of the rosette radius: 25 with a radius of 40 gives 10. This
                // overwrites any stored InnerRadius. It can rely on RosetteRadius because this
                // callback runs after all members are read.
                InnerRadius = _innerHolePercentLegacy.Value / 100.0 * RosetteRadius;
                _innerHolePercentLegacy = null;
            }

            // Property initializers do not run during data-contract deserialization, so empty
            // collections are restored here until SetValuesOnDeserialized builds the real ones.
            if (ReferencePoints == null)
                ReferencePoints = new List<Point3D>();
            if (EdgeIndices == null)
                EdgeIndices = Array.Empty<(int, int)>();

            PostInitialize();
        }

        protected override bool TryUpdateProbeInternal(ProbeParameters parameters)
        {
            // A null argument throws, while invalid parameters only return false and change
            // nothing.
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (!parameters.IsValid())
            {
                return false;
            }

            // The cast comes after validation, so a parameters object of another type throws
            // InvalidCastException.
            var rosetteProbeParameters = (RosetteProbeParameters)parameters;

            // Only the centre moves, and the layout is rebuilt from the existing shape values.
            CenterPoint = rosetteProbeParameters.MovedCenterPoint;
            UpdateReferencePoints();

            return true;
        }

        protected override Line2D? GetMajorDirectionLine()
        {
            // A rosette reports no major direction line.
            return null;
        }

        public override bool MapsOutsideOfImage(IPointPositionChecker checker)
        {
            // Only the centre point is checked, not the outer reference points.
            return checker.MapsOutsideOfImage(CenterPoint);
        }

        public override void ResetToRectangle(Rectangle2D worldRectangle, IValueConverter valueConverter)
        {
            // Places the centre at the rectangle centre with z set to 0.
            CenterPoint = worldRectangle.GetCenterPoint().ToPoint3D(0);
            UpdateReferencePoints();
        }

        public override void SnapToSurface(IDisplayCoordinatesMapper3D mapper)
        {
            
            Point3D? centerSnap = PointPositionChecker.SnapToSurface(mapper, CenterPoint);

            // On failure the centre stays as it was and the call throws.
            if (centerSnap == null)
            {
                throw new InvalidOperationException("Cannot refresh planar 3D position. Probe maps outside of image.");
            }

            CenterPoint = centerSnap.Value;

            UpdateReferencePoints();
        }

        public override void TransformAllPoints(RigidTransform3D transform)
        {
            // Only the centre is mapped. The points are regenerated around it, and the rotation
            // part of the transform is not passed to the layout.
            CenterPoint = transform.Map(CenterPoint);

            UpdateReferencePoints();
        }

        internal void SetValuesOnDeserialized(IRosetteProbeLayoutService layoutService)
        {
            // The service is used at once by UpdateReferencePoints, so it must be set before that
            // call.
            _layoutService = layoutService;
            UpdateReferencePoints();
        }

        #region Implementation Details

        private IRosetteProbeLayoutService _layoutService;

        /// <summary>
        /// Replaces points and edges together from a single layout call, so the edges come from the
        /// same layout as the current points.
        /// </summary>
        private void UpdateReferencePoints()
        {
            (List<Point3D> points, List<(int, int)> edges) =
                _layoutService.CreateRosette(CenterPoint, RosetteRadius, RadialsCount, RingCount, RingGradient,
                    InnerRadius);
            
            ReferencePoints = points;
            EdgeIndices = edges;
        }

        #endregion Implementation Details
    }

    /// <summary>
    /// Requested new centre for a rosette; shape values are not part of a move.
    /// </summary>
    public class RosetteProbeParameters : ProbeParameters
    {
        public Point3D MovedCenterPoint { get; }

        public RosetteProbeParameters(Point3D movedCenterPoint, bool updateOnlyPositionKeepL0,
            IDisplayCoordinatesMapper mapper) : base(updateOnlyPositionKeepL0, mapper)
        {
            MovedCenterPoint = movedCenterPoint;
        }

        public override bool IsValid()
        {
            // Validity depends only on the centre point.
            return IsValidPoint(MovedCenterPoint);
        }
    }
}
