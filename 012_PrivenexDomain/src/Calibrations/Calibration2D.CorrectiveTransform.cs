using System.Collections.Generic;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Calibrations
{
    public partial class Calibration2D
    {
        /// <summary>The world corrective transforms of the cameras (rod calibration); null when none is set.</summary>
        public IReadOnlyList<ITransform2D> WorldCorrectiveTransforms { get; private set; }

        public void ChangeCorrectiveTransform(IReadOnlyList<ITransform2D> worldCorrectiveTransforms)
        {
            WorldCorrectiveTransforms = worldCorrectiveTransforms;
        }
    }
}
