/*
 * Presents a saved camera model file by adding the model name, camera id, resolution, focal
 * length, reprojection error, principal point, distortion coefficients and fields of view to the
 * base file name and path. The principal point, coefficients and angles stay private and are
 * exposed only as formatted strings, each rebuilt on every read. All numbers are formatted with
 * the current culture through string.Format.
 */
using System;
using Privenex.Application.Requests.Common.Dtos;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class CameraModelFileInfoDto: FileInfoDto {
        private readonly string _modelName;
        private readonly Point2D _principalPointPx;
        private readonly double _distortionCoeffK1;
        private readonly double _distortionCoeffK2;
        private readonly double _distortionCoeffK3;
        private readonly double _distortionCoeffP1;
        private readonly double _distortionCoeffP2;
        private readonly double _horizontalFoV;
        private readonly double _verticalFoV;
        private readonly double _diagonalFoV;

        /// <summary>
        /// Name and path go to the FileInfoDto base; every other argument is stored unchanged.
        /// </summary>
        public CameraModelFileInfoDto(DateTime modificationTime, string name, string path, string modelName, [NotNull] string cameraId, Size2I maxResolutionPx,
            int focalLengthPx, double reprojectionErrorPx,
            Point2D principalPointPx,
            double distortionCoeffK1, double distortionCoeffK2, double distortionCoeffK3, double distortionCoeffP1, double distortionCoeffP2,
            double horizontalFoV, double verticalFoV, double diagonalFoV)
            : base(name, path) {
            this.ModificationTime = modificationTime;
            this._modelName = modelName;
            this.CameraId = cameraId;
            this.MaxResolutionPx = maxResolutionPx;
            this.FocalLengthPx = focalLengthPx;
            this.ReprojectionErrorPx = reprojectionErrorPx;
            this._principalPointPx = principalPointPx;
            this._distortionCoeffK1 = distortionCoeffK1;
            this._distortionCoeffK2 = distortionCoeffK2;
            this._distortionCoeffK3 = distortionCoeffK3;
            this._distortionCoeffP1 = distortionCoeffP1;
            this._distortionCoeffP2 = distortionCoeffP2;
            this._horizontalFoV = horizontalFoV;
            this._verticalFoV = verticalFoV;
            this._diagonalFoV = diagonalFoV;
        }

        public DateTime ModificationTime { get; }

        [NotNull]
        public string CameraId { get; }

        /// <summary>
        /// Uses the model name rather than a product name, with the id shortened to the default 30
        /// characters. A null model name leaves the part before the bracket empty.
        /// </summary>
        public string CameraInfoString {
            get { return this._modelName + " [" + CameraInfoDto.ShortenIdIfNeeded(this.CameraId) + "]"; }
        }

        public Size2I MaxResolutionPx { get; }

        public int FocalLengthPx { get; }

        public double ReprojectionErrorPx { get; }

        /// <summary>
        /// Both coordinates are rounded to whole pixels, so (640.4, 479.6) gives "[640;480]px".
        /// </summary>
        public string PrincipalPointString {
            get { return string.Format("[{0:F0};{1:F0}]px", this._principalPointPx.X, this._principalPointPx.Y); }
        }

        [NotNull]
        public string DistortionCoefficientsString {
            // When K3, P1 and P2 are all exactly zero, only K1 and K2 are shown; with a dot
            // separator, -0.12345 and 0.05 give "-0.123;0.050". Any nonzero value among the three
            // switches the output to all five values, in the order K1, K2, K3, P1, P2.
            get {
                if (this._distortionCoeffK3 == 0 && this._distortionCoeffP1 == 0 && this._distortionCoeffP2 == 0) {
                    return string.Format("{0:F3};{1:F3}", this._distortionCoeffK1, this._distortionCoeffK2);
                }
                return string.Format("{0:F3};{1:F3};{2:F3};{3:F3};{4:F3}", this._distortionCoeffK1, this._distortionCoeffK2, this._distortionCoeffK3,
                    this._distortionCoeffP1, this._distortionCoeffP2);
            }
        }

        /// <summary>
        /// Angles are rounded to whole degrees, so 62.6 shows as 63°; the vertical and diagonal
        /// strings work the same way.
        /// </summary>
        [NotNull]
        public string HorizontalFoVString {
            get { return string.Format("{0:F0}°", this._horizontalFoV); }
        }

        [NotNull]
        public string VerticalFoVString {
            get { return string.Format("{0:F0}°", this._verticalFoV); }
        }

        [NotNull]
        public string DiagonalFoVString {
            get { return string.Format("{0:F0}°", this._diagonalFoV); }
        }
    }
}
