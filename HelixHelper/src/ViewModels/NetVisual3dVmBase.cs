/*
 * Models a net of nodes joined by edges, each drawn as a GradientEdgeVm whose material and
 * thickness can reflect per-end values through a color scale. The constructor fills Edges with
 * placeholder edges at EmptyPoint using the shared unmapped material. Reinitialize rebuilds the
 * array from real points and new index pairs, and UpdatePositions then moves the existing edges in
 * place and, when value display is on, colors and thickens them. SetEdgeValueParameters stores the
 * range mode, custom range and display switch read by later UpdatePositions calls. After each
 * rebuild or update, TextPosition moves to the centre of the union of the edge boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using HelixHelper.Extensions;
using HelixToolkit.Wpf;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace HelixHelper.ViewModels
{
    public abstract class NetVisual3dVmBase : ProbeVisual3dVmBase
    {
        /// <summary>
        /// Used when edge values are hidden; with values shown, each end's thickness comes from
        /// interpolating between EdgeThicknessMin and EdgeThicknessMax.
        /// </summary>
        private const double EdgeThicknessDefault = 2;
        private const double EdgeThicknessMin = 10;
        private const double EdgeThicknessMax = 25;
        private const double RelativeMarkerSize = 0.005;

        #region Fields

        /// <summary>
        /// Passed to the color mapping for both edge ends; the material built from it is frozen and
        /// shared by every edge without mapped values.
        /// </summary>
        private readonly Color _unmappedEdgeColor;
        private readonly Material _unmappedEdgeMaterial;

        /// <summary>
        /// Edges is always built from this same list, so Edges[i] belongs to pair i, and
        /// UpdatePositions relies on that alignment.
        /// </summary>
        private IReadOnlyList<(int Index0, int Index1)> _edgeNodeIndices;
        /// <summary>
        /// These four fields are written only by SetEdgeValueParameters and hold default values
        /// until it runs.
        /// </summary>
        private ScaleRangeType _scaleType;
        private double _customRangeMin;
        private double _customRangeMax;
        private bool _showEdgeValues;

        private IReadOnlyList<Color> _colorScale;
        private GradientEdgeVm[] _edges;

        private double _zoomInvariantMarkerSize;
        /// <summary>
        /// Starts at the empty marker, which also stands for no box when UpdateTextPosition finds
        /// nothing to frame.
        /// </summary>
        private Point3D _textPosition = Media3dExtensions.EmptyPoint;

        #endregion

        #region Construction

        /// <summary>
        /// The base gets the node count as its vector count only when vectors are enabled,
        /// otherwise zero.
        /// </summary>
        protected NetVisual3dVmBase(
            IDisplayCoordinatesMapper coordinatesMapper, string id, string displayName, int nodeCount,
            IReadOnlyList<(int, int)> edgeNodeIndices, bool vectorsEnabled,
            Color pointColor, Color unmappedEdgeColor)
            : base(coordinatesMapper, id, displayName, vectorsEnabled ? nodeCount : 0)
        {
            _edgeNodeIndices = edgeNodeIndices;

            PointColorBrush = new SolidColorBrush(pointColor);
            // Frozen so one brush can be shared by all edges; it cannot be modified afterwards.
            PointColorBrush.Freeze();

            _unmappedEdgeColor = unmappedEdgeColor;
            _unmappedEdgeMaterial = MaterialHelper.CreateMaterial(unmappedEdgeColor);
            _unmappedEdgeMaterial.Freeze();

            var edges = new GradientEdgeVm[edgeNodeIndices.Count];

            // The marker size is still zero here; SetCurrentZoom later pushes the real size to
            // every edge.
            for (var i = 0; i < edges.Length; i++)
            {
                // create uninitialized edges initially, because the bulk factory/ initialize comes later
                edges[i] = new GradientEdgeVm(Media3dExtensions.EmptyPoint, Media3dExtensions.EmptyPoint,
                    _unmappedEdgeMaterial, PointColorBrush, ZoomInvariantMarkerSize, true);
            }

            Edges = edges;
        }

        #endregion

        #region Properties

        public override bool IsShown => base.IsShown;

        /// <summary>
        /// Gets or sets the color scale used to map the edge values.
        /// </summary>
        public IReadOnlyList<Color> ColorScale
        {
            get => _colorScale;
            set
            {
                if (Equals(_colorScale, value)) return;
                _colorScale = value;
                OnPropertyChanged(nameof(ColorScale));
            }
        }

        /// <summary>
        /// Gets the color brush of the points.
        /// </summary>
        public Brush PointColorBrush { get; }

        /// <summary>
        /// Gets all edges.
        /// </summary>
        public GradientEdgeVm[] Edges
        {
            get => _edges;
            private set
            {
                if (Equals(_edges, value)) return;
                _edges = value;
                OnPropertyChanged(nameof(Edges));
            }
        }

        /// <summary>
        /// Gets the value used to zoom the marker size to give the impression, that it did not change.
        /// </summary>
        public double ZoomInvariantMarkerSize
        {
            get => _zoomInvariantMarkerSize;
            private set
            {
                if (_zoomInvariantMarkerSize == value) return;
                _zoomInvariantMarkerSize = value;
                OnPropertyChanged(nameof(ZoomInvariantMarkerSize));
            }
        }

        /// <summary>
        /// Gets the relative position to place text into.
        /// </summary>
        public Point3D TextPosition
        {
            get => _textPosition;
            private set
            {
                if (Point3D.Equals(_textPosition, value)) return;
                _textPosition = value;
                OnPropertyChanged(nameof(TextPosition));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starting from Rect3D.Empty means a net with only invalid edges returns null, while union
        /// with Empty simply yields the other box.
        /// </summary>
        public override Rect3D? GetBoundingBox()
        {
            var bounds = Rect3D.Empty;

            foreach (var edge in Edges)
            {
                if (LineVisual3dVmBase.IsLineInvalid(edge.StartPosition, edge.EndPosition))
                    continue;

                var edgeBounds = LineVisual3dVmBase.GetLineBoundingBox(edge.StartPosition, edge.EndPosition);
                // Rect3D is a struct, so Union changes the local bounds in place.
                bounds.Union(edgeBounds);
            }

            return bounds.IsEmpty ? null : bounds;
        }

        public override void SetCurrentZoom(double zoomValue)
        {
            // Example: a zoom of 400 gives 0.005 * 400 = 2, copied to each current edge.
            ZoomInvariantMarkerSize = RelativeMarkerSize * zoomValue;

            foreach (var edge in Edges)
                edge.ZoomInvariantMarkerSize = ZoomInvariantMarkerSize;
        }

        public void SetEdgeValueParameters(ScaleRangeType scaleType, double customRangeMin, double customRangeMax,
            bool showEdgeValues)
        {
            // The values are only stored here; edges change at the next UpdatePositions call.
            if (showEdgeValues && ColorScale == null)
                throw new InvalidOperationException(
                    "Logic error - edge values cannot be shown, because no color scale was provided.");

            _scaleType = scaleType;
            _customRangeMin = customRangeMin;
            _customRangeMax = customRangeMax;
            _showEdgeValues = showEdgeValues;
        }

        protected void Reinitialize(IReadOnlyList<GalriNor.Types.Geometry.Point3D> points,
            IReadOnlyList<(int Index0, int Index1)> edgeNodeIndices)
        {
            // Replacing the pair list together with the edge array keeps edge i aligned to pair i.
            _edgeNodeIndices = edgeNodeIndices;

            var edges = new GradientEdgeVm[edgeNodeIndices.Count];

            for (var i = 0; i < edges.Length; i++)
            {
                (var index0, var index1) = edgeNodeIndices[i];
                var start = points[index0].ToMPoint3D();
                var end = points[index1].ToMPoint3D();
                // New edges take the current marker size and visibility and start with the
                // unmapped material until UpdatePositions maps their values.
                edges[i] = new GradientEdgeVm(start, end, _unmappedEdgeMaterial, PointColorBrush, ZoomInvariantMarkerSize,
                    IsShown);
            }

            // Assigning a new array raises a change for Edges, whereas UpdatePositions only
            // mutates the existing edge objects.
            Edges = edges;

            UpdateTextPosition();
        }

        protected void UpdatePositions(IReadOnlyList<GalriNor.Types.Geometry.Point3D?> points, Range2D unifiedRange,
            Range2D globalRange, Range2D localRange,
            IReadOnlyList<(double? EdgeValue0, double? EdgeValue1)> edgeValues)
        {
            // edgeValues may be null only while edge values are hidden.
            if (_showEdgeValues && edgeValues == null)
                throw new ArgumentNullException(nameof(edgeValues));

            Range2D scaleRange;

            // Custom uses the range stored by SetEdgeValueParameters; an unknown mode throws
            // before any edge is changed.
            switch (_scaleType)
            {
                case ScaleRangeType.Unified:
                    scaleRange = unifiedRange;
                    break;
                case ScaleRangeType.Global:
                    scaleRange = globalRange;
                    break;
                case ScaleRangeType.Local:
                    scaleRange = localRange;
                    break;
                case ScaleRangeType.Custom:
                    scaleRange = new Range2D(_customRangeMin, _customRangeMax);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(_scaleType));
            }

            // update all edges
            for (var i = 0; i < _edgeNodeIndices.Count; i++)
            {
                (var index0, var index1) = _edgeNodeIndices[i];

                var point0 = points[index0].ToMPoint3D();
                var point1 = points[index1].ToMPoint3D();

                // make the edges invisible, when one of their nodes is invalid
                if (point0.Equals(Media3dExtensions.EmptyPoint) || point1.Equals(Media3dExtensions.EmptyPoint))
                {
                    Edges[i].Clear();
                    continue;
                }

                var material = _unmappedEdgeMaterial;
                var thickness = EdgeThicknessDefault;

                // ColorScale is checked again because its public setter can null it after
                // SetEdgeValueParameters enabled display.
                if (_showEdgeValues && ColorScale != null)
                {
                    (var edgeValue0, var edgeValue1) = edgeValues[i];
                    // Each end gets its own color, and the two colors form the gradient along the
                    // edge; a new frozen brush and material are built for every edge on each call.
                    var color0 = ColorScale.MapValueNullable(edgeValue0, scaleRange, _unmappedEdgeColor);
                    var color1 = ColorScale.MapValueNullable(edgeValue1, scaleRange, _unmappedEdgeColor);
                    var brush = BrushHelper.CreateGradientBrush(new[] {color0, color1}, false);
                    brush.Freeze();
                    material = MaterialHelper.CreateMaterial(brush);
                    material.Freeze();

                    var thicknessInterpolation =
                        new LinearInterpolation1D(scaleRange.Start, scaleRange.End, EdgeThicknessMin, EdgeThicknessMax);

                    // A null end value falls back to the minimum thickness.
                    var thickness0 = edgeValue0.HasValue
                        ? thicknessInterpolation.GetY(edgeValue0.Value)
                        : EdgeThicknessMin;
                    var thickness1 = edgeValue1.HasValue
                        ? thicknessInterpolation.GetY(edgeValue1.Value)
                        : EdgeThicknessMin;

                    // The edge uses the mean of both ends; for example, one end at 25 and a null
                    // end give (25 + 10) / 2 = 17.5.
                    thickness = (thickness0 + thickness1) * 0.5;
                }

                Edges[i].Update(point0, point1, material, thickness);
            }
            
            // Recomputed after every edge is updated so the text follows the new edge positions.
            UpdateTextPosition();
        }

        private void UpdateTextPosition()
        {
            var bounds = GetBoundingBox();

            // Centre of the box; for example, X -2 with SizeX 14 gives X 5.
            TextPosition = bounds.HasValue
                ? new Point3D(bounds.Value.X + bounds.Value.SizeX / 2, bounds.Value.Y + bounds.Value.SizeY / 2,
                    bounds.Value.Z + bounds.Value.SizeZ / 2)
                : Media3dExtensions.EmptyPoint;
        }

        #endregion
    }
}
