// Stand-in for GalriNor.Calibration, which no registry here serves: the grid-circle size a camera can see, as Privenex.Application's camera info reads it.
using System;
using GalriNor.Types.Geometry;

namespace GalriNor.Calibration.Common.CalibrationSetup
{
    public partial class CalibrationGridInfo
    {
        /// <summary>Circle diameters in pixels: the percent range taken of the shorter side of the image.</summary>
        public static Range2D GetCircleMinMaxDiameterPx(Size2I maxResolution, Range2D circleDiameterRangePercent)
        {
            double side = Math.Min(maxResolution.Width, maxResolution.Height);
            return new Range2D(side * circleDiameterRangePercent.Start / 100, side * circleDiameterRangePercent.End / 100);
        }
    }
}
