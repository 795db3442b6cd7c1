/*
 * Extends a line view model with inner segments: one segment view model for each gap between
 * consecutive points of a polyline, drawn with a colour and a thickness. ReinitializeInnerSegments
 * sizes the segment array for a point count, and UpdateInnerSegments must then receive exactly one
 * more point than there are segments. Colours and value scaling come from stored state set
 * beforehand by SetSegmentColors, SetColorScale and SetSegmentValueParameters; the last of these
 * needs a colour scale first if values are to be shown. Bounds and zoom handling extend the base
 * class by including and resizing every inner segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixHelper.Extensions;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Utilities;
using Point3D = GalriNor.Types.Geometry.Point3D;

namespace HelixHelper.ViewModels
{
    public abstract class SegmentedLineVisual3DVmBase : LineVisual3dVmBase
    {
        /// <summary>
        /// Thickness range used when segment values are shown; a segment with no value gets the
        /// minimum.
        /// </summary>
        private const double SegmentThicknessMin = 5;
        private const double SegmentThicknessMax = 15;


        private Color _activeSegmentColor = Colors.Red;
        private Color _otherSegmentColor = Colors.Black;
        private IReadOnlyList<Color> _colorScale;
        private ScaleRangeType _scaleType;
        private double _customRangeMin;
        private double _customRangeMax;
        private bool _showSegmentValues;
        /// <summary>
        /// Starts empty so that the bounds and zoom loops work before any initialization.
        /// </summary>
        private LineInnerSegmentVm[] _innerSegments = Array.Empty<LineInnerSegmentVm>();


        protected SegmentedLineVisual3DVmBase(IDisplayCoordinatesMapper coordinatesMapper, string id, string displayName,
            int vectorCount, Color pointColor)
            : base(coordinatesMapper, id, displayName, vectorCount)
        {
            PointColorBrush = new SolidColorBrush(pointColor);
            // The brush is frozen, making it read-only, before every segment shares it.
            PointColorBrush.Freeze();
        }


        public Brush PointColorBrush { get; }

        public override bool IsShown => base.IsShown;

        public LineInnerSegmentVm[] InnerSegments
        {
            get => _innerSegments;
            private set
            {
                if (Equals(_innerSegments, value))
                    return;

                _innerSegments = value;
                OnPropertyChanged();
            }
        }


        public override Rect3D? GetBoundingBox()
        {
            // Starts from the base line's box, or from an empty box, and grows by each valid
            // segment; an empty result is returned as null.
            var boundingBox = base.GetBoundingBox() ?? Rect3D.Empty;

            // Add all inner segments
            foreach (var innerSegment in InnerSegments)
            {
                if (IsLineInvalid(innerSegment.StartPosition, innerSegment.EndPosition))
                    continue;

                var innerBox = GetLineBoundingBox(innerSegment.StartPosition, innerSegment.EndPosition);
                boundingBox.Union(innerBox);
            }

            return boundingBox.IsEmpty ? null : boundingBox;
        }

        public override void SetCurrentZoom(double zoomValue)
        {
            base.SetCurrentZoom(zoomValue);

            var zoomInvariantMarkerSize = ZoomInvariantMarkerSize;
            // Pushes the marker size the base just recalculated down to each segment.
            foreach (var innerSegment in InnerSegments)
                innerSegment.ZoomInvariantMarkerSize = zoomInvariantMarkerSize;
        }


        /// <summary>
        /// The new colours only affect segments created or updated after this call.
        /// </summary>
        public void SetSegmentColors(Color activeSegmentColor, Color otherSegmentColor)
        {
            _activeSegmentColor = activeSegmentColor;
            _otherSegmentColor = otherSegmentColor;
        }

        public void SetColorScale(IReadOnlyList<Color> colorScale)
            => _colorScale = colorScale;

        public void SetSegmentValueParameters(ScaleRangeType scaleType,
            double customRangeMin, double customRangeMax, bool showSegmentValues)
        {
            // Values are mapped to colours through the scale, so the scale must be set before
            // values are switched on.
            if (showSegmentValues && _colorScale == null)
                throw new InvalidOperationException("Logic error - segment values cannot be shown, because no color scale was provided.");

            _scaleType = scaleType;
            _customRangeMin = customRangeMin;
            _customRangeMax = customRangeMax;
            _showSegmentValues = showSegmentValues;
        }


        protected void ReinitializeInnerSegments(int pointCount)
        {
            // Example: 4 points give 3 segments, each starting at the empty marker with the
            // non-active colour.
            var segments = new LineInnerSegmentVm[pointCount - 1];
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = new LineInnerSegmentVm(Media3dExtensions.EmptyPoint, Media3dExtensions.EmptyPoint,
                    _otherSegmentColor, PointColorBrush, ZoomInvariantMarkerSize, IsShown);
            }

            InnerSegments = segments;
        }

        protected void ReinitializeInnerSegments(IReadOnlyList<Point3D> points)
        {
            // No points means no segments. Otherwise n points give n - 1 segments, each running
            // from one point to the next.
            if (points.Count == 0)
            {
                InnerSegments = Array.Empty<LineInnerSegmentVm>();
                return;
            }

            var segments = new LineInnerSegmentVm[points.Count - 1];
            for (int i = 0; i < segments.Length; i++)
            {
                var startPos = points[i].ToMPoint3D();
                var endPos = points[i + 1].ToMPoint3D();

                segments[i] = new LineInnerSegmentVm(startPos, endPos,
                    _otherSegmentColor, PointColorBrush, ZoomInvariantMarkerSize, IsShown);
            }

            InnerSegments = segments;
        }

        /// <summary>
        /// Plain update with no active segment and no values; the ranges are empty and are used
        /// only when values are shown.
        /// </summary>
        protected void UpdateInnerSegments(IReadOnlyList<Point3D?> points)
            => UpdateInnerSegments(points, Range2D.Empty, Range2D.Empty, Range2D.Empty, null, null, null);

        protected void UpdateInnerSegments(IReadOnlyList<Point3D?> points,
            Range2D unifiedRange, Range2D globalRange, Range2D localRange,
            int? activeSegmentStartIndex, int? activeSegmentEndIndex,
            IReadOnlyList<double?> segmentValues)
        {
            // Example: with 3 segments, exactly 4 points are required.
            if (points.Count != InnerSegments.Length + 1)
            {
                throw new ArgumentException(
                    $"Cannot update inner segments. Got {points.Count} points, need {InnerSegments.Length + 1}.", nameof(points));
            }

            if (_showSegmentValues && segmentValues == null)
                throw new ArgumentNullException(nameof(segmentValues));

            // The stored scale type picks the range that values are mapped into; Custom builds
            // that range from the stored bounds.
            var scale = _scaleType switch
            {
                ScaleRangeType.Unified => unifiedRange,
                ScaleRangeType.Global => globalRange,
                ScaleRangeType.Local => localRange,
                ScaleRangeType.Custom => new Range2D(_customRangeMin, _customRangeMax),
                _ => throw new ArgumentOutOfRangeException(nameof(_scaleType))
            };

            for (int i = 0; i < points.Count - 1; i++)
            {
                // Lifted comparisons are false when either index is null, so then no segment is
                // active. With start 1 and end 3, segments 1 and 2 are active.
                var inActiveSegment = activeSegmentStartIndex <= i && i < activeSegmentEndIndex;
                var start = points[i];
                // A missing start point leaves its segment cleared.
                if (start == null)
                {
                    InnerSegments[i].Clear();
                    continue;
                }

                // Searches forward for the next present point, so segment i spans from point i to
                // the first non-null point after it, and stays cleared if none is found. Example:
                // points A, null, C give segment 0 from A to C, while segment 1 is cleared.
                for (var j = i + 1; j < points.Count; j++)
                {
                    var end = points[j];
                    if (end == null)
                    {
                        InnerSegments[i].Clear();
                        continue;
                    }

                    var color = inActiveSegment ? _activeSegmentColor : _otherSegmentColor;
                    var thickness = 2.0;

                    if (_showSegmentValues && _colorScale != null)
                    {
                        // The value is looked up by the segment index i, not by the index of the
                        // end point found.
                        var value = segmentValues[i];
                        color = _colorScale.MapValueNullable(value, scale, color);
                        var thicknessInterpolation = new LinearInterpolation1D(scale.Start, scale.End,
                            SegmentThicknessMin, SegmentThicknessMax);
                        // Thickness is interpolated over the chosen scale between the two
                        // thickness constants; a null value keeps the minimum.
                        thickness = value != null ? thicknessInterpolation.GetY(value.Value) : SegmentThicknessMin;
                    }

                    var startPos = start.Value.ToMPoint3D();
                    var endPos = end.Value.ToMPoint3D();

                    InnerSegments[i].Update(startPos, endPos, color, thickness);
                    // Stops at the first present end point.
                    break;
                }
            }
        }


        protected static Point3D?[] GetLineAndInnerPointsMerged(Line3D? line, IReadOnlyList<Point3D?> innerPoints)
        {
            // Order is line start, then the inner points, then line end; 3 inner points give 5
            // points and so 4 segments. A null line leaves both ends null.
            var numPoints = 2 + innerPoints.Count;
            var points = new Point3D?[numPoints];
            points[0] = line?.Pt0;
            for (int i = 0; i < innerPoints.Count; i++)
                points[i + 1] = innerPoints[i];
            points[numPoints - 1] = line?.Pt1;

            return points;
        }
    }
}
