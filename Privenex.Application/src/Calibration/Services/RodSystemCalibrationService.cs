/*
 * Detects a striped calibration rod in the latest camera images and derives one corrective
 * transform per camera, which is later applied to the shared 2D calibration. Both public detection
 * methods go through the private TryDetect. It saves the images, builds a joined mapper offset
 * towards the camera by the bar's distance to the reference plane, finds the central line and
 * stripe points in each camera, and joins the points across cameras. TryDetectAndComputeTransform
 * also fits the line transforms and stores them in _detectedTransform. ApplyAndGetCalibration
 * reads that field, so it only works after a fit has succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Cameras;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.Plane2D;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Mono2D.Reverse;
using GalriNor.Calibration.Mono2D.StrippedRod;
using GalriNor.Tracking.ShapeDetectors;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Grid;
using GalriNor.Types.Calibration;
using GalriNor.Common.LinearAlgebra;
using Utils.Common.Extensions;
using Utils.Logger;

namespace Privenex.Application.Calibration.Services
{
    // ReSharper disable once InconsistentNaming
    public class RodSystemCalibrationService : IRodSystemCalibrationService
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(RodSystemCalibrationService));

        private readonly ICameraGroupManager _cameraManager;
        private readonly Calibration2D _calibration;
        private readonly IImageRepository<Calibration2D> _calibrationRepository;
        /// <summary>
        /// Written only when a fit succeeds in TryDetectAndComputeTransform. Any failing call
        /// returns before the assignment, so the last successful transforms stay here until
        /// ApplyAndGetCalibration applies them.
        /// </summary>
        private ITransform2D[]? _detectedTransform;

        public RodSystemCalibrationService(ICameraGroupManager cameraManager, Calibration2D calibration,
            IImageRepository<Calibration2D> calibrationRepository)
        {
            _cameraManager = cameraManager ?? throw new ArgumentNullException(nameof(cameraManager));
            _calibration = calibration ?? throw new ArgumentNullException(nameof(calibration));
            _calibrationRepository = calibrationRepository ??
                                     throw new ArgumentNullException(nameof(calibrationRepository));
        }

        /// <summary>
        /// Every exit returns a DTO: a missing image set, failed detection or failed fit each
        /// carries its failure reason. On success it carries the per-camera points, the per-camera
        /// RMSE values and a flag telling whether any RMSE exceeds maxRmsError.
        /// </summary>
        public CalibrationBarDetectionResultDto? TryDetectAndComputeTransform(CalibrationBarDto calibrationBar, double maxRmsError)
        {
            // The image set is disposed when the method returns, after detection and fitting have
            // finished using it.
            using var images = _cameraManager.GetLastImages();
            if (images == null)
                return new CalibrationBarDetectionResultDto(DetectionFailureReason.ImagesNotProvided);
            var joinedPoints = TryDetect(calibrationBar, images, out var failureReason, out var lastStatus, out bool isIndependent);
            if (joinedPoints == null)
                return new CalibrationBarDetectionResultDto(lastStatus, failureReason);
            
            // Compute transforms to normalize each camera's measurements (to have the detected line at 0).
            // This is necessary for correct corner tracking for profile projection in SAR.
            TransformResult[]? corrTransfs = null;
            // Independent cameras each get their own fit. Otherwise a single fit over all joined
            // points is repeated images.Count times, so the array index still matches the camera
            // index.
            if (isIndependent)
                corrTransfs = EquidistantPointTransformComputer.TryComputeLineTransformFitIndependent(images.Count, joinedPoints,
                    calibrationBar.LineSpacingWorld);
            else
            {
                var commonCorrTransf = EquidistantPointTransformComputer.TryComputeLineTransformFitGlobal(joinedPoints,
                    calibrationBar.LineSpacingWorld);
                if (commonCorrTransf != null)
                    corrTransfs = Enumerable.Repeat(commonCorrTransf, images.Count).ToArray();
            }

            // A failed fit from either branch ends up here and is reported as
            // TooFewPointsDetected.
            if (corrTransfs == null)
                return new CalibrationBarDetectionResultDto(null, null, false, string.Empty,
                    DetectionFailureReason.TooFewPointsDetected);
            _detectedTransform = corrTransfs.Select(o => o.Transform).ToArray();
            var rmseVals = corrTransfs.Select(o => o.WorldRmse).ToArray();

            var barPoints = ResultToDtos(joinedPoints, images.Count);
            // For example, with maxRmsError 0.05 and rmseVals [0.02, 0.07] the flag is true. The
            // transforms have already been stored, so they can still be applied.
            var isRmseOverThreshold = rmseVals.Any(rmse => rmse > maxRmsError);
            return new CalibrationBarDetectionResultDto(barPoints, rmseVals, isRmseOverThreshold, string.Empty,
                DetectionFailureReason.None);
        }

        /// <summary>
        /// Detection only: it leaves _detectedTransform untouched and drops the failure details,
        /// returning null for missing images or failed detection. The images are still saved to the
        /// repository.
        /// </summary>
        public IReadOnlyList<DetectedCalibrationBarDto>? TryDetect(CalibrationBarDto calibrationBar)
        {
            using var images = _cameraManager.GetLastImages();
            if (images == null)
                return null;
            var joinedPoints = TryDetect(calibrationBar, images, out var failureReason, out var lastStatus, out bool isIndependent);
            if (joinedPoints == null)
                return null;

            return ResultToDtos(joinedPoints, images.Count);
        }

        private IReadOnlyList<JoinedCameraPoint>? TryDetect(CalibrationBarDto calibrationBar, IReadOnlyList<CameraImageB> images,
            out DetectionFailureReason failureReason, out string lastStatus, out bool isIndependent)
        {
            failureReason = DetectionFailureReason.None;
            lastStatus = string.Empty;

            // Saving comes before detection, so even a failed attempt replaces the previously
            // stored rod images.
            SaveCalibrationImages(_calibrationRepository, images);

            // Each ROI is a rectangle spanning the whole image, built from that image's size.
            var roiRects = images.Select(im => im.Image.Size).Select(s=>new Rectangle2I(s)).ToArray();
            var calibration = _calibration.CreateJoinedMapper(CoordinateSystemOffset.TowardsCamera(calibrationBar.DistanceToReferencePlane), roiRects);
            isIndependent = calibration.CamerasIndependent;
            // A mapper whose full image size differs from the captured image throws here, instead
            // of returning a failure reason.
            for(int i = 0; i < images.Count; i++)
            {
                var fc = calibration.Mappers[i];
                if (roiRects[i].Size != fc.FullImageSizePx)
                    throw new InvalidOperationException("ROI must be set to full image size.");
            }

            var (points, status, isIndependentImg) = TryDetectLinePoints(images, calibration, calibrationBar);
            if (points == null)
            {
                // A failure at central-line detection is reported as FailedToDetectCentralLine, and a failure
                // at point detection as FailedToDetectAnyPoints, following the flag TryDetectLinePoints
                // returns.
                failureReason = isIndependentImg ? DetectionFailureReason.FailedToDetectAnyPoints : DetectionFailureReason.FailedToDetectCentralLine;
                lastStatus = status.ToString();
                return null;
            }
            // Points from the separate cameras are joined using the bar's world line spacing. A
            // null result is reported as TooFewPointsDetected.
            var joinedPoints = EquidistantPointTransformComputer.TryExtractJoinedPoints(calibration, points, calibrationBar.LineSpacingWorld, calibration.CamerasIndependent);
            if (joinedPoints == null)
                failureReason = DetectionFailureReason.TooFewPointsDetected;
            return joinedPoints;
        }

        public ICorrectedCalibration ApplyAndGetCalibration()
        {
            // Throws only if no fit has ever succeeded on this instance.
            if (_detectedTransform == null)
                throw new InvalidOperationException("No calibration bar has been detected.");           
            // The transforms are applied to the _calibration instance in place, and that same
            // instance is then wrapped.
            _calibration.ChangeCorrectiveTransform(_detectedTransform);
            return new CorrectedCalibration(_calibration);
        }
        
        #region Common Algorithm

        /// <summary>
        /// Builds one DTO for each camera index from 0 to cameraCount - 1. Each one collects that
        /// camera's pixel positions from joined points that have an ordinal, in the order of
        /// joinedPoints. Points without an ordinal are dropped, and a camera with no matches gets
        /// empty lists. For example, a joined point with ordinal 3 seen by cameras 0 and 1 adds
        /// ordinal 3 to both lists.
        /// </summary>
        private static List<DetectedCalibrationBarDto> ResultToDtos(
            IReadOnlyList<JoinedCameraPoint> joinedPoints, int cameraCount)
        {
            var barPoints = new List<DetectedCalibrationBarDto>();
            for (int i = 0;
                 i < cameraCount;
                 i++) // Prepare individual orderly arrays of points, one array per camera.
            {
                var posPx = new List<Point2D>();
                var ordinals = new List<int>();
                foreach (JoinedCameraPoint jp in joinedPoints)
                    foreach (SingleCameraPoint pt in jp.Points)
                        if (pt.CameraIndex == i)
                            if (jp.Ordinal != null)
                            {
                                posPx.Add(pt.PosPx);
                                ordinals.Add(jp.Ordinal.Value);
                            }

                var cameraPoints = new DetectedCalibrationBarDto(posPx, ordinals);
                barPoints.Add(cameraPoints);
            }

            return barPoints;
        }

        /// <summary>
        /// The returned flag is false only when central-line detection failed. It is true when
        /// point detection failed and on success, which is how TryDetect chooses the failure
        /// reason.
        /// </summary>
        private static (IReadOnlyList<Point2D>[]? points, StatusCode status, bool isIndependent) TryDetectLinePoints(IReadOnlyList<CameraImageB> images,
            JoinedMonoMapper joinedCalibration, CalibrationBarDto calibrationBar)
        {
            // Extract points progressively, by scanning along the line.
            var linePoints = new IReadOnlyList<Point2D>[images.Count];
            var specimenType = calibrationBar.CalibrationBarTypeDto.ConvertTo<RodSpecimenType>();
            var spacing = calibrationBar.LineSpacingWorld;

            for (int camIndex = 0; camIndex < images.Count; camIndex++)
            {
                var roiCalibration = joinedCalibration.Mappers[camIndex];
                // Both names refer to the same mapper; the ROI covers the full image, as checked
                // in TryDetect.
                var fullCalibration = roiCalibration;
                var prms = StrippedRodDetector2Params.Create(specimenType, fullCalibration);
                // The stripe spacing comes from the bar's world line spacing, not from the
                // defaults chosen by the specimen type.
                prms.StripeWorldSpacing = spacing;
                
                var img = images[camIndex].Image;
                var (line, status, maxGradient) = StrippedRodDetector2.TryDetectCentralLine(img, camIndex,
                    joinedCalibration, prms);
                // The focus check runs before the null-line check, so a blurry camera is never
                // reported as a line failure. With MinGradient 20 and maxGradient 12, that camera
                // gets an empty point list and the loop moves on.
                if (calibrationBar.MinGradient != null && maxGradient < calibrationBar.MinGradient)
                {
                    // This is not an error, but rather an indication that the image was not focused enough.
                    // We treat this as a pseudo-error in order to simplify client-side code.
                    Log.Info($"Image for camera {camIndex} does not have sufficient focus. " +
                             $"Min requested gradient is {calibrationBar.MinGradient}, " +
                             $"but the detected gradient is only {maxGradient}.");
                    linePoints[camIndex] = Array.Empty<Point2D>();
                    continue;
                }
                
                if (line == null)
                {
                    Log.Info($"Failed to detect central line for camera {camIndex}: {status} " +
                             $"(SpecimenType = {specimenType}, Offset = {calibrationBar.DistanceToReferencePlane}, Spacing = {spacing})");
                    // The first failing camera ends the whole detection, and later cameras are not
                    // examined.
                    return (null, status, false);
                }

                var (points, dotStatus) =
                    StrippedRodDetector2.TryDetectLinePoints(img, line.Value, roiCalibration.PlaneMapper, prms);
                if (points == null)
                {
                    Log.Info($"Failed to detect points for camera {camIndex}: {dotStatus}" +
                             $"(SpecimenType = {specimenType}, Offset = {calibrationBar.DistanceToReferencePlane}, Spacing = {spacing})");
                    return (null, dotStatus, true);
                }

                linePoints[camIndex] = points;
            }

            // Reaching here means every camera has either detected points or an empty list from
            // the focus check.
            return (linePoints, StatusCode.Ok, true);
        }

        #endregion

        /// <summary>
        /// Clears the stored "_rod" images, then writes each image in parallel with a two-digit
        /// index. Index 3, for example, becomes "_rod-03.bmp".
        /// </summary>
        private static void SaveCalibrationImages(IImageRepository<Calibration2D> calibrationRepository,
            IReadOnlyList<CameraImageB> images)
        {
            if (calibrationRepository == null)
                throw new ArgumentNullException(nameof(calibrationRepository));
            if (images == null)
                throw new ArgumentNullException(nameof(images));
            calibrationRepository.ClearImages("_rod");
            Parallel.For(0, images.Count, i =>
            {
                calibrationRepository.SaveImage(images[i].Image, $"{"_rod"}-{i:00}.bmp");
            });
        }
    }
}
