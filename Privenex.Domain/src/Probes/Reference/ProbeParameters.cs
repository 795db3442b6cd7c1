/*
 * Base for all probe update parameters. It stores the position-only flag and a required coordinate
 * mapper, and gives subclasses helpers that test whether world points project into a single image,
 * which they use to implement IsValid.
 */
namespace Privenex.Domain.Probes.Reference
{
    using System;
    using GalriNor.Types.Calibration;
    using GalriNor.Types.Geometry;
    using GalriNor.Types.Geometry.Lines;

    public abstract class ProbeParameters
    {
        public abstract bool IsValid();

        public bool UpdateOnlyPositionKeepL0 { get; }

        public IDisplayCoordinatesMapper Mapper { get; }

        protected ProbeParameters(
            bool updateOnlyPositionKeepL0,
            IDisplayCoordinatesMapper mapper)
        {
            this.UpdateOnlyPositionKeepL0 = updateOnlyPositionKeepL0;
            // A null mapper throws here, so the helpers below can use Mapper without a check.
            this.Mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        protected bool IsValidPoint(Point3D point)
        {
            return this.Mapper.WorldToSingleImage(point).HasValue;
        }

        /// <summary>
        /// Pt1 is mapped only if Pt0 maps; the line is valid only when both ends do.
        /// </summary>
        protected bool IsValidLine(Line3D line)
        {
            if (!this.Mapper.WorldToSingleImage(line.Pt0).HasValue)
            {
                return false;
            }

            return this.Mapper.WorldToSingleImage(line.Pt1).HasValue;
        }
    }
}
