using System.Collections.Generic;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Calibrations
{
    public partial class Calibration2D
    {
        /// <summary>Sets each camera's world corrective transform (rod calibration), in camera order; null removes them.</summary>
        public void ChangeCorrectiveTransform(IReadOnlyList<ITransform2D> worldCorrectiveTransforms)
        {
            for (int i = 0; i < MonoCalibrations.Count; i++)
                MonoCalibrations[i].WorldCorrectiveTransform = worldCorrectiveTransforms?[i];
        }
    }
}
