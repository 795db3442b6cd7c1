using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Cameras;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Cameras.Services;

/// <summary>
/// Serves the latest live images of the open cameras. Indices refer to UniqueCameraIds positions;
/// the camera manager's AoIs are looked up by camera id.
/// </summary>
internal class StereoCameraAccessor : StereoCameraIndexMapper, IStereoCameraAccessor
{
    private readonly ICameraGroupManager _cameraManager;

    public StereoCameraAccessor(IReadOnlyList<StereoCameraPair> pairs, ICameraGroupManager cameraManager) : base(pairs)
    {
        _cameraManager = cameraManager ?? throw new ArgumentNullException(nameof(cameraManager));

        // Each distinct camera is checked once. If any camera is not open, construction fails, so
        // a later lookup cannot miss a camera.
        foreach (string cameraId in pairs.SelectMany(pair => pair.GetCameraIds()).Distinct())
        {
            if (_cameraManager.Cameras.All(c => c.Id != cameraId))
                throw new ArgumentException("Requested camera " + cameraId + " is not open.");
        }
    }


    public Rectangle2I GetImageAoI(int cameraIndex)
    {
        // The bound is the number of mapped cameras; the AoI is looked up by the camera's id.
        if (cameraIndex < 0 || cameraIndex >= UniqueCameraIds.Count())
            throw new ArgumentOutOfRangeException(nameof(cameraIndex));
        var cameraId = UniqueCameraIds[cameraIndex];
        int managerIndex = _cameraManager.Cameras.Select(c => c.Id).ToList().IndexOf(cameraId);
        return _cameraManager.GetAoIs()[managerIndex];
    }

    public List<Rectangle2I> GetImageAoIs(bool firstNotSecond)
    {
        var ids = GetCameraIds(firstNotSecond);
        var openCameraIds = _cameraManager.Cameras.Select(c => c.Id).ToList();
        // The AoIs are fetched once, so every id reads the same list.
        var aois = _cameraManager.GetAoIs();
        return ids.Select(id => aois[openCameraIds.IndexOf(id)]).ToList();
    }

    public RetainableList<CameraImageB> GetImagePair(int pairIndex)
    {
        if (pairIndex < 0 || pairIndex >= PairCount)
            throw new ArgumentOutOfRangeException(nameof(pairIndex));
        var firstCameraIndex = GetCameraIndex(pairIndex, true);
        var secondCameraIndex = GetCameraIndex(pairIndex, false);
        var camIds = new[] { UniqueCameraIds[firstCameraIndex], UniqueCameraIds[secondCameraIndex] };
        // Images are requested by id, not by index, so the manager's own ordering does not matter.
        DisposableList<CameraImageB> images = _cameraManager.GetLastImagesById(camIds);

        // Passes on a null result when the manager returns no images.
        return images?.ToRetainableList(false);
    }
}
