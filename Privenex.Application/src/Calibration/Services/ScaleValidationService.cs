/*
 * Works out a scale multiplier for a computed 2D or 3D calibration by measuring the X-axis of each
 * detected coordinate-system grid in world units and comparing the average with a known reference
 * length. The public overloads either take an already computed calibration or load a stored one by
 * id and pick one camera or camera pair by index. All of them feed one shared pipeline: Validate2D
 * or Validate3D turns each grid's origin and X-axis pixels into a world-space length, and
 * BuildResult reduces those lengths to a single ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;

namespace Privenex.Application.Calibration.Services
{
    /// <summary>
    /// Computes a relative multiplier from measured and referenced axis lengths.
    /// </summary>
    public class ScaleValidationService : Requests.Calibration.Services.IScaleValidationService
    {
        /// <summary>
        /// Used only by the overloads that take a stored calibration id; the overloads that take a
        /// computed calibration never touch either repository.
        /// </summary>
        private readonly IRepository<Calibration2D> _calibration2DRepository;
        private readonly IRepository<Calibration3D> _calibration3DRepository;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public ScaleValidationService(IRepository<Calibration2D> calibration2DRepository,
            IRepository<Calibration3D> calibration3DRepository)
        {
            _calibration2DRepository = calibration2DRepository;
            _calibration3DRepository = calibration3DRepository;
        }

        /// <inheritdoc />
        public ScaleValidationResultDto Validate(Requests.Calibration.Services.IComputedCalibration2D computedCalibration2D,
            IReadOnlyList<CoordinateSystemPointsDto> coordInfos, double gridDistanceToReferencePlane,
            double referenceLength)
        {
            // The cast expects a ComputedCalibration2D, so any other IComputedCalibration2D
            // implementation fails here with InvalidCastException.
            return Validate2D(((ComputedCalibration2D)computedCalibration2D).Calibration, coordInfos,
                gridDistanceToReferencePlane, referenceLength);
        }

        /// <inheritdoc />
        public ScaleValidationResultDto Validate(Requests.Calibration.Services.IComputedCalibration3D computedCalibration3D,
            IReadOnlyList<CoordinateSystemPointsDto> firstCoordInfos,
            IReadOnlyList<CoordinateSystemPointsDto> secondCoordInfos,
            double gridDistanceToReferencePlane, double referenceLength)
        {
            // Validate3D pairs grids by index with Zip, which stops at the shorter list. Without
            // this check, unmatched grids would be dropped silently.
            if (firstCoordInfos.Count != secondCoordInfos.Count)
            {
                throw new ArgumentException(
                    $"Logic error - The number of grids detected by first and second cameras must be the same.");
            }

            // Any IComputedCalibration3D that is not a StandardCalibration3D fails this cast with
            // InvalidCastException.
            return Validate3D(((StandardCalibration3D)computedCalibration3D).Calibration, firstCoordInfos,
                secondCoordInfos, gridDistanceToReferencePlane, referenceLength);
        }

        /// <inheritdoc />
        public ScaleValidationResultDto Validate(string calibration2DId,
            SuccessfulCoordinateSystemDetectionCameraDto validCamera, double gridDistanceToReferencePlane,
            double referenceLength)
        {
            var calibration = _calibration2DRepository.Load(calibration2DId);
            // The detection result's CameraIndex selects which stored mono calibration is
            // measured, so it has to match the camera's position in the stored calibration.
            var monoCalibration = calibration.MonoCalibrations[validCamera.CameraIndex];
            return Validate2D(monoCalibration, validCamera.CoordInfos
                , gridDistanceToReferencePlane, referenceLength);
        }

        /// <inheritdoc />
        public ScaleValidationResultDto Validate(string calibration3DId,
            SuccessfulCoordinateSystemDetectionCameraPairDto validCameraPair, double gridDistanceToReferencePlane,
            double referenceLength)
        {
            var calibration = _calibration3DRepository.Load(calibration3DId);
            var stereoCalibration = calibration.StereoCalibrations[validCameraPair.CameraPairIndex];
            return Validate3D(stereoCalibration, validCameraPair.FirstCoordInfos, validCameraPair.SecondCoordInfos,
                gridDistanceToReferencePlane, referenceLength);
        }

        /// <summary>
        /// Validates the computed 2D coordinate system against measured X-axis lengths.
        /// </summary>
        private static ScaleValidationResultDto Validate2D(GalriNor.Calibration.Mono2D.MonoCalibration calibration,
            IReadOnlyList<CoordinateSystemPointsDto> coordInfos, double gridDistanceToReferencePlane,
            double referenceLength)
        {
            // The mapper is built with an offset derived from gridDistanceToReferencePlane. World
            // positions, and so the measured lengths, therefore take the grid's distance from the
            // reference plane into account.
            var gridShiftToWorld =
                GalriNor.Calibration.CoordinateSystem.CoordinateSystemOffset
                    .TowardsCamera(gridDistanceToReferencePlane);
            var mapper = calibration.ToMapper(null, gridShiftToWorld);

            // Produces one length per grid: the world distance between the mapped origin pixel and
            // the mapped X-axis pixel. The array is materialised so that BuildResult can check its
            // length.
            var xAxisLengthsMm =
                coordInfos.Select(c =>
                        mapper.PlaneMapper.ImagePxToWorld(c.ImagePt0Px)
                            .DistanceTo(mapper.PlaneMapper.ImagePxToWorld(c.ImagePtXPx)))
                    .ToArray();

            return BuildResult(xAxisLengthsMm, referenceLength);
        }

        /// <summary>
        /// Validates the computed 3D coordinate system against measured X-axis lengths.
        /// </summary>
        private static ScaleValidationResultDto Validate3D(GalriNor.Calibration.Stereo3D.StereoCalibration calibration,
            IReadOnlyList<CoordinateSystemPointsDto> firstCoordInfos,
            IReadOnlyList<CoordinateSystemPointsDto> secondCoordInfos,
            double gridDistanceToReferencePlane, double referenceLength)
        {
            var gridShiftToWorld =
                GalriNor.Calibration.CoordinateSystem.CoordinateSystemOffset
                    .TowardsCamera(gridDistanceToReferencePlane);
            var mapper = calibration.ToMapper(null, null, gridShiftToWorld);

            // Each grid seen by the first camera is paired with the grid at the same index from
            // the second camera. The origin and the X-axis point are each triangulated from both
            // views before their distance is taken.
            var xAxisLengthsMm =
                firstCoordInfos.Zip(secondCoordInfos, (f, s) => (f, s))
                    .Select(c =>
                        mapper.TriangulateWorldPosition(c.f.ImagePt0Px, c.s.ImagePt0Px)
                            .DistanceTo(mapper.TriangulateWorldPosition(c.f.ImagePtXPx, c.s.ImagePtXPx)))
                    .ToArray();

            return BuildResult(xAxisLengthsMm, referenceLength);
        }

        /// <summary>
        /// Computes the scale multiplier from measured and reference X-axis lengths.
        /// </summary>
        private static ScaleValidationResultDto BuildResult(double[] xAxisLengths, double referenceLength)
        {
            // Fails with an explicit message when there are no grids to measure, instead of
            // leaving it to Average on an empty sequence.
            if (xAxisLengths.Length == 0)
            {
                throw new InvalidOperationException("Logic error - no valid X-axis lengths were computed.");
            }

            var averageXAxisLength = xAxisLengths.Average();
            // The multiplier is the reference divided by the mean measured length. For example, a
            // 100 reference with measured lengths 98 and 102 gives 1.0, and the same reference
            // with a measured 50 gives 2.0.
            return new ScaleValidationResultDto(referenceLength / averageXAxisLength);
        }
    }
}
