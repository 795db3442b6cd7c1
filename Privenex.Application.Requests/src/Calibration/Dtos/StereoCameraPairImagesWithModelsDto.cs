/*
 * Holds the computed models of both cameras in a stereo pair together with each camera's images.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Types.Grid;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class StereoCameraPairImagesWithModelsDto {
        public StereoCameraPairImagesWithModelsDto([NotNull] IComputedCameraModel firstCameraModel, [NotNull] IComputedCameraModel secondCameraModel,
            [NotNull] IReadOnlyList<CameraImageB> firstImages, [NotNull] IReadOnlyList<CameraImageB> secondImages) {
            // Throws ArgumentException when the two image lists differ in count, so an index valid
            // in one list is valid in the other and images can be taken in pairs. Models and lists
            // are stored without null checks.
            if (firstImages.Count != secondImages.Count) {
                throw new ArgumentException("Logic error - first and second camera image collections must contain the same number of items.");
            }
            this.FirstCameraModel = firstCameraModel;
            this.SecondCameraModel = secondCameraModel;
            this.FirstImages = firstImages;
            this.SecondImages = secondImages;
        }

        [NotNull]
        public IComputedCameraModel FirstCameraModel { get; }

        [NotNull]
        public IComputedCameraModel SecondCameraModel { get; }

        [NotNull]
        public IReadOnlyList<CameraImageB> FirstImages { get; }

        [NotNull]
        public IReadOnlyList<CameraImageB> SecondImages { get; }
    }
}
