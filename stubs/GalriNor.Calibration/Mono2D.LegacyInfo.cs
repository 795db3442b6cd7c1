// Stand-in for GalriNor.Calibration, which no registry here serves: information kept from older calibration files.
using System.Runtime.Serialization;

namespace GalriNor.Calibration.Mono2D.LegacyInfo
{
    [Flags]
    public enum LegacyCalibrationIssues { None = 0, MissingCameraInfo = 1, LargeCoordinateSystemError = 2 }

    [DataContract(Name = "LegacyCameraInfo", Namespace = "")]
    public class LegacyCameraInfo
    {
        [DataMember] public string CameraId { get; set; }
        [DataMember] public double? CoordinateSystemErrorPx { get; set; }
    }

    /// <summary>Per-camera notes an older calibration file carried; one entry per camera.</summary>
    [DataContract(Name = "LegacyCalibrationInfo", Namespace = "")]
    public class LegacyCalibrationInfo
    {
        [DataMember] public List<LegacyCameraInfo> Cameras { get; set; } = new();
        [DataMember] public LegacyCalibrationIssues Issues { get; set; }

        public LegacyCalibrationIssues GetIssues() => Issues;

        public double? GetMaxCoordinateSystemErrorPx() =>
            Cameras.Where(c => c.CoordinateSystemErrorPx.HasValue).Select(c => c.CoordinateSystemErrorPx).DefaultIfEmpty(null).Max();
    }
}
