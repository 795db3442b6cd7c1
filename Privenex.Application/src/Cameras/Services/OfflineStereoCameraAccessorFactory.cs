/*
 * Builds offline stereo camera accessors in two ways: from an explicit record of a named method at
 * a fixed frame, or from an already loaded offline method. The first path resolves the record
 * folder, opens a recorded images accessor sized to the AoI count and pins the frame with a
 * SimpleFrameIndexProvider. The second reuses the method's own images accessor and passes the
 * method itself as frame index provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Privenex.Application.Common.Helpers;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using CameraLibrary.Common.ImageSource.RandomAccess;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Cameras.Services;

internal class OfflineStereoCameraAccessorFactory(
    IRecordedImagesAccessorFactory imagesAccessorFactory,
    IOfflineImagePlayerRecorderSettingsFactory settingsFactory,
    MethodRepositoryHelper methodRepositoryHelper)
    : IOfflineStereoCameraAccessorFactoryInternal
{
    public IOfflineStereoCameraAccessor Create(IReadOnlyList<StereoCameraPair> pairs,
        IReadOnlyList<Rectangle2I> aoIs, string methodName, string recordName, int frameIndex)
    {
        if (pairs == null) throw new ArgumentNullException(nameof(pairs));
        if (aoIs == null) throw new ArgumentNullException(nameof(aoIs));
        if (methodName == null) throw new ArgumentNullException(nameof(methodName));
        if (recordName == null) throw new ArgumentNullException(nameof(recordName));
        // A null folder from the helper means the method has no recorded measurement; a path that
        // is missing on disk is reported separately.
        string recordFolder = methodRepositoryHelper.GetRecordFolder(methodName, recordName, true)
                              ?? throw new InvalidOperationException("Method does not have any recorded measurement.");
        if (!Directory.Exists(recordFolder))
            throw new DirectoryNotFoundException("Record folder does not exist.");

        var imagePlayerRecorderSettings = settingsFactory.Create(recordFolder);
        IRecordedImagesAccessor recordedImagesAccessor = imagesAccessorFactory.Create(aoIs.Count, imagePlayerRecorderSettings);

        // The frame is checked once here, e.g. with 10 recorded frames only indices 0 to 9 pass;
        // because the provider is fixed, every later image request reads this same frame.
        if (frameIndex < 0 || frameIndex >= recordedImagesAccessor.FramesCount)
            throw new ArgumentOutOfRangeException(nameof(frameIndex),
                $"Requested image index is '{frameIndex}' but only {recordedImagesAccessor.FramesCount} images exist.");

        var frameIndexProvider = new SimpleFrameIndexProvider(frameIndex);

        return new OfflineStereoCameraAccessor(pairs, aoIs, recordedImagesAccessor, frameIndexProvider);
    }

    public IStereoCameraAccessor Create(OfflineMethod method)
    {
        if (method == null) throw new ArgumentNullException(nameof(method));
        if (method.ImagesAccessor == null)
            throw new InvalidOperationException("ImageAccessor must be initialized.");
        if (method.MethodConfig is not MethodConfig3D methodConfig)
            throw new InvalidOperationException("StereoCameraAccessor requires a 3D method.");

        // The pairs come from the 3D calibration; a missing calibration and a null pair array end
        // in the same exception.
        StereoCameraPair[] stereoPairs = methodConfig.Calibration?.GetStereoPairs();
        if (stereoPairs == null)
            throw new InvalidOperationException("Calibration must be known.");

        return new OfflineStereoCameraAccessor(stereoPairs, method.ImageSetup.AoIs, method.ImagesAccessor, method);
    }
}
