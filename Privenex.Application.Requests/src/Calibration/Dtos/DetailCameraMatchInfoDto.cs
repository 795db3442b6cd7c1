/*
 * Records, for one camera, the point matches found between the scene and detail images, which of
 * them are inliers, and the resulting error, polygon and working distance.
 */
using System;
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class DetailCameraMatchInfoDto {
        /// <summary>
        /// The scene points and detail points must both have the inlier mask's length; otherwise an
        /// ArgumentException names the list that differs. Entry i of each list describes the same
        /// match.
        /// </summary>
        public DetailCameraMatchInfoDto([NotNull] string cameraId, [NotNull] IReadOnlyList<Point2D> scenePointsPx, [NotNull] IReadOnlyList<Point2D> detailPointsPx,
            [NotNull] IReadOnlyList<bool> inlierMask) {
            if (scenePointsPx.Count != inlierMask.Count) {
                throw new ArgumentException(nameof(scenePointsPx));
            }
            if (detailPointsPx.Count != inlierMask.Count) {
                throw new ArgumentException(nameof(detailPointsPx));
            }
            this.CameraId = cameraId;
            this.ScenePointsPx = scenePointsPx;
            this.DetailPointsPx = detailPointsPx;
            this.InlierMask = inlierMask;
        }

        [NotNull]
        public string CameraId { get; }

        [NotNull]
        public IReadOnlyList<Point2D> ScenePointsPx { get; }

        [NotNull]
        public IReadOnlyList<Point2D> DetailPointsPx { get; }

        [NotNull]
        public IReadOnlyList<bool> InlierMask { get; }

        public double ReProjectionErrorPx { get; set; }

        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public Point2D?[] SceneCameraPolygonPx { get; set; } = Array.Empty<Point2D?>();

        public double WorkingDistance { get; set; }

        /// <summary>
        /// With one decimal each, working distance 250 and error 0.37 give "cam1 WD=250.0 Err=0.4".
        /// </summary>
        public override string ToString() {
            return $"{CameraId} WD={WorkingDistance:F1} Err={ReProjectionErrorPx:F1}";
        }
    }
}
