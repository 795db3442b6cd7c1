// Stand-in for GalriNor.Calibration, which no registry here serves: the data-contract surrogates through which Privenex.Domain.Persistence writes grid descriptions and camera model files.
using System.Runtime.Serialization;
using GalriNor.Calibration.Intrinsics;

namespace GalriNor.Calibration.Common.CalibrationSetup
{
    [DataContract(Name = "CalibrationGridInfo", Namespace = "")]
    public class CalibrationGridInfoSurrogate
    {
        public CalibrationGridInfoSurrogate(CalibrationGridInfo gridInfo)
        {
            GridUnitDistance = gridInfo.GridUnitDistance;
            UnitName = gridInfo.UnitName;
            GridType = gridInfo.GridType;
        }

        [DataMember] public double GridUnitDistance { get; set; }
        [DataMember] public string UnitName { get; set; }
        [DataMember] public int GridType { get; set; }

        public CalibrationGridInfo ToCalibrationGridInfo() => new CalibrationGridInfo(GridUnitDistance, UnitName, GridType);
    }
}

namespace GalriNor.Calibration.Intrinsics
{
    [DataContract(Name = "CameraModel", Namespace = "")]
    [KnownType(typeof(SingleCameraModel))]
    public class CameraModelSurrogate
    {
        public CameraModelSurrogate(CameraModel cameraModel) { CameraModel = cameraModel; }

        [DataMember] public CameraModel CameraModel { get; set; }

        /// <summary>
        /// argsValid tells whether the focal lengths are finite and positive; with throwIfInvalid
        /// an invalid model throws instead.
        /// </summary>
        public CameraModel ToCameraModel(bool throwIfInvalid, out bool argsValid)
        {
            var m = CameraModel.Matrix;
            argsValid = m != null && double.IsFinite(m.Fx) && double.IsFinite(m.Fy) && m.Fx > 0 && m.Fy > 0;
            if (!argsValid && throwIfInvalid)
                throw new InvalidOperationException($"FocalLength for `{CameraModel.CameraId}` must be valid.");
            return CameraModel;
        }
    }
}
