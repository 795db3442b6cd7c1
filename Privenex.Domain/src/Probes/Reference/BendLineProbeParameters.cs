/*
 * Carries the input for a bend line probe update: the inherited L0, moved reference line, flag and
 * mapper, plus a list of inner points whose entries may be null. Validity still comes from the
 * inherited line check alone.
 */
namespace Privenex.Domain.Probes.Reference
{
    using System;
    using System.Collections.Generic;
    using GalriNor.Types.Calibration;
    using GalriNor.Types.Geometry;
    using GalriNor.Types.Geometry.Lines;

    public class BendLineProbeParameters : LineProbeParameters
    {
        public IReadOnlyList<Point3D?> InnerPoints { get; }

        public BendLineProbeParameters(
            decimal l0,
            Line3D movedReferenceLine,
            IReadOnlyList<Point3D?> innerPoints,
            bool updateOnlyPositionKeepL0,
            IDisplayCoordinatesMapper mapper)
            : base(l0, movedReferenceLine, updateOnlyPositionKeepL0, mapper)
        {
            // A null list throws, but null entries inside it are kept as they are.
            this.InnerPoints = innerPoints ?? throw new ArgumentNullException(nameof(innerPoints));
        }
    }
}
