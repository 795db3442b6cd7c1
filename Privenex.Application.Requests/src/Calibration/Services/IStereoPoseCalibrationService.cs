/*
 * Declares two ways to get a stereo calibration from the two camera models: from pairs of grids
 * that have already been detected, or by detecting correspondences in a single image pair within
 * regions of interest.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IStereoPoseCalibrationService
    {
        /// <summary>
        /// Each tuple pairs a grid from the first camera with one from the second. The image sizes
        /// are passed separately from the camera models.
        /// </summary>
        IComputedCalibration3D Compute(IReadOnlyList<(DetectedGridDto FirstGrid, DetectedGridDto SecondGrid)> gridDtos, CalibrationGridInfoDto gridInfoDto, IComputedCameraModel firstCameraModel, IComputedCameraModel secondCameraModel, Size2I firstImageSize, Size2I secondImageSize);
        /// <summary>
        /// The nullable tuple lets this return no result at all. Progress is reported in percent,
        /// ct cancels the work, and the length unit name is passed through explicitly.
        /// </summary>
        Task<(StereoPoseDetectionResultDto, IComputedCalibration3D)?> DetectAndComputeAsync(ImageB firstCameraImage, ImageB secondCameraImage, Rectangle2I firstRoiPx, Rectangle2I secondRoiPx, IComputedCameraModel firstCameraModel, IComputedCameraModel secondCameraModel, CorrespondenceFinderOptionsDto opts, string lengthUnitName, IProgress<int> percentProgress, CancellationToken ct);
    }
}
