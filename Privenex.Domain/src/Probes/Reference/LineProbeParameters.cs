/*
 * Holds the moved reference line and L0 for a line probe update, checks that both ends of that
 * line map into the image, and can reset the line to a given length while one end stays fixed.
 * AdjustForL0 compares the moved line with the original reference line to decide which end to
 * move.
 */
namespace Privenex.Domain.Probes.Reference
{
    using GalriNor.Types.Calibration;
    using GalriNor.Types.Geometry.Lines;

    public class LineProbeParameters : ProbeParameters
    {
        public decimal L0 { get; }

        public Line3D MovedReferenceLine { get; private set; }

        public LineProbeParameters(decimal l0, Line3D movedReferenceLine, bool updateOnlyPositionKeepL0, IDisplayCoordinatesMapper mapper)
            : base(updateOnlyPositionKeepL0, mapper)
        {
            this.L0 = l0;
            this.MovedReferenceLine = movedReferenceLine;
        }

        public override bool IsValid() => this.IsValidLine(this.MovedReferenceLine);

        /// <summary>
        /// True when Pt0 moved less than Pt1 from the reference line, so Pt1 is taken as the
        /// dragged end; equal distances give false.
        /// </summary>
        private bool EndPointMoved(Line3D referenceLine)
        {
            return this.MovedReferenceLine.Pt0.DistanceTo(referenceLine.Pt0) <
                   this.MovedReferenceLine.Pt1.DistanceTo(referenceLine.Pt1);
        }

        /// <summary>
        /// If Pt1 was dragged, Pt1 is replaced by the point GetEndPointForLength gives for l0 from
        /// Pt0. Otherwise the line is reversed so Pt1 stays fixed and Pt0 is recomputed. The l0
        /// argument is used, not the L0 property, and is converted to double.
        /// </summary>
        public void AdjustForL0(decimal l0, Line3D referenceLine)
        {
            if (!this.EndPointMoved(referenceLine))
            {
                var reversedLine = new Line3D(this.MovedReferenceLine.Pt1, this.MovedReferenceLine.Pt0);
                var pt0 = reversedLine.GetEndPointForLength((double)l0);
                this.MovedReferenceLine = new Line3D(pt0, this.MovedReferenceLine.Pt1);
            }
            else
            {
                var endPoint = this.MovedReferenceLine.GetEndPointForLength((double)l0);
                this.MovedReferenceLine = new Line3D(this.MovedReferenceLine.Pt0, endPoint);
            }
        }
    }
}
