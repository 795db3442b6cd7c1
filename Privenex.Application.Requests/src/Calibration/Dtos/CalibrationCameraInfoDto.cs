/*
 * Wraps a CameraInfoDto together with a unit name, a focal length and a working distance, and
 * forwards most camera properties to the wrapped object. Equals and GetHashCode use only the
 * wrapped camera info, so two instances with different focal lengths or units compare equal.
 */
namespace Privenex.Application.Requests.Calibration.Dtos
{
    public class CalibrationCameraInfoDto : ICalibrationCameraInfo
    {
        private readonly int _focalLengthPx;

        public CalibrationCameraInfoDto(CameraInfoDto cameraInfoDto, string unitName, int focalLengthPx, double? workingDistance)
        {
            CameraInfo = cameraInfoDto;
            UnitName = unitName;
            _focalLengthPx = focalLengthPx;
            WorkingDistance = workingDistance;
        }

        public CameraInfoDto CameraInfo { get; }

        public string CameraIdShortened => CameraInfo.CameraIdShortened;

        public string CameraInfoString => CameraInfo.CameraInfoString;

        /// <summary>
        /// A camera counts as connected whenever its product name is set.
        /// </summary>
        public bool IsCameraConnected => CameraInfo.ProductName != null;

        public bool IsCameraNonTrackable => CameraInfo.IsCameraNonTrackable;

        public string UnitName { get; }

        /// <summary>
        /// For example, a focal length of 1200 becomes "1200px".
        /// </summary>
        public string FocalLengthString => $"{_focalLengthPx}px";

        public double? WorkingDistance { get; }

        public ICameraInfo ToCameraInfo()
        {
            return CameraInfo;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is CalibrationCameraInfoDto ccis))
            {
                return false;
            }

            return ccis.CameraInfo.Equals(CameraInfo);
        }

        public override int GetHashCode()
        {
            return CameraInfo.GetHashCode();
        }
    }
}
