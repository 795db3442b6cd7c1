// Stand-in for GalriNor.Calibration, which no registry here serves: the camera model's flag for a camera whose images are shown but not tracked.
using System.Runtime.Serialization;

namespace GalriNor.Calibration.Intrinsics
{
    public partial class CameraModel
    {
        [DataMember] public bool IsNonTrackable { get; set; }
    }
}
