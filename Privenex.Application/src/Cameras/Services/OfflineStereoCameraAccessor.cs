/*
 * Serves recorded stereo images and their areas of interest for one recording, using the camera
 * index mapping inherited from StereoCameraIndexMapper. A camera index selects a position in the
 * AoI list and in the recorded images accessor, so the constructor requires their counts to match
 * the mapped ids. Image requests read the frame index from the provider at call time, so a
 * provider whose value changes makes later calls return other frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using CameraLibrary.Common.ImageSource.RandomAccess;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using Privenex.Application.Requests.Cameras.Services;

namespace Privenex.Application.Cameras.Services;

public class OfflineStereoCameraAccessor : StereoCameraIndexMapper, IOfflineStereoCameraAccessor, IRecalibrationStereoCameraAccessor
{
    private readonly IReadOnlyList<Rectangle2I> _aoIs;
    private readonly IRecordedImagesAccessor _recordedImagesAccessor;
    private readonly IFrameIndexProvider _frameIndexProvider;

    public OfflineStereoCameraAccessor(IReadOnlyList<StereoCameraPair> pairs,
        IReadOnlyList<Rectangle2I> aoIs,
        IRecordedImagesAccessor recordedImagesAccessor,
        IFrameIndexProvider frameIndexProvider)
        : base(pairs)
    {
        _aoIs = aoIs ?? throw new ArgumentNullException(nameof(aoIs));
        _recordedImagesAccessor = recordedImagesAccessor ?? throw new ArgumentNullException(nameof(recordedImagesAccessor));
        _frameIndexProvider = frameIndexProvider ?? throw new ArgumentNullException(nameof(frameIndexProvider));
        // The three counts must agree, e.g. 4 AoIs, 4 recorded cameras and 4 unique ids across the
        // pairs; otherwise a mapped index could address a missing AoI or image.
        if (_aoIs.Count != recordedImagesAccessor.CameraCount || _aoIs.Count != UniqueCameraIds.Count)
            throw new InvalidOperationException("Camera count mismatch");
    }

    public Rectangle2I GetImageAoI(int cameraIndex)
    {
        if (cameraIndex < 0 || cameraIndex >= _aoIs.Count)
            throw new ArgumentOutOfRangeException(nameof(cameraIndex));
        return _aoIs[cameraIndex];
    }

    public List<Rectangle2I> GetImageAoIs(bool firstNotSecond)
    {
        // Takes the first or the second camera of every pair, converts the ids to indices and
        // returns the AoIs in that order.
        var ids = GetCameraIds(firstNotSecond);
        return GetCameraIndices(ids).Select(i => _aoIs[i]).ToList();
    }

    public RetainableList<CameraImageB> GetImagePair(int pairIndex)
    {
        if (pairIndex < 0 || pairIndex >= PairCount)
            throw new ArgumentOutOfRangeException(nameof(pairIndex));
        var firstCameraIndex = GetCameraIndex(pairIndex, true);
        var secondCameraIndex = GetCameraIndex(pairIndex, false);
        // Both images come from the provider's current frame, first camera before second.
        return _recordedImagesAccessor.GetImages(_frameIndexProvider.FrameIndex, [firstCameraIndex, secondCameraIndex]);
    }

    public (Rectangle2I, Rectangle2I) GetImageAoIPair(int pairIndex)
    {
        if (pairIndex < 0 || pairIndex >= PairCount)
            throw new ArgumentOutOfRangeException(nameof(pairIndex));

        var firstCameraIndex = GetCameraIndex(pairIndex, true);
        var secondCameraIndex = GetCameraIndex(pairIndex, false);

        var firstNotSecond = GetImageAoI(firstCameraIndex);
        var secondNotFirst = GetImageAoI(secondCameraIndex);
        return (firstNotSecond, secondNotFirst);
    }

    /// <summary>
    /// One AoI tuple per pair, in pair order.
    /// </summary>
    public (Rectangle2I, Rectangle2I)[] GetImageAoIPairs()
    {
        return Enumerable.Range(0, PairCount)
            .Select(GetImageAoIPair)
            .ToArray();
    }

    RetainableList<CameraImageB> IOfflineStereoCameraAccessor.GetImages(bool firstNotSecond)
    {
        var cameraIds = GetCameraIds(firstNotSecond).ToArray();
        List<int> indices = GetCameraIndices(cameraIds);
        return _recordedImagesAccessor.GetImages(_frameIndexProvider.FrameIndex, indices);
    }

    /// <summary>
    /// The recalibration interface reuses the offline implementation, so both return the same
    /// images.
    /// </summary>
    RetainableList<CameraImageB> IRecalibrationStereoCameraAccessor.GetImages(bool firstNotSecond) =>
        ((IOfflineStereoCameraAccessor)this).GetImages(firstNotSecond);
}
