/*
 * Runs the 3D camera pose calibration on one recorded frame instead of live cameras. The
 * constructor passes the two camera models, the repository and the length unit name to the base
 * class and fixes the frame index. GetDetectionImages then reads that frame for the chosen camera
 * indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using CameraLibrary.Common.ImageSource.RandomAccess;
using GalriNor.Common;
using GalriNor.Common.LinearAlgebra;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using static GalriNor.Common.Helpers;
using Math = System.Math;
using GalriNor.Calibration.Stereo3D;

namespace Privenex.Application.Calibration.Services
{
    public class OfflineCameraPoseCalibrationService3D : CameraPoseCalibrationService3DBase
    {
        private readonly IRecordedImagesAccessor _imagesAccessor;
        private readonly IList<int> _cameraIndices;
        private readonly int _frameIndex;

        public OfflineCameraPoseCalibrationService3D(IRecordedImagesAccessor imagesAccessor,
            IComputedCalibration cam0CameraModel,
            IComputedCalibration cam1CameraModel,
            IImageRepository<Calibration3D> calibrationRepository,
            string lengthUnitName,
            IList<int> cameraIndices,
            int frameIndex) : base(cam0CameraModel, cam1CameraModel, calibrationRepository, lengthUnitName)
        {
            _imagesAccessor = imagesAccessor ?? throw new ArgumentNullException(nameof(imagesAccessor));
            _cameraIndices = cameraIndices ?? throw new ArgumentNullException(nameof(cameraIndices));

            // Valid indices run from 0 to FramesCount - 1; with 10 recorded frames, index 9 is
            // accepted and 10 throws.
            if (frameIndex < 0 || frameIndex >= imagesAccessor.FramesCount)
            {
                throw new ArgumentOutOfRangeException(nameof(frameIndex), $"Requested image index is '{frameIndex}' but only {imagesAccessor.FramesCount} images exists.");
            }
            _frameIndex = frameIndex;
        }

        protected override RetainableList<CameraImageB> GetDetectionImages()
        {
            // Reads the same frame on every call; the index list is kept by reference and copied
            // to an array here, so changes the caller makes to it later show up in later reads.
            return _imagesAccessor.GetImages(_frameIndex, _cameraIndices.ToArray());
        }
    }
}
