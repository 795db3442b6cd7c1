/*
 * Describes a stereo pair as one camera info built from two single camera infos, and exposes both
 * ids and resolutions in first, second order. Display texts join the two sides with " + " and cut
 * each already shortened id again to ShortenedIdCharacters. Equality, hashing and the == and !=
 * operators all compare the two infos in order, so swapped cameras form a different pair.
 */
using System;
using Privenex.Application.Requests.Resources;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class StereoCameraInfoDto : ICameraInfo {
        /// <summary>
        /// CalibrationStereoCameraInfoDto uses this too, so both stereo texts cut ids to the same
        /// 20 characters.
        /// </summary>
        internal const int ShortenedIdCharacters = 20;

        public StereoCameraInfoDto([NotNull] CameraInfoDto firstCameraDto, [NotNull] CameraInfoDto secondCameraDto) {
            this.FirstCameraInfo = firstCameraDto;
            this.SecondCameraInfo = secondCameraDto;
        }

        [NotNull]
        public CameraInfoDto FirstCameraInfo { get; }

        [NotNull]
        public CameraInfoDto SecondCameraInfo { get; }

        public string CameraIdShortened {
            get { return this.FirstCameraIdShortened + " + " + this.SecondCameraIdShortened; }
        }

        public string CameraInfoString {
            get { return (this.FirstCameraInfo.ProductName ?? Strings.Unknown) + " [" + this.FirstCameraIdShortened + "] + " + (this.SecondCameraInfo.ProductName ?? Strings.Unknown) + " [" + this.SecondCameraIdShortened + "]"; }
        }

        /// <summary>
        /// The pair is non-trackable when either camera is.
        /// </summary>
        public bool IsCameraNonTrackable => this.FirstCameraInfo.IsCameraNonTrackable || this.SecondCameraInfo.IsCameraNonTrackable;

        private string FirstCameraIdShortened {
            get { return CameraInfoDto.ShortenIdIfNeeded(this.FirstCameraInfo.CameraIdShortened, ShortenedIdCharacters); }
        }

        private string SecondCameraIdShortened {
            get { return CameraInfoDto.ShortenIdIfNeeded(this.SecondCameraInfo.CameraIdShortened, ShortenedIdCharacters); }
        }

        public string[] GetCameraIds() {
            return new[] { this.FirstCameraInfo.CameraId, this.SecondCameraInfo.CameraId };
        }

        public Size2I[] GetMaxResolutionsPx() {
            return new[] { this.FirstCameraInfo.MaxResolutionPx, this.SecondCameraInfo.MaxResolutionPx };
        }

        public override bool Equals(object obj) {
            var o = obj as StereoCameraInfoDto;
            // Casting to object keeps the null test from calling the overloaded == below.
            if ((object)o == null) {
                return false;
            }
            return this.FirstCameraInfo.Equals(o.FirstCameraInfo) && this.SecondCameraInfo.Equals(o.SecondCameraInfo);
        }

        public override int GetHashCode() {
            unchecked {
                return (this.FirstCameraInfo.GetHashCode() * 397) ^ this.SecondCameraInfo.GetHashCode();
            }
        }

        /// <summary>
        /// Comparing object casts handles the same instance and nulls without recursing into this
        /// operator. Two nulls are equal, a single null is not, and otherwise Equals decides.
        /// </summary>
        public static bool operator ==(StereoCameraInfoDto obj1, StereoCameraInfoDto obj2) {
            if ((object)obj1 == (object)obj2) {
                return true;
            }
            if ((object)obj1 == null) {
                return false;
            }
            if ((object)obj2 == null) {
                return false;
            }
            return obj1.Equals(obj2);
        }

        public static bool operator !=(StereoCameraInfoDto obj1, StereoCameraInfoDto obj2) {
            return !(obj1 == obj2);
        }
    }
}
