// Stand-in for GalriNor.Calibration, which no registry here serves: the stereo calibration computed from a starting pose, handing the pose found back to the caller.
using GalriNor.Types.Geometry.Transforms;

namespace GalriNor.Calibration.Stereo3D
{
    public partial class StereoCalibrator
    {
        /// <summary>Computes the calibration (OpenCV finds its own start); the pose found is handed back in <paramref name="initialTransform"/>.</summary>
        public StereoCalibration Compute(ref RigidTransform3D? initialTransform)
        {
            var calibration = Compute();
            initialTransform = calibration.StereoPose;
            return calibration;
        }
    }
}
