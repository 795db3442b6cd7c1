/*
 * Describes a calibrated stereo pair by combining two single-camera calibration infos with the
 * pair's indices, working distance, spacing and angle. Most display members merge the two sides,
 * joining texts with " + " or "; ", and shorten each id to
 * StereoCameraInfoDto.ShortenedIdCharacters. ToCameraInfo turns the pair into a plain
 * StereoCameraInfoDto. Equality rests only on the two camera infos, taken in order.
 */
using System;
using Privenex.Application.Requests.Resources;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class CalibrationStereoCameraInfoDto: ICalibrationCameraInfo {
        /// <summary>
        /// Stores the arguments without null checks. FirstCameraInfo and SecondCameraInfo are then
        /// read without checks by the members below, so a null camera info only shows up when one
        /// of them is used.
        /// </summary>
        public CalibrationStereoCameraInfoDto(int firstCameraIndex, int secondCameraIndex, CalibrationCameraInfoDto firstCameraDto, CalibrationCameraInfoDto secondCameraDto,
            double workingDistance, double distanceBetweenCameras, double stereoAngle) {
            this.FirstCameraIndex = firstCameraIndex;
            this.SecondCameraIndex = secondCameraIndex;
            this.FirstCameraInfo = firstCameraDto;
            this.SecondCameraInfo = secondCameraDto;
            this.WorkingDistance = workingDistance;
            this.DistanceBetweenCameras = distanceBetweenCameras;
            this.StereoAngle = stereoAngle;
        }

        public int FirstCameraIndex { get; }

        public int SecondCameraIndex { get; }
        
        [NotNull]
        public CalibrationCameraInfoDto FirstCameraInfo { get; }

        [NotNull]
        public CalibrationCameraInfoDto SecondCameraInfo { get; }

        /// <summary>
        /// Each side's already shortened id is cut again to
        /// StereoCameraInfoDto.ShortenedIdCharacters, for example giving "ABC + DEF".
        /// </summary>
        public string CameraIdShortened {
            get { return this.FirstCameraIdShortened + " + " + this.SecondCameraIdShortened; }
        }

        /// <summary>
        /// A missing product name on either side shows as Strings.Unknown, giving the form "Product
        /// [id] + Product [id]".
        /// </summary>
        public string CameraInfoString {
            get { return (this.FirstCameraInfo.CameraInfo.ProductName ?? Strings.Unknown) + " [" + this.FirstCameraIdShortened + "] + " + (this.SecondCameraInfo.CameraInfo.ProductName ?? Strings.Unknown) + " [" + this.SecondCameraIdShortened + "]"; }
        }

        /// <summary>
        /// The pair counts as connected only when both cameras are, but it counts as non-trackable
        /// when either one is.
        /// </summary>
        public bool IsCameraConnected {
            get { return this.FirstCameraInfo.IsCameraConnected && this.SecondCameraInfo.IsCameraConnected; }
        }

        public bool IsCameraNonTrackable {
            get { return this.FirstCameraInfo.IsCameraNonTrackable || this.SecondCameraInfo.IsCameraNonTrackable; }
        }

        private string FirstCameraIdShortened {
            get { return CameraInfoDto.ShortenIdIfNeeded(this.FirstCameraInfo.CameraIdShortened, StereoCameraInfoDto.ShortenedIdCharacters); }
        }

        private string SecondCameraIdShortened {
            get { return CameraInfoDto.ShortenIdIfNeeded(this.SecondCameraInfo.CameraIdShortened, StereoCameraInfoDto.ShortenedIdCharacters); }
        }

        /// <summary>
        /// Only the first camera's unit name is used.
        /// </summary>
        public string UnitName {
            get { return FirstCameraInfo.UnitName; }
        }

        /// <summary>
        /// mm
        /// </summary>
        public double WorkingDistance { get; }

        /// <summary>
        /// mm
        /// </summary>
        public double DistanceBetweenCameras { get; }

        public double StereoAngle { get; }

        public string FocalLengthString {
            get { return this.FirstCameraInfo.FocalLengthString + "; " + this.SecondCameraInfo.FocalLengthString; }
        }

        /// <summary>
        /// Shows one value followed by px when both resolutions are equal, and otherwise shows both
        /// as "first px; second px". AreaOfInterestPxString below follows the same rule.
        /// </summary>
        public string MaxResolutionPxString {
            get {
                if (this.FirstCameraInfo.CameraInfo.MaxResolutionPx != this.SecondCameraInfo.CameraInfo.MaxResolutionPx) {
                    return string.Format("{0}px; {1}px", this.FirstCameraInfo.CameraInfo.MaxResolutionPx, this.SecondCameraInfo.CameraInfo.MaxResolutionPx);
                }
                return string.Format("{0}px", this.FirstCameraInfo.CameraInfo.MaxResolutionPx);
            }
        }

        public string AreaOfInterestPxString {
            get {
                if (this.FirstCameraInfo.CameraInfo.AreaOfInterestPx != this.SecondCameraInfo.CameraInfo.AreaOfInterestPx) {
                    return string.Format("{0}px; {1}px", this.FirstCameraInfo.CameraInfo.AreaOfInterestPx, this.SecondCameraInfo.CameraInfo.AreaOfInterestPx);
                }
                return string.Format("{0}px", this.FirstCameraInfo.CameraInfo.AreaOfInterestPx);
            }
        }

        /// <summary>
        /// Builds the stereo camera info from the CameraInfo of each side and keeps the
        /// first/second order.
        /// </summary>
        public ICameraInfo ToCameraInfo() {
            return new StereoCameraInfoDto(this.FirstCameraInfo.CameraInfo, this.SecondCameraInfo.CameraInfo);
        }

        /// <summary>
        /// Two pairs are equal when their first camera infos are equal and their second camera
        /// infos are equal. Indices, distances and angle are ignored, and swapping the cameras
        /// makes the pairs unequal.
        /// </summary>
        public override bool Equals(object obj) {
            var o = obj as CalibrationStereoCameraInfoDto;
            if (o == null) {
                return false;
            }
            return this.FirstCameraInfo.Equals(o.FirstCameraInfo) && this.SecondCameraInfo.Equals(o.SecondCameraInfo);
        }

        /// <summary>
        /// Matches Equals by mixing the two hashes with a multiplier, so swapped pairs usually hash
        /// differently. The unchecked block lets the product wrap instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                return (this.FirstCameraInfo.GetHashCode() * 397) ^ this.SecondCameraInfo.GetHashCode();
            }
        }
    }
}
