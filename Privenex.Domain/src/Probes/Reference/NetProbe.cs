/*
 * Defines a reference probe made of a free set of 3D nodes joined by edges, each edge given as a
 * pair of node indices, and the parameter object that replaces them. Nodes and edge pairs are
 * serialized as data members. They are copied into arrays on construction and on each successful
 * update, so later changes to the caller's collections do not reach the probe. Reset, snapping,
 * rigid transforms and the out-of-image check act on the nodes, and only reset and update replace
 * the edge pairs. After loading, CheckLicenseOnLoaded decides which computed value types are
 * offered and may clear the edge coloring.
 */
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods.Values;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry;
using Sentinel.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Utils.Logger;

namespace Privenex.Domain.Probes.Reference
{
    [DataContract(Name = "NetProbe", Namespace = "")]
    public class NetProbe : Probe
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(NetProbe));

        [DataMember(Name = "Nodes", Order = 10, IsRequired = true)]
        private Point3D[] _nodes;
        [DataMember(Name = "EdgeNodeIndices", Order = 11, IsRequired = true)]
        private (int Pt0Index, int Pt1Index)[] _edgeNodeIndices;

        /// <summary>
        /// Controls whether the strain value types are offered by SupportedValueTypes; it is set by
        /// CheckLicenseOnLoaded and reset to true before deserialization.
        /// </summary>
        internal bool StrainValuesSupported { get; private set; } = true;

        public NetProbe(
            string id,
            bool is3D,
            string lengthUnitName,
            IReadOnlyCollection<Point3D> nodes,
            IReadOnlyCollection<(int Pt0Index, int Pt1Index)> edgeNodeIndices) : base(id, is3D, lengthUnitName)
        {
            _nodes = nodes.ToArray();
            _edgeNodeIndices = edgeNodeIndices.ToArray();
        }

        public override ProbeType Type => ProbeType.NetProbe;

        public override bool IsBackwardsComputationSupported => true;

        public override int ReferencePointCount => _nodes.Length;

        internal override bool DerivativesComputed => false;

        [DataMember(Name = "Map1DScaleRangeType", Order = 20)]
        public Methods.Values.MapScaleRangeType MapScaleRangeType { get; set; }

        [DataMember(Name = "CustomMinMapValue", Order = 21)]
        public double CustomMinMapValue { get; set; }

        [DataMember(Name = "CustomMaxMapValue", Order = 22)]
        public double CustomMaxMapValue { get; set; }

        [DataMember(Name = "ColoredEdgeValueType", Order = 23, IsRequired = false)]
        public Methods.Values.ColoredSegmentValueType ColoredEdgeValueType { get; set; }

        public override IReadOnlyCollection<Methods.Values.ComputedValueType> SupportedValueTypes => NetProbeValueTypes(StrainValuesSupported);

        /// <summary>
        /// Each value type is paired with a flag and kept only when the flag is true, keeping the
        /// listed order; with includeStrains false the result is the three delta-length types, with
        /// true all six.
        /// </summary>
        public static IReadOnlyCollection<Methods.Values.ComputedValueType> NetProbeValueTypes(bool includeStrains) =>
            new[]
            {
                (Methods.Values.ComputedValueType.MinStrainPercent, includeStrains),
                (Methods.Values.ComputedValueType.MaxStrainPercent, includeStrains),
                (Methods.Values.ComputedValueType.AverageStrainPercent, includeStrains),
                (Methods.Values.ComputedValueType.MinDeltaLength, true),
                (Methods.Values.ComputedValueType.MaxDeltaLength, true),
                (Methods.Values.ComputedValueType.AverageDeltaLength, true)
            }
            .Where(item => item.Item2)
            .Select(item => item.Item1)
            .ToArray();

        public IReadOnlyList<Point3D> Nodes => _nodes;

        public IReadOnlyList<(int Pt0Index, int Pt1Index)> EdgeNodeIndices => _edgeNodeIndices;

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // DataContract deserialization does not run constructors or property initializers, so
            // the default of true has to be restored here before CheckLicenseOnLoaded runs.
            StrainValuesSupported = true;
        }

        public override bool CheckLicenseOnLoaded(ILicenseManager licenseManager)
        {
            // Strain values count as supported exactly when the large-strain feature is reported
            // as not available.
            StrainValuesSupported = !licenseManager.IsFeatureAvailable(Feature.ProbeServicesLargeStrainMeasurements);
            bool netProbeSupported = licenseManager.IsFeatureAvailable(Feature.ProbeServicesNetProbeLicense);

            if (!netProbeSupported)
            {
                Log.Warn($"Net probe [{Id}] cannot be used with the current license.");
            }

            // True when no selected computed value is a strain value, or when strains are
            // supported; for example, a probe using only MaxDeltaLength passes even without strain
            // support.
            bool strainSupported = !ComputedValueTypes.Any(item => item.IsStrainValue()) || StrainValuesSupported;

            if (!strainSupported)
            {
                Log.Warn($"Net probe [{Id}] contains strain computed value(s) but strain feature is not included in the current license.");
            }

            // Edge coloring is switched off when high-quality display is unavailable, or when
            // edges are colored by strain while strains are not supported.
            if (!licenseManager.IsFeatureAvailable(Feature.ProbeServicesHighQualityDisplay) ||
                (!StrainValuesSupported && ColoredEdgeValueType == Methods.Values.ColoredSegmentValueType.Strain))
            {
                ColoredEdgeValueType = Methods.Values.ColoredSegmentValueType.None;
            }

            // Both warnings are logged before returning, so a probe failing both checks reports
            // both problems.
            return netProbeSupported && strainSupported;
        }

        protected override bool TryUpdateProbeInternal(ProbeParameters parameters)
        {
            // Validity is checked before anything is assigned, so a rejected update leaves the
            // nodes and edges unchanged.
            if (!parameters.IsValid())
            {
                return false;
            }

            // The cast throws InvalidCastException if another parameter type is passed.
            var netProbeParameters = (NetProbeParameters)parameters;
            _nodes = netProbeParameters.Nodes.ToArray();
            _edgeNodeIndices = netProbeParameters.EdgeNodeIndices.ToArray();
            return true;
        }

        protected override Line2D? GetMajorDirectionLine()
        {
            return null;
        }

        public override bool MapsOutsideOfImage(IPointPositionChecker checker)
        {
            return _nodes.Any(checker.MapsOutsideOfImage);
        }

        public override void ResetToRectangle(Rectangle2D worldRectangle, Methods.ValueConverters.IValueConverter valueConverter)
        {
            // The four counterclockwise corners of the half-scale rectangle become nodes 0 to 3,
            // and the edge pairs below close them into a loop.
            var rotatedRect = worldRectangle.GetScaledBy(0.5);
            _nodes = rotatedRect.ToCcwPoints().ToPoints3D();
            // Four edges
            _edgeNodeIndices = new[]
            {
                (0, 1),
                (1, 2),
                (2, 3),
                (3, 0)
            };
        }

        public override void SnapToSurface(GalriNor.Types.Calibration.Stereo3D.IDisplayCoordinatesMapper3D mapper)
        {
            // The new array is assigned only after every node has been snapped, so if any node
            // fails the exception leaves the old nodes in place.
            _nodes = _nodes.Select(pt =>
            {
                var snappedPt = PointPositionChecker.SnapToSurface(mapper, pt);

                if (!snappedPt.HasValue)
                {
                    throw new InvalidOperationException("Cannot refresh 3D position. A part of probe maps outside of image.");
                }

                return snappedPt.Value;
            }).ToArray();
        }

        public override void TransformAllPoints(GalriNor.Types.Geometry.Transforms.RigidTransform3D transform)
        {
            // Nodes are replaced in place, so the edge indices stay valid.
            for (int i = 0; i < _nodes.Length; i++)
            {
                _nodes[i] = transform.Map(_nodes[i]);
            }
        }
    }

    /// <summary>
    /// Carries a proposed set of nodes and edge pairs for NetProbe.TryUpdateProbeInternal, together
    /// with the image mapper used to check them.
    /// </summary>
    public class NetProbeParameters : ProbeParameters
    {
        public NetProbeParameters(
            IReadOnlyCollection<Point3D> nodes,
            IReadOnlyCollection<(int Pt0Index, int Pt1Index)> edgeNodeIndices,
            bool updateOnlyPositionKeepL0,
            GalriNor.Types.Calibration.IDisplayCoordinatesMapper mapper) : base(updateOnlyPositionKeepL0, mapper)
        {
            Nodes = nodes;
            EdgeNodeIndices = edgeNodeIndices;
        }

        public IReadOnlyCollection<Point3D> Nodes { get; }

        public IReadOnlyCollection<(int Pt0Index, int Pt1Index)> EdgeNodeIndices { get; }

        public override bool IsValid()
        {
            // Valid when every node maps to a point in the single image; an empty node collection
            // counts as valid.
            return Nodes.All(node => Mapper.WorldToSingleImage(node).HasValue);
        }
    }
}
