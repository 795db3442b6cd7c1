/*
 * Carries the values for moving an extreme-line probe: an L0 length, a direction line and an L0
 * segment count, on top of the shared update flag and display mapper. Only the direction line can
 * change after construction, through AdjustForEndPoints, and validity depends on that line alone.
 */
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using Privenex.Domain.Probes.Reference;

namespace Privenex.Domain.Probes
{
    public class ExtremeLineProbeParameters : ProbeParameters
    {
        public decimal L0 { get; }
        public Line3D MovedDirectionLine { get; private set; }
        public int L0SegmentCount { get; }

        public ExtremeLineProbeParameters(decimal l0, Line3D movedDirectionLine, int l0SegmentCount,
            bool updateOnlyPositionKeepL0, IDisplayCoordinatesMapper mapper)
            : base(updateOnlyPositionKeepL0, mapper)
        {
            L0 = l0;
            MovedDirectionLine = movedDirectionLine;
            L0SegmentCount = l0SegmentCount;
        }

        public override bool IsValid()
        {
            return IsValidLine(MovedDirectionLine);
        }

        /// <summary>
        /// Sets the direction line length to the distance between the reference points plus the draggable segment
        /// </summary>
        public void AdjustForEndPoints(Point3D refPt0, Point3D refPt1)
        {
            var distance = refPt0.DistanceTo(refPt1);

            var draggableSegment = GetDraggableSegmentLength();

            // The whole part of the old length is replaced by the distance between the reference
            // points, and the fractional part is kept. An old length of 12.7 with a distance of 5
            // gives a new length of 5.7, and Pt0 is kept.
            var nextEndPoint = MovedDirectionLine.GetEndPointForLength(distance + draggableSegment);

            MovedDirectionLine = new Line3D(MovedDirectionLine.Pt0, nextEndPoint);
        }

        public double GetDraggableSegmentLength()
        {
            // This is the fractional part of the length, because the int cast truncates toward
            // zero. A length of 12.7 gives 0.7, and a whole-number length gives 0.
            return MovedDirectionLine.Length - (int)MovedDirectionLine.Length;
        }
    }
}
