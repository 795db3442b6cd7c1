// Stand-in for GalriNor.Calibration, which no registry here serves: a world point in the image of one camera of a joined stereo mapper, by the plain pinhole projection of StereoCalibrationMapper.
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;

namespace GalriNor.Calibration.Stereo3D
{
    public partial class JoinedStereoMapper
    {
        /// <summary>
        /// The point in the image of the camera with that unique index, from the first pair holding
        /// that camera whose image contains it; null when no such image does.
        /// </summary>
        public CameraPointPx? ToImagePx(int cameraIndex, Point3D world)
        {
            var indexMapper = CreateCameraIndexMapper();
            for (int i = 0; i < Mappers.Count; i++)
                foreach (var first in new[] { true, false })
                    if (indexMapper.GetCameraIndex(i, first) == cameraIndex && Mappers[i].WorldToImage(world, first) is { } p
                        && Inside(p, first ? Mappers[i].Calibration.CameraModel0 : Mappers[i].Calibration.CameraModel1))
                        return new CameraPointPx(cameraIndex, p);
            return null;
        }
    }
}
