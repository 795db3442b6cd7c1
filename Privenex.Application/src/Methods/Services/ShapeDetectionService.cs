/*
 * Runs shape detection on live camera images. Each search takes the latest frames from the camera
 * group manager and saves them to the realtime image repository. It then runs the base class's
 * circle, circle-pair or specimen detection on those frames. The frames are disposed when the
 * search method ends. If no images are available, the result is null rather than an error.
 */
using System;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Cameras;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Domain.Computation;
using Privenex.Domain.Probes.Services;
using Privenex.Domain.Settings;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Methods.Services;

public class ShapeDetectionService : ShapeDetectionServiceBase
{
    private readonly ICameraGroupManager _cameraManager;
    private readonly IImageRepository<RealtimeMethod> _imageRepository;
    private readonly IStereoCameraAccessor _stereoCameraAccessor;

    public ShapeDetectionService(ICameraGroupManager cameraManager, IImageRepository<RealtimeMethod> imageRepository,
        IStereoCameraAccessor stereoCameraAccessor, ISpecimenAiDetector specimenAiDetector,
        IMethodValueConverterService valueConverterService) :
        base(specimenAiDetector, valueConverterService)
    {
        _cameraManager = cameraManager;
        _imageRepository = imageRepository;
        _stereoCameraAccessor = stereoCameraAccessor;
    }

    public override Point3D? FindClosestWorldPoint(CircleDetectionOptionsDto optionsDto,
        IDisplayCoordinatesMapper mapper, Point3D worldPoint)
    {
        // A using declaration with a null value is allowed and skips Dispose. That lets the null
        // check come after it.
        using var images = GetAndSaveCurrentImages();
        if (images == null)
            return null;

        var options = optionsDto.CircleDetectionOptionsDtoToDomain();
        return DetectPoint(mapper, images, worldPoint, options);
    }

    public override Line3D? FindClosestWorldLinePoints(ProbeDetectionOptionsDto optionsDto,
        IDisplayCoordinatesMapper mapper, Line3D worldLine)
    {
        using var images = GetAndSaveCurrentImages();
        if (images == null)
            return null;

        var options = optionsDto.ProbeDetectionOptionsDtoToDomain();
        // The domain options type picks the detector. Circle-pair options run circle-pair
        // detection, specimen AI options run the AI detector, and any other type throws
        // NotSupportedException.
        return options switch
        {
            CirclePairDetectionOptions circlePairOptions => DetectCirclePair(mapper, images, worldLine, circlePairOptions),
            SpecimenAiDetectionOptions => DetectSpecimen(mapper, images, worldLine),
            _ => throw new NotSupportedException("Unexpected options type.")
        };
    }

    /// <summary>
    /// Ownership of the returned list passes to the caller, who must dispose it.
    /// </summary>
    private DisposableList<CameraImageB>? GetAndSaveCurrentImages()
    {
        // With a stereo accessor, the camera IDs come from GetCameraIds(true). Without one,
        // GetLastImages is called with an empty collection.
        var images = _stereoCameraAccessor != null
            ? _cameraManager.GetLastImagesById(_stereoCameraAccessor.GetCameraIds(true))
            : _cameraManager.GetLastImages([]);
        if (images == null)
            return null;

        // Images are saved before any detection runs, so they are stored even if the detection
        // later finds nothing.
        DetectionServiceHelper.SaveDetectionImages(_imageRepository, images);

        return images;
    }
}
