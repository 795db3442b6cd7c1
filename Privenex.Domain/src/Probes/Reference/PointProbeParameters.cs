/*
 * Holds the moved reference point for a point probe update; it is valid only when the mapper can
 * project that point into a single image.
 */
namespace Privenex.Domain.Probes.Reference
{
    using GalriNor.Types.Calibration;
    using GalriNor.Types.Geometry;

    public class PointProbeParameters : ProbeParameters
    {
        public Point3D MovedReferencePoint { get; }

        public PointProbeParameters(
            Point3D movedReferencePoint,
            bool updateOnlyPositionKeepL0,
            IDisplayCoordinatesMapper mapper)
            : base(updateOnlyPositionKeepL0, mapper)
        {
            this.MovedReferencePoint = movedReferencePoint;
        }

        public override bool IsValid() => this.IsValidPoint(this.MovedReferencePoint);
    }
}
