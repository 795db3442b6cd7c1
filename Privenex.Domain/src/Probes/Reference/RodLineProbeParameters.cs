/*
 * Carries a proposed rod line state for RodLineProbe.TryUpdateProbeInternal: L0, the segment
 * count, the point spacing and a moved direction line. Only the direction line can change after
 * construction, through AdjustForEndPoints, and IsValid checks only that line.
 */
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;

namespace Privenex.Domain.Probes.Reference
{
    public class RodLineProbeParameters : ProbeParameters
    {
        public decimal L0 { get; }

        public Line3D MovedDirectionLine { get; private set; }

        public int L0SegmentCount { get; }

        public double PointsDistance { get; }

        public RodLineProbeParameters(decimal l0, Line3D movedDirectionLine, int l0SegmentCount, double pointsDistance, bool updateOnlyPositionKeepL0, GalriNor.Types.Calibration.IDisplayCoordinatesMapper mapper)
            : base(updateOnlyPositionKeepL0, mapper)
        {
            L0 = l0;
            MovedDirectionLine = movedDirectionLine;
            L0SegmentCount = l0SegmentCount;
            PointsDistance = pointsDistance;
        }

        public override bool IsValid()
        {
            return IsValidLine(MovedDirectionLine);
        }

        public void AdjustForEndPoints(Point3D refPt0, Point3D refPt1)
        {
            var length = refPt0.DistanceTo(refPt1);
            var originalDraggableSegmentLengthFromPt0 = GetDraggableSegmentLength();

            var newEndPoint = MovedDirectionLine.GetEndPointForLength(length + originalDraggableSegmentLengthFromPt0);
            MovedDirectionLine = new Line3D(MovedDirectionLine.Pt0, newEndPoint);
        }

        public double GetDraggableSegmentLength()
        {
            // Returns the fractional part of the line length by truncating to an int; for example,
            // 7.3 gives about 0.3.
            return MovedDirectionLine.Length - (int)MovedDirectionLine.Length;
        }
    }
}
