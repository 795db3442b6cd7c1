// Stand-in for GalriNor.Calibration, which no registry here serves: the stereo mapper made from separately given regions of interest of both cameras (null for the full images).
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Types.Geometry;

namespace GalriNor.Calibration.Stereo3D
{
    public partial class StereoCalibration
    {
        public StereoCalibrationMapper ToMapper(Rectangle2I? roi0Px, Rectangle2I? roi1Px, CoordinateSystemOffset csOffset) =>
            ToMapper(csOffset, roi0Px.HasValue && roi1Px.HasValue ? (roi0Px.Value, roi1Px.Value) : null);
    }
}
