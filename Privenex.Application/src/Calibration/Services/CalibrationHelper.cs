using System;
using System.Collections.Generic;
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Grid;

namespace Privenex.Application.Calibration.Services
{
    /// <summary>Steps shared by the grid calibration services.</summary>
    internal static partial class CalibrationHelper
    {
        /// <summary>Saves the images of one detection as '{prefix}{sequence:000}-{camera:00}{reason}.bmp'.</summary>
        public static void SaveCalibrationImages<T>(IImageRepository<T> repository, IReadOnlyList<ImageB> images,
            int sequenceNumber, string filePrefix, string reason = null) where T : class, ICalibration
        {
            for (int i = 0; i < images.Count; i++)
            {
                repository.SaveImage(images[i], $"{filePrefix}{sequenceNumber:000}-{i:00}{reason}.bmp");
            }
        }

        /// <summary>The camera model of the grids; null on failure when <paramref name="modelNullOnError"/>, else the failure is thrown.</summary>
        public static SingleCameraModel TryComputeCameraModel(CameraModelComputer modelComputer, IReadOnlyCollection<CalibrationGridPoints> grids,
            string cameraId, string cameraModelName, bool cameraIsNonTrackable, bool modelNullOnError)
        {
            try
            {
                return modelComputer.Compute(new CameraInfo(cameraId, cameraModelName), grids);
            }
            catch (Exception) when (modelNullOnError)
            {
                return null;
            }
        }

        /// <summary>The detected grid with the reprojection error of its camera model; null without a model.</summary>
        public static DetectedGridDto GridPointsAndCameraModelToDetectedGridDto(this CalibrationGridPoints gridPoints, SingleCameraModel cameraModel) =>
            cameraModel == null ? null : CalibrationInfoAssembler.CreateDetectedGridDto(gridPoints, cameraModel);
    }
}
