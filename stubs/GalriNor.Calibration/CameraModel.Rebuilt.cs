// Stand-in for GalriNor.Calibration, which no registry here serves: a camera model rebuilt from its info (camera id, model name and resolution), matrix and distortions, and the camera identity every model exposes.
using GalriNor.Types.Geometry;

namespace GalriNor.Calibration.Intrinsics
{
    public partial interface ICameraModelExt
    {
        string CameraId { get; }
        string CameraModelName { get; }
    }

    public partial class CameraModelInfo
    {
        public CameraModelInfo() { }

        public CameraModelInfo(CameraInfo camera) { Camera = camera; }
    }

    public partial class CameraModel
    {
        /// <summary>The camera id and full image size are those of the info's camera.</summary>
        public CameraModel(CameraModelInfo info, CameraMatrix matrix, Distortions distortions)
            : this(info.Camera.CameraId, info.Camera.FullResolutionPx, matrix, distortions)
        {
            Info = info;
        }
    }
}
