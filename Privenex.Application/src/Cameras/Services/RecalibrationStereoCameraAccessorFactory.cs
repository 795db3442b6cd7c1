/*
 * Builds a stereo camera accessor that reads one stored frame from a recorded measurement. Create
 * checks its arguments, resolves the record folder of the named method and record, opens a
 * recorded images accessor with one camera per area of interest, checks the frame index against
 * the frames found, and wraps pairs, areas, accessor and frame index in an
 * OfflineStereoCameraAccessor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Privenex.Application.Common.Helpers;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Domain.Cameras;
using CameraLibrary.Common.ImageSource.RandomAccess;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration.Stereo3D;

namespace Privenex.Application.Cameras.Services
{
    public class RecalibrationStereoCameraAccessorFactory : IRecalibrationStereoCameraAccessorFactory
    {
        private readonly IRecordedImagesAccessorFactory _imagesAccessorFactory;
        private readonly IImagePlayerRecorderSettingsFactory _settingsFactory;
        private readonly MethodRepositoryHelper _methodRepositoryHelper;

        public RecalibrationStereoCameraAccessorFactory(IRecordedImagesAccessorFactory imagesAccessorFactory,
            IImagePlayerRecorderSettingsFactory settingsFactory,
            MethodRepositoryHelper methodRepositoryHelper)
        {
            _imagesAccessorFactory =
                imagesAccessorFactory ?? throw new ArgumentNullException(nameof(imagesAccessorFactory));
            _settingsFactory = settingsFactory ?? throw new ArgumentNullException(nameof(settingsFactory));
            _methodRepositoryHelper = methodRepositoryHelper ??
                                      throw new ArgumentNullException(nameof(methodRepositoryHelper));
        }

        public IRecalibrationStereoCameraAccessor Create(IReadOnlyList<StereoCameraPair> pairs, IReadOnlyList<Rectangle2I> aoIs,
            string methodName, string recordName, int frameIndex)
        {
            // All four reference arguments are checked before any file system access; frameIndex
            // is checked later, once the frame count is known.
            if (pairs == null)
            {
                throw new ArgumentNullException(nameof(pairs));
            }

            if (aoIs == null)
            {
                throw new ArgumentNullException(nameof(aoIs));
            }

            if (methodName == null)
            {
                throw new ArgumentNullException(nameof(methodName));
            }

            if (recordName == null)
            {
                throw new ArgumentNullException(nameof(recordName));
            }

            string folder = _methodRepositoryHelper.GetRecordFolder(methodName, recordName, true);
            // A missing folder fails with DirectoryNotFoundException before any settings are read.
            if (!Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException("Record folder does not exist.");
            }

            if (folder == null)
            {
                throw new InvalidOperationException("Method does not have any recorded measurement.");
            }

            var settings = _settingsFactory.Create(folder);
            // The camera count passed to the accessor is the number of areas of interest; the
            // pairs list is not compared against it.
            var imagesAccessor = _imagesAccessorFactory.Create(aoIs.Count, settings);

            // Valid indices are 0 to FramesCount - 1; with 120 stored frames, 119 is accepted and
            // 120 throws.
            if (frameIndex < 0 || frameIndex >= imagesAccessor.FramesCount)
            {
                throw new ArgumentOutOfRangeException(nameof(frameIndex), $"Requested image index is '{frameIndex}' but only {imagesAccessor.FramesCount} images exist.");
            }

            // The index goes into a SimpleFrameIndexProvider, which the accessor is given
            // alongside the pairs, areas and image accessor.
            var frameIndexProvider = new SimpleFrameIndexProvider(frameIndex);
            return new OfflineStereoCameraAccessor(pairs, aoIs, imagesAccessor, frameIndexProvider);
        }
    }
}
