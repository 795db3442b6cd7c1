/*
 * Carries a torsion line probe update: the inherited L0, moved line, flag and mapper, plus
 * diameter, inner point count and start offset. TorsionLineProbe.TryUpdateProbeInternal casts the
 * parameters to this type and copies the three extra values only when UpdateOnlyPositionKeepL0 is
 * false.
 */
namespace Privenex.Domain.Probes.Reference
{
    using GalriNor.Types.Calibration;
    using GalriNor.Types.Geometry.Lines;

    public class TorsionLineProbeParameters : LineProbeParameters
    {
        public decimal CircularSampleDiameter { get; }

        public int InnerPointCount { get; }

        public decimal StartOffset { get; }

        public
            TorsionLineProbeParameters(
            decimal l0,
            Line3D movedReferenceLine,
            decimal circularSampleDiameter,
            int innerPointCount,
            decimal startOffset,
            bool updateOnlyPositionKeepL0,
            IDisplayCoordinatesMapper mapper)
            : base(l0, movedReferenceLine, updateOnlyPositionKeepL0, mapper)
        {
            // Stored as given; no range check is applied in this type.
            this.CircularSampleDiameter = circularSampleDiameter;
            this.InnerPointCount = innerPointCount;
            this.StartOffset = startOffset;
        }
    }
}
