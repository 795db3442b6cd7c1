/*
 * Aligns detail cameras to a scene camera so that all of them share one world coordinate system on
 * a plane. The manual path takes, for each detail camera, matching coordinate-system points picked
 * in the scene and detail images, and turns them into one computed calibration per camera. The
 * automatic path first detects features in the latest camera images, with detail images
 * downscaled. It matches each detail camera against the scene camera and maps the scene matches
 * onto the world plane through the scene calibration. It then solves each detail camera's
 * coordinate system from those pairs. Every result list is indexed by camera, and the scene camera
 * keeps its own calibration unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Cameras;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Computation;
using GalriNor.Calibration;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Common.Features;
using GalriNor.Common.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using OpenCvSharp;
using Utils.Logger;
using MonoCalibrationMapper = GalriNor.Calibration.Mono2D.MonoMapper;
using MonoCoordinateSystem = GalriNor.Calibration.Mono2D.MonoCoordinates;

namespace Privenex.Application.Calibration.Services;

/// <summary>
///     Implementation of <see cref="IDetailCameraAlignmentService2D"/>.
/// </summary>
public partial class DetailCameraAlignmentService2D : IDetailCameraAlignmentService2D
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(DetailCameraAlignmentService2D));

    /// <summary>
    /// Supplies the latest image from each camera for automatic matching.
    /// </summary>
    private readonly ICameraGroupManager _cameraManager;
    /// <summary>
    /// Holds the monocular calibrations and camera models, indexed by camera. The scene camera's
    /// plane mapping defines the world that detail cameras are aligned to.
    /// </summary>
    private readonly Calibration2D _calibration;

    /// <summary>
    /// Only SURF receives the Hessian threshold from the options; other feature kinds would use
    /// their own defaults.
    /// </summary>
    private const FeatureKind DefaultFeatureKind = FeatureKind.SURF;

    /// <summary>
    ///     Implementation of <see cref="IDetailCameraAlignmentService2D"/>.
    /// </summary>
    /// <param name="cameraManager">Current camera manager.</param>
    /// <param name="calibration">Original, monocular calibration data in camera image pixel coordinates.</param>
    public DetailCameraAlignmentService2D(ICameraGroupManager cameraManager, Calibration2D calibration)
    {
        _cameraManager = cameraManager ?? throw new ArgumentNullException(nameof(cameraManager));
        _calibration = calibration ?? throw new ArgumentNullException(nameof(calibration));

        // The unit name is read once here, so later changes to the calibration do not update it.
        UnitName = _calibration.GetLengthUnitName();
    }

    /// <inheritdoc/>
    public string UnitName { get; }

    /// <inheritdoc/>
    public double EstimateDownscaleFactor(int sceneCameraIndex)
    {
        CameraModel[] models = _calibration.GetCameraModels();
        if (models.Length < 2)
            throw new InvalidOperationException(
                "At least 2 cameras are needed."
            );

        // The focal length in pixels (Fx) stands in for pixel density, so ratios of Fx approximate
        // how much finer the detail images are than the scene image.
        double sceneFocalLength = models[sceneCameraIndex].Matrix.Fx;

        double product = 1;
        // Takes the geometric mean of all detail focal lengths, for example Fx values of 2000 and
        // 4000 with a scene Fx of 1000 give a product of 8e6, a square root of 2828.4 and a factor
        // of about 2.83.
        for (int i = 0; i < models.Length; ++i)
        {
            if (i != sceneCameraIndex)
            {
                double detailFocalLength = models[i].Matrix.Fx;
                product *= detailFocalLength;
            }
        }
        int power = models.Length - 1;

        // Note scene camera 'f' is inlined previously via cross-multiplication.
        double downscaleFactor = Math.Pow(product, 1.0 / power) / sceneFocalLength;

        Log.Info($"Estimated pixel size ratio = {downscaleFactor:F2}");

        return downscaleFactor;
    }

    /// <inheritdoc/>
    public IReadOnlyList<IComputedCalibration2D> AlignDetailCamerasManually(
        int sceneCameraIndex,
        IReadOnlyList<CoordinateSystemPointsDto> sceneCsDtos,
        IReadOnlyList<CoordinateSystemPointsDto> detailCsDtos
    )
    {
        int cameraOrPairCount = _calibration.CameraOrPairCount;

        if (sceneCameraIndex < 0 || sceneCameraIndex >= cameraOrPairCount)
            throw new ArgumentOutOfRangeException(
                nameof(sceneCameraIndex), sceneCameraIndex, $"Must be in range [0, {cameraOrPairCount - 1}]."
            );

        if (sceneCsDtos.Count != detailCsDtos.Count)
            throw new ArgumentException(
                "Scene and detail coordinate system points count must be the same, " +
                    $"but got {sceneCsDtos.Count} and {detailCsDtos.Count}."
            );

        // The result holds one entry per camera, in camera order, with the scene camera at
        // sceneCameraIndex.
        var result = new List<IComputedCalibration2D>(cameraOrPairCount);

        MonoCalibration sceneCalibration = _calibration.MonoCalibrations[sceneCameraIndex];

        for (int i = 0; i < cameraOrPairCount; ++i)
        {
            if (i == sceneCameraIndex)
            {
                // The scene camera is the reference, so it keeps its calibration without
                // alignment.
                result.Add(new ComputedCalibration2D(sceneCalibration));
                continue;
            }

            MonoCalibration detailCalibration = _calibration.MonoCalibrations[i];

            // The DTO lists skip the scene camera. With scene index 1 and cameras 0, 1 and 2,
            // camera 0 reads entry 0 and camera 2 reads entry 1.
            int k = i < sceneCameraIndex ? i : i - 1;
            CoordinateSystemPointsDto sceneCsDto = sceneCsDtos[k];
            CoordinateSystemPointsDto detailCsDto = detailCsDtos[k];

            IComputedCalibration2D computedCalibration = AlignDetailCameraManually(
                sceneCalibration,
                detailCalibration,
                sceneCsDto,
                detailCsDto
            );

            result.Add(computedCalibration);
        }

        return result;
    }

    private static (Point2D P0, Point2D P1) MapCoordinateSystemToWorld(
        MonoCalibrationMapper mapper,
        CoordinateSystemPointsDto csDto
    )
    {
        // Projects the origin and X-axis image points onto the world plane through the given
        // camera's plane mapping.
        Point2D p0World = mapper.PlaneMapper.ImagePxToWorld(csDto.ImagePt0Px);
        Point2D p1World = mapper.PlaneMapper.ImagePxToWorld(csDto.ImagePtXPx);
        return (p0World, p1World);
    }

    /// <inheritdoc/>
    public async Task<DetailCameraAlignmentResultDto> MatchCameraImagesAsync(
        int sceneCameraIndex,
        DetailCameraAlignmentOptionsDto options,
        IProgress<int> progress
    )
    {
        using DisposableList<CameraImageB> cameraImages = _cameraManager.GetLastImages();
        // GetLastImages returns null until images have arrived. The using declaration disposes the
        // images when the method ends, after matching has finished with them.
        if (cameraImages == null)
            throw new InvalidOperationException("No images from cameras have come yet.");

        if (cameraImages.Count < 2)
            throw new InvalidOperationException("At least 2 images are needed.");

        List<MatchedFeatures?> matches = await DetectMatchedFeaturesAsync(
            sceneCameraIndex,
            cameraImages,
            options,
            progress
        ).ConfigureAwait(false);

        // ToList forces the lazy estimation to run once, so each camera's pose is solved a single
        // time.
        List<(MonoCoordinateSystem Cs, DetailCameraMatchInfoDto? MatchInfo)> csMatches = EstimateCoordinateSystems(
            sceneCameraIndex,
            matches,
            options
        ).ToList();

        var detailCalibrations = new List<MonoCalibration>();
        var matchInfos = new List<DetailCameraMatchInfoDto?>();
        CameraModel[] allCameraModels = _calibration.GetCameraModels();
        for (int i = 0; i < csMatches.Count; ++i)
        {
            (MonoCoordinateSystem cs, DetailCameraMatchInfoDto? matchInfo) = csMatches[i];
            // Pairs each camera's model with its estimated coordinate system. The scene index
            // receives the scene's own coordinate system.
            var calibration = new MonoCalibration(allCameraModels[i], cs);

            detailCalibrations.Add(calibration);
            matchInfos.Add(matchInfo);
        }

        // The joined mapper is built from the new calibrations, so the scene mapper below uses the
        // same world as the detail mappers.
        JoinedMonoMapper joinedMapper = detailCalibrations.ToJoinedMapper();
        MonoCalibrationMapper sceneCamera = joinedMapper.Mappers[sceneCameraIndex];
        for (int i = 0; i < matchInfos.Count; ++i)
        {
            DetailCameraMatchInfoDto? matchInfo = matchInfos[i];
            // Only detail cameras carry match info. For each one, the outline of its view is drawn
            // into the scene image.
            if (matchInfo != null)
            {
                MonoCalibrationMapper detailCamera = joinedMapper.Mappers[i];
                matchInfo.SceneCameraPolygonPx = GetSceneCameraPolygonPx(
                    sceneCamera,
                    detailCamera
                );
            }
        }

        return new DetailCameraAlignmentResultDto(
            detailCalibrations.Select(c => new ComputedCalibration2D(c)).ToArray(),
            matchInfos
        );
    }

    /// <summary>
    /// The casts truncate toward zero, for example 1920x1080 scaled by 1/2.83 gives 678x381.
    /// </summary>
    private static Size2I MultiplyTruncated(Size2I size, double factor)
        => new(
            (int)(size.Width * factor),
            (int)(size.Height * factor)
        );

    private static async Task<List<MatchedFeatures?>> DetectMatchedFeaturesAsync(
        int sceneCameraIndex,
        IReadOnlyList<CameraImageB> images,
        DetailCameraAlignmentOptionsDto options,
        IProgress<int> progress
    )
    {
        IFeature feature = FeatureFactory.Create(DefaultFeatureKind);
        if (feature is SurfFeature surf)
        {
            surf.HessianThreshold = options.HessianThreshold;
        }

        // The CPU-heavy detection and matching run on a thread-pool task, so the caller's context
        // is not blocked.
        return await Task.Run(() =>
        {
            using var featureDetector = new FeatureDetector(feature);
            using DisposableList<ComputedFeatures> allFeatures = images
                .AsParallel()
                .AsOrdered()
                .Select((ci, i) =>
                {
                    using ImageB image = i == sceneCameraIndex
                        ? ci.Image.Retain()
                        : CreateDownscaledImage(
                            ci.Image,
                            options.DownscaleFactor
                        );

                    ComputedFeatures features = featureDetector.Compute(image);
                    // Detection reports progress from 0 to 50 with integer division, for example
                    // 16, 33 and 50 for three images. Because detection runs in parallel, these
                    // reports can arrive out of order.
                    progress.Report(50 * (i + 1) / images.Count);

                    return features;
                })
                .ToDisposableList();

            var matches = new List<MatchedFeatures?>();
            for (int i = 0; i < images.Count; ++i)
            {
                if (i != sceneCameraIndex)
                {
                    const float matchThreshold = 0.65f;

                    // Detail features become Pts0 and scene features become Pts1, and 0.65 is the
                    // matching threshold passed to the detector.
                    MatchedFeatures matched = featureDetector.MatchFeatures(
                        allFeatures[i], allFeatures[sceneCameraIndex], matchThreshold
                    );
                    // Detail keypoints come from the downscaled image and are scaled back up, so
                    // both point sets are in full-resolution pixels.
                    matches.Add(
                        ScaleCameraPoints(
                            matched,
                            options.DownscaleFactor
                        )
                    );
                }
                else
                {
                    // A null entry keeps the list indexed by camera and marks the scene camera.
                    matches.Add(null);
                }
                // Matching fills the second half of the progress range, from 50 to 100.
                progress.Report(50 + 50 * (i + 1) / images.Count);
            }

            return matches;
        }).ConfigureAwait(false);
    }

    private static ImageB CreateDownscaledImage(ImageB image, double downscaleFactor)
    {
        // Dividing by the factor shrinks the image, for example a factor of 2 halves each side.
        Size2I newSize = MultiplyTruncated(image.Size, 1 / downscaleFactor);
        return image.ResizeImage(
            newSize,
            InterpolationFlags.Linear
        );
    }

    private static MatchedFeatures ScaleCameraPoints(MatchedFeatures features, double downscaleFactor)
    {
        KeyPoint[] scene0Points = features.Pts0.ConvertAllToArray(
            keyPt =>
            {
                // KeyPoint is a struct, so the lambda scales its own copy and returns it, for
                // example (100, 50) with a factor of 2.83 becomes (283, 141.5).
                keyPt.Pt *= downscaleFactor;
                return keyPt;
            }
        );

        // Scene points are already at full resolution and are only copied. The Matches indices
        // stay valid because the order of points is kept.
        KeyPoint[] scene1Points = features.Pts1.ToArray();

        return new MatchedFeatures(
            scene0Points,
            scene1Points,
            features.Matches
        );
    }

    private IEnumerable<(MonoCoordinateSystem Cs, DetailCameraMatchInfoDto? MatchInfo)> EstimateCoordinateSystems(
        int sceneCameraIndex,
        IReadOnlyList<MatchedFeatures?> matches,
        DetailCameraAlignmentOptionsDto options
    )
    {
        MonoCalibration sceneCalibration = _calibration.MonoCalibrations[sceneCameraIndex];
        for (int i = 0; i < _calibration.CameraOrPairCount; ++i)
        {
            MatchedFeatures? detailMatches = matches[i];
            // A null entry means this is the scene camera, which reuses the scene coordinate
            // system and has no match info.
            if (detailMatches is not null)
            {
                MonoCalibration detailCalibration = _calibration.MonoCalibrations[i];
                yield return EstimateCoordinateSystemRobust(
                    sceneCalibration,
                    detailCalibration,
                    detailMatches,
                    options.MaxReProjectionErrorPx
                );
            }
            else
            {
                yield return (sceneCalibration.Coordinates, null);
            }
        }
    }

    private static (MonoCoordinateSystem Cs, DetailCameraMatchInfoDto? MatchInfo) EstimateCoordinateSystemRobust(
        MonoCalibration sceneCalibration,
        MonoCalibration detailCalibration,
        MatchedFeatures matches,
        double maxReProjectionErrorPx
    )
    {
        ImagePointPairPx[] matchedPoints = matches.GetMatchedPoints();
        Point2D[] detailPointsPx = matchedPoints.Select(p => p.Pt0Px).ToArray();
        // Pt0Px comes from the detail image and Pt1Px from the scene image, as set by the order of
        // the MatchFeatures arguments.
        Point2D[] scenePointsPx = matchedPoints.Select(p => p.Pt1Px).ToArray();

        MonoCalibrationMapper sceneMapper = sceneCalibration.ToMapper();
        // Scene pixels are projected onto the calibrated world plane, which gives the 3D targets
        // for the detail camera's pose.
        Point3D[] worldPoints = scenePointsPx
            .Select(pt => sceneMapper.PlaneMapper.ImagePxToWorld(pt).ToPoint3D())
            .ToArray();

        // Passing the scene's unit name keeps the detail coordinate system in the same units as
        // the scene.
        string worldUnitName = sceneCalibration.Coordinates.WorldUnitName;

        (MonoCoordinateSystem cs, bool[] cols) = MonoCoordinateSystemDetector.Detect(
            detailCalibration.Model,
            worldUnitName,
            detailPointsPx,
            worldPoints,
            (float)maxReProjectionErrorPx
        );

        var matchInfo = new DetailCameraMatchInfoDto(
            detailCalibration.Model.CameraId,
            scenePointsPx,
            detailPointsPx,
            cols
        ) { WorkingDistance = cs.CsPose.WorkingDistance, ReProjectionErrorPx = cs.ProjectionErrorPx };

        return (cs, matchInfo);
    }

    private static Point2D?[] GetSceneCameraPolygonPx(
            MonoCalibrationMapper sceneCamera,
            MonoCalibrationMapper detailCamera
        )
    {
        // Takes the corners of the detail camera's full image in counterclockwise order and maps
        // them onto the world plane.
        Point2D[] detailPolygonPx = new Rectangle2I(detailCamera.FullImageSizePx)
            .ToRectangle2D()
            .ToCcwPoints()
            .ConvertAllToArray(
                p => detailCamera.PlaneMapper.ImagePxToWorld(p)
            );

        // Projects those world corners into scene image pixels. Each corner is nullable because
        // WorldToImagePx returns nullable points, so a corner may have no position in the scene
        // image.
        Point2D?[] sceneCameraPolygonPx = detailPolygonPx
            .ConvertAllToArray(
                worldPt => sceneCamera.PlaneMapper.WorldToImagePx(worldPt)
            );

        return sceneCameraPolygonPx;
    }
}
