/*
 * Pairs one computed camera model with the list of camera images that belong to it; both
 * references are stored as given and cannot be replaced afterwards.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Types.Grid;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class CameraImagesWithModelDto {
        public CameraImagesWithModelDto([NotNull] IComputedCameraModel cameraModel, [NotNull] IReadOnlyList<CameraImageB> images) {
            this.CameraModel = cameraModel;
            this.Images = images;
        }

        [NotNull]
        public IComputedCameraModel CameraModel { get; }

        [NotNull]
        public IReadOnlyList<CameraImageB> Images { get; }
    }
}
