/*
 * Exaggerates how far tracked geometry lies from reference geometry by multiplying the offset
 * between them by an integer factor. Lines are scaled by treating their two endpoints as points,
 * and lists by pairing their elements by index. A null input or a factor of 1 returns the tracked
 * data unchanged.
 */
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using System;
using System.Linq;

namespace HelixHelper.Tools
{
    public static class ScaleHelper
    {
        public static Point3D? GetScaledPoint(Point3D? referencePosition, Point3D? trackedPosition, int scaleFactor)
        {
            if (referencePosition == null || trackedPosition == null || scaleFactor == 1) return trackedPosition;

            // The result is reference + (tracked - reference) * factor, e.g. reference (1,0,0),
            // tracked (2,0,0) and factor 3 give (4,0,0). A factor of 0 returns the reference, and
            // a negative factor mirrors the point across it.
            var relative = trackedPosition - referencePosition;
            var relativeScaled = relative * scaleFactor;
            return referencePosition + relativeScaled;
        }

        public static Line3D? GetScaledLine(Line3D? referenceLine, Line3D? trackedLine, int scaleFactor)
        {
            if (referenceLine == null || trackedLine == null || scaleFactor == 1) return trackedLine;
            // Each endpoint is scaled against the matching endpoint of the reference line: Pt0
            // with Pt0 and Pt1 with Pt1.
            var scaledPt1 = ScaleHelper.GetScaledPoint(referenceLine.Value.Pt0, trackedLine.Value.Pt0, scaleFactor);
            var scaledPt2 = ScaleHelper.GetScaledPoint(referenceLine.Value.Pt1, trackedLine.Value.Pt1, scaleFactor);
            if (!scaledPt1.HasValue || !scaledPt2.HasValue) return null;
            return new Line3D(scaledPt1.Value, scaledPt2.Value);
        }

        public static System.Collections.Generic.IReadOnlyList<Point3D?>? GetScaledPoints(
            System.Collections.Generic.IReadOnlyList<Point3D?>? referencePoints,
            System.Collections.Generic.IReadOnlyList<Point3D?>? trackedPoints,
            int scaleFactor)
        {
            if (referencePoints == null || trackedPoints == null || scaleFactor == 1) return trackedPoints;
            // The elements are paired by index, so both lists must have the same length; a null
            // element on either side passes through the point rule and stays the tracked value.
            // The result is a new array.
            if(referencePoints.Count != trackedPoints.Count) throw new ArgumentException("The lengths of the input collections must match!");
            return referencePoints.Select((item, id) => GetScaledPoint(item, trackedPoints[id], scaleFactor)).ToArray();
        }

        public static System.Collections.Generic.IReadOnlyList<Line3D?>? GetScaledLines(
            System.Collections.Generic.IReadOnlyList<Line3D?>? referenceLines,
            System.Collections.Generic.IReadOnlyList<Line3D?>? trackedLines,
            int scaleFactor)
        {
            if (referenceLines == null || trackedLines == null || scaleFactor == 1) return trackedLines;
            if(referenceLines.Count != trackedLines.Count) throw new ArgumentException("The lengths of the input collections must match!");
            return referenceLines.Select((item, id) => GetScaledLine(item, trackedLines[id], scaleFactor)).ToArray();
        }
    }
}
