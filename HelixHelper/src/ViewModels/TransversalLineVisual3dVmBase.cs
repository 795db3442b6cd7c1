/*
 * Extends a line view model with a set of width lines, each a separate line component beside the
 * main length line. The count is set at construction and again by ReinitializeWidthLines, and
 * UpdateWidthLines then requires lists of exactly that count. When vectors are enabled, the vector
 * count holds both end points of the length line and of every width line, matching the array that
 * GetLengthAndWidthLinePointsMerged builds. Bounds and zoom handling extend the base by including
 * each width line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Media3D;
using HelixHelper.Extensions;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry.Lines;

namespace HelixHelper.ViewModels
{
    public abstract class TransversalLineVisual3dVmBase : LineVisual3dVmBase
    {
        private LineComponentVm[] _widthLines;


        protected TransversalLineVisual3dVmBase(IDisplayCoordinatesMapper coordinatesMapper, string id, string displayName,
            int widthLineCount, bool vectorsEnabled)
            : base(coordinatesMapper, id, displayName, vectorsEnabled ? widthLineCount * 2 + 2 : 0)
        {
            var widthLines = new LineComponentVm[widthLineCount];

            for (int i = 0; i < widthLineCount; i++)
                widthLines[i] = new LineComponentVm(Media3dExtensions.EmptyPoint, Media3dExtensions.EmptyPoint,
                    ZoomInvariantMarkerSize, true);

            WidthLines = widthLines;
        }


        public override bool IsShown => base.IsShown;

        public LineComponentVm[] WidthLines
        {
            get => _widthLines;
            private set
            {
                if (Equals(_widthLines, value))
                    return;

                _widthLines = value;
                OnPropertyChanged();
            }
        }


        public override Rect3D? GetBoundingBox()
        {
            // Valid width lines are unioned into the base box; if nothing is valid, the result is
            // null.
            var boundingBox = base.GetBoundingBox() ?? Rect3D.Empty;

            // Add all width lines
            foreach (var widthLine in WidthLines)
            {
                if (IsLineInvalid(widthLine.StartPosition, widthLine.EndPosition))
                    continue;

                var otherBox = GetLineBoundingBox(widthLine.StartPosition, widthLine.EndPosition);
                boundingBox.Union(otherBox);
            }

            return boundingBox.IsEmpty ? null : boundingBox;
        }

        public override void SetCurrentZoom(double zoomValue)
        {
            base.SetCurrentZoom(zoomValue);

            var zoomInvariantMarkerSize = ZoomInvariantMarkerSize;
            // Keeps width-line markers the same size as the base marker at the current zoom.
            foreach (var widthLine in WidthLines)
                widthLine.ZoomInvariantMarkerSize = zoomInvariantMarkerSize;
        }


        protected void ReinitializeWidthLines(IReadOnlyList<Line3D?> widthLines)
        {
            // Replaces the whole array, so the count may change, and each new line takes the
            // current visibility.
            WidthLines = widthLines
                .Select(line =>
                {
                    var p0 = (line?.Pt0).ToMPoint3D();
                    var p1 = (line?.Pt1).ToMPoint3D();
                    return new LineComponentVm(p0, p1, ZoomInvariantMarkerSize, IsShown);
                })
                .ToArray();
        }

        protected void UpdateWidthLines(IReadOnlyList<Line3D?> widthLines)
        {
            // Example: after initialization with 3 lines, every update must pass exactly 3.
            if (widthLines.Count != WidthLines.Length)
            {
                throw new InvalidOperationException(
                    $"Cannot update width lines. Got {widthLines.Count} lines, need {WidthLines.Length}.");
            }

            for (int i = 0; i < widthLines.Count; i++)
            {
                var line = widthLines[i];
                var row = WidthLines[i];

                var p0 = (line?.Pt0).ToMPoint3D();
                if (p0.Equals(Media3dExtensions.EmptyPoint))
                    row.Clear();

                var p1 = (line?.Pt1).ToMPoint3D();
                row.Update(p0, p1);
            }
        }


        protected static GalriNor.Types.Geometry.Point3D?[] GetLengthAndWidthLinePointsMerged(Line3D? lengthLine, IReadOnlyList<Line3D?> widthLines)
        {
            // Points of the length line and width lines are currently only merely combined
            // - lines are not rearranged in order to form a continuous path
            var vectorPoints = new GalriNor.Types.Geometry.Point3D?[2 + widthLines.Count * 2];
            vectorPoints[0] = lengthLine?.Pt0;
            vectorPoints[1] = lengthLine?.Pt1;

            var vectorPointIndex = 2;
            for (int i = 0; i < widthLines.Count; i++)
            {
                var line = widthLines[i];
                vectorPoints[vectorPointIndex++] = line?.Pt0;
                vectorPoints[vectorPointIndex++] = line?.Pt1;
            }

            return vectorPoints;
        }
    }
}
