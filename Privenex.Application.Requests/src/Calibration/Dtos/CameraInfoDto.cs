/*
 * Identifies a single camera by its id and carries its names and sensor sizes for display and
 * lookup. Two factory methods build entries for a folder-based camera, where a file or directory
 * path serves as the id, and for a centered camera. Both leave the product name null, so
 * CameraInfoString shows Strings.Unknown. Identity is the id alone, and ShortenIdIfNeeded is
 * shared with the stereo and model file DTOs.
 */
using Privenex.Application.Requests.Resources;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;
using Utils.Common.Extensions;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class CameraInfoDto : ICameraInfo {
        private const string FolderCameraId = "Folder Camera";
        private const string CenteredCameraId = "Centered Camera";

        public CameraInfoDto(string productName, string modelName, [NotNull] string cameraId,
            Size2I maxResolutionPx, Rectangle2I? areaOfInterestPx = null) {
            this.ProductName = productName;
            this.ModelName = modelName;
            this.CameraId = cameraId;
            this.MaxResolutionPx = maxResolutionPx;
            this.AreaOfInterestPx = areaOfInterestPx;
        }

        /// <summary>
        /// The path becomes the camera id, so equality and hashing of folder cameras follow the
        /// exact path text.
        /// </summary>
        [NotNull]
        public static CameraInfoDto CreateFolderCameraInfo([NotNull] string fileOrDirectoryPath, Size2I maxResolutionPx) {
            return new CameraInfoDto(null, FolderCameraId, fileOrDirectoryPath, maxResolutionPx);
        }

        [NotNull]
        public static CameraInfoDto CreateCenteredCameraInfo([NotNull] string cameraId, Size2I maxResolutionPx) {
            return new CameraInfoDto(null, CenteredCameraId, cameraId, maxResolutionPx);
        }

        public string ProductName { get; }

        public string ModelName { get; }

        [NotNull]
        public string CameraId { get; }

        public string CameraIdShortened {
            get { return ShortenIdIfNeeded(this.CameraId); }
        }

        public string CameraInfoString {
            get { return (this.ProductName ?? Strings.Unknown) + " [" + this.CameraIdShortened + "]"; }
        }

        public Size2I MaxResolutionPx { get; }

        public Rectangle2I? AreaOfInterestPx { get; }

        /// <summary>
        /// This is the only mutable member, and it takes no part in Equals or GetHashCode.
        /// </summary>
        public bool IsCameraNonTrackable { get; set; }

        /// <summary>
        /// Ids up to numCharacters long are returned unchanged. Longer ones are passed to Truncate
        /// with numCharacters-3 and get "..." appended. For example, a 40-character id with the
        /// default 30 is passed to Truncate with 27.
        /// </summary>
        internal static string ShortenIdIfNeeded([NotNull] string cameraId, int numCharacters = 30) {
            if (cameraId.Length <= numCharacters) {
                return cameraId;
            }
            return cameraId.Truncate(numCharacters-3) + "...";
        }

        public string[] GetCameraIds() {
            return new[] {this.CameraId};
        }

        public Size2I[] GetMaxResolutionsPx() {
            return new[] {this.MaxResolutionPx};
        }

        /// <summary>
        /// Equality compares only the ids, ordinally through string ==, which matches GetHashCode.
        /// Names and sizes are ignored.
        /// </summary>
        public override bool Equals(object obj) {
            var o = obj as CameraInfoDto;
            if (o == null) {
                return false;
            }
            return o.CameraId == this.CameraId;
        }

        public override int GetHashCode() {
            return this.CameraId.GetHashCode();
        }
    }
}
