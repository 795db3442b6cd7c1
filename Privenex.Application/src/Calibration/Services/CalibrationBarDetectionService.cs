/*
 * Detects a striped calibration bar in the latest image from every camera and returns, for each
 * camera, the pixel positions of its stripes with their ordinals. Both public entry points fetch
 * the images, dispose of them when done, and share one private pipeline. That pipeline first saves
 * the raw images under a fixed prefix, then builds a joined mapper from the injected Calibration2D
 * using the bar's offset. It then finds each camera's central line and stripe points and joins the
 * points from all cameras by stripe spacing. TryDetectExt also reports why detection failed, while
 * the list-returning overload gives null on any failure.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Mono2D.StrippedRod;
using GalriNor.Calibration.Plane;
using GalriNor.Tracking.ShapeDetectors;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalriNor.Calibration.Mono2D.Reverse;
using Utils.Common.Extensions;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Utils.Logger;
using Privenex.Domain.Repositories;

namespace Privenex.Application.Calibration.Services
{
    public class CalibrationBarDetectionService : ICalibrationBarDetectionService
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CalibrationBarDetectionService));

        private readonly ICameraGroupManager _cameraManager;
        /// <summary>
        /// Source of the joined mapper; its Mappers are indexed by camera in the same order as the
        /// images, so mapper i always pairs with image i.
        /// </summary>
        private readonly Calibration2D _calibration;
        /// <summary>
        /// Receives the raw images on every detection attempt, before any detection work is done.
        /// </summary>
        private readonly IImageRepository<Calibration2D> _calibrationRepository;


        public CalibrationBarDetectionService(ICameraGroupManager cameraManager, Calibration2D calibration, IImageRepository<Calibration2D> calibrationRepository)
        {
            _cameraManager = cameraManager ?? throw new ArgumentNullException(nameof(cameraManager));
            _calibration = calibration ?? throw new ArgumentNullException(nameof(calibration));
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        }


        /// <summary>
        /// On success the DTO carries the per-camera results with an empty status and
        /// DetectionFailureReason.None; otherwise it carries the last detector status and a failure
        /// reason.
        /// </summary>
        public CalibrationBarDetectionResultDto TryDetectExt(CalibrationBarDto calibrationBar)
        {
            var images = _cameraManager.GetLastImages();
            if (images == null)
            {
                // No images means there is nothing to detect in, and this is reported as
                // ImagesNotProvided.
                return new CalibrationBarDetectionResultDto(DetectionFailureReason.ImagesNotProvided);
            }

            // The images are disposed on both the failure return and the success return.
            using (images)
            {
                var joinedPoints = TryDetect(calibrationBar, images, out var failureReason, out var lastStatus);
                if (joinedPoints == null)
                {
                    return new CalibrationBarDetectionResultDto(lastStatus, failureReason);
                }

                return new CalibrationBarDetectionResultDto(ResultToDtos(joinedPoints, images.Count), String.Empty, DetectionFailureReason.None);
            }
        }

        /// <summary>
        /// Returns null both when no images are available and when detection fails, so a caller
        /// needing the reason has to use TryDetectExt.
        /// </summary>
        public IReadOnlyList<DetectedCalibrationBarDto> TryDetect(CalibrationBarDto calibrationBar)
        {

            // A null result is allowed in a using statement; Dispose is skipped and the check
            // below returns null.
            using (var images = _cameraManager.GetLastImages())
            {
                if (images == null)
                {
                    return null;
                }

                var joinedPoints = TryDetect(calibrationBar, images, out _, out _);
                if (joinedPoints == null)
                {
                    return null;
                }

                return ResultToDtos(joinedPoints, images.Count);
            }
        }

        /// <summary>
        /// On success the out values stay None and empty. On failure the method returns null and
        /// sets failureReason, but lastStatus is set only when per-camera detection fails and stays
        /// empty for TooFewPointsDetected.
        /// </summary>
        private IReadOnlyList<JoinedCameraPoint> TryDetect(CalibrationBarDto calibrationBar, 
                                                            IReadOnlyList<CameraImageB> images,
                                                            out DetectionFailureReason failureReason,
                                                            out string lastStatus)
        {
            failureReason = DetectionFailureReason.None;
            lastStatus = String.Empty;

            // Saving comes before every check, so the images are stored even when detection later
            // fails or throws.
            SaveCalibrationImages(_calibrationRepository, images);

            // Each ROI spans its whole image, and planeROIs[i] belongs to images[i].
            var planeROIs = images.Select(im => im.Image.Size).Select(s => new Rectangle2I(s)).ToArray();

            // must be towards camera, because in JoinedMonoMapper() cameras are mapped from the reference plane towards camera
            var coordinateSystemOffset = CoordinateSystemOffset.TowardsCamera(calibrationBar.DistanceToReferencePlane);
            
            var joinedCalibration = _calibration.CreateJoinedMapper(coordinateSystemOffset, planeROIs);

            // Every mapper must expect exactly its image's size; for example, a 1280x1024 image
            // with a mapper whose FullImageSizePx is 2048x1536 throws here.
            for (int i = 0; i < images.Count; i++)
            {
                var mapper = joinedCalibration.Mappers[i];
                if (planeROIs[i].Size != mapper.FullImageSizePx)
                {
                    throw new InvalidOperationException("ROI must be set to full image size.");
                }
            }

            var (cameraSpecimenPoints, status, areImagesFocused) = TryDetectLinePoints(images, joinedCalibration, calibrationBar);
            if (cameraSpecimenPoints == null)
            {
                // The flag is false only when a central line was not found, which is reported as
                // FailedToDetectCentralLine. When central-line detection succeeded but point detection
                // failed, the flag is true and FailedToDetectAnyPoints is reported.
                failureReason = areImagesFocused ? DetectionFailureReason.FailedToDetectAnyPoints : DetectionFailureReason.FailedToDetectCentralLine;
                lastStatus = status.ToString();
                return null;
            }

            // Joins the per-camera points using the bar's world stripe spacing; cameras skipped
            // for poor focus take part with empty point lists.
            var result = EquidistantPointTransformComputer.TryExtractJoinedPoints(joinedCalibration, cameraSpecimenPoints, calibrationBar.LineSpacingWorld);
            if (result == null)
            {
                failureReason = DetectionFailureReason.TooFewPointsDetected;
            }

            return result;
        }

        /// <summary>
        /// Regroups joined points by camera. For each camera index from 0 to cameraCount-1, it
        /// collects that camera's pixel position from every joined point that has an ordinal,
        /// keeping pxs and ordinals index-aligned, and drops joined points that lack an ordinal.
        /// For example, ordinals 3 and 4 each seen by cameras 0 and 1 give camera 0 two positions
        /// with ordinals [3, 4]. A camera seen in no joined point still gets an entry with empty
        /// lists, so the result has exactly cameraCount items.
        /// </summary>
        private static IReadOnlyList<DetectedCalibrationBarDto> ResultToDtos(IReadOnlyList<JoinedCameraPoint> joinedPoints, int cameraCount)
        {
            var results = new List<DetectedCalibrationBarDto>();
            for (int c = 0; c < cameraCount; c++)
            {
                var pxs = new List<Point2D>();
                var ordinals = new List<int>();

                foreach (var joinedPoint in joinedPoints)
                {
                    foreach (var point in joinedPoint.Points)
                    {
                        if (point.CameraIndex == c)
                        {
                            if (joinedPoint.Ordinal.HasValue)
                            {
                                pxs.Add(point.PosPx);
                                ordinals.Add(joinedPoint.Ordinal.Value);
                            }
                        }
                    }
                }

                results.Add(new DetectedCalibrationBarDto(pxs, ordinals));
            }

            return results;
        }

        /// <summary>
        /// Detects line points on rod for all cameras
        /// </summary>
        /// <param name="images"></param>
        /// <param name="joinedCalibration"></param>
        /// <param name="calibrationBar"></param>
        /// <returns>Returns points on rod or <c>null</c> if the status is something else than <see cref="StatusCode.Ok"/></returns>
        private static ValueTuple<IReadOnlyList<Point2D>[], StatusCode, bool> TryDetectLinePoints(IReadOnlyList<CameraImageB> images, JoinedMonoMapper joinedCalibration, CalibrationBarDto calibrationBar)
        {
            // One slot per camera, filled in camera order; the array is returned only when every
            // camera either yielded points or was skipped for focus.
            var cameraSpecimenPoints = new IReadOnlyList<Point2D>[images.Count];

            var specimenType = calibrationBar.CalibrationBarTypeDto.ConvertTo<RodSpecimenType>();
            double stripSpacing = calibrationBar.LineSpacingWorld;

            for (int iCam = 0; iCam < images.Count; iCam++)
            {
                var mapper = joinedCalibration.Mappers[iCam];

                var detectParams = StrippedRodDetector2Params.Create(specimenType, mapper);
                detectParams.StripeWorldSpacing = stripSpacing;

                var image = images[iCam].Image;

                var (p12, status, gradient) = StrippedRodDetector2.TryDetectCentralLine(image, iCam, joinedCalibration, detectParams);
                // The focus test runs before the central-line result is checked. A camera below
                // MinGradient is therefore skipped with an empty point list, even when its central
                // line was not found, and it does not fail the whole detection. With no
                // MinGradient, no camera is skipped.
                if (calibrationBar.MinGradient.HasValue && gradient < calibrationBar.MinGradient)
                {
                    Log.Info($"Image for camera {iCam} does not have sufficient focus. " +
                            $"Min requested gradient is {calibrationBar.MinGradient}, " +
                            $"but the detected gradient is only {gradient}.");

                    cameraSpecimenPoints[iCam] = new Point2D[0];
                    continue;
                }
                else if (!p12.HasValue)
                {
                    Log.Info($"Failed to detect central line for camera {iCam}: {status} " +
                        $"(SpecimenType = {specimenType}, Offset = {calibrationBar.DistanceToReferencePlane}, Spacing = {stripSpacing})");
                    // The focus flag is false here, so the caller reports FailedToDetectCentralLine rather
                    // than FailedToDetectAnyPoints.
                    return (null, status, false);
                }

                (var pointsOnRod, var statusPts) = StrippedRodDetector2.TryDetectLinePoints(image, p12.Value, mapper.PlaneMapper, detectParams);
                if (pointsOnRod == null)
                {
                    Log.Info($"Failed to detect points for camera {iCam}: {statusPts}" +
                        $"(SpecimenType = {specimenType}, Offset = {calibrationBar.DistanceToReferencePlane}, Spacing = {stripSpacing})");
                    // The focus flag is true here, so the caller reports FailedToDetectAnyPoints.
                    return (null, statusPts, true);
                }

                cameraSpecimenPoints[iCam] = pointsOnRod;
            }

            return (cameraSpecimenPoints, StatusCode.Ok, true);
        }

        private static void SaveCalibrationImages(IImageRepository<Calibration2D> calibrationRepository, IReadOnlyList<CameraImageB> images)
        {
            if (calibrationRepository == null) { throw new ArgumentNullException(nameof(calibrationRepository)); }
            if (images == null) { throw new ArgumentNullException(nameof(images)); }

            const string detectionPrefix = "_rod";

            // clearing images is important to provide the last ones which are losely connected to last grid hits 
            calibrationRepository.ClearImages(detectionPrefix);

            // File names use a two-digit camera index, so camera 3 becomes _rod-03.bmp, and an
            // index of 100 or more gives three digits. The saves run in parallel, so the
            // repository's SaveImage is called concurrently.
            Parallel.For(0, images.Count, i =>
            {
                string filename = $"{detectionPrefix}-{i:00}.bmp";
                calibrationRepository.SaveImage(images[i].Image, filename);
            });
        }
    }
}
