/*
 * Builds display-coordinate mappers for measurement methods, picking a 2D or 3D mapper from the
 * method's configuration. For a 3D method, Create chooses a stereo camera accessor by the method's
 * concrete type and passes it, with the method's joined stereo mapper, to Create3D, which picks a
 * correspondence finder by the configured mode. The two CreateMapper3DFromComputedCalibrations
 * overloads skip the Method object and build an options-based 3D mapper from computed calibrations
 * and camera pairs. The second overload gets its accessor from the offline factory and feeds that
 * accessor's image AoI pairs into the joined mapper. In every options-based path, stereo
 * estimates, when supplied, are set on the mapper after it is constructed.
 */
using System;
namespace Privenex.Application.Common.Services;

using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Cameras.Services;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Tracking.Search.Probing;
using GalriNor.Tracking.Search.Stereo;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using Utils.Common.Extensions;

class DisplayCoordinatesMapperFactory : IDisplayCoordinatesMapperFactory
{
    /// <summary>
    /// Supplies camera access for realtime methods, keyed by calibration name, and for the first
    /// computed-calibration overload, keyed by camera pairs.
    /// </summary>
    readonly IStereoCameraAccessorFactory _stereoCameraAccessorFactory;
    /// <summary>
    /// Supplies camera access for offline methods and for the overload that takes AoIs, method and
    /// record names and a frame index.
    /// </summary>
    readonly IOfflineStereoCameraAccessorFactoryInternal _offlineStereoCameraAccessorFactory;

    public DisplayCoordinatesMapperFactory(
        IStereoCameraAccessorFactory stereoCameraAccessorFactory,
        IOfflineStereoCameraAccessorFactoryInternal offlineStereoCameraAccessorFactory)
    {
        _stereoCameraAccessorFactory = stereoCameraAccessorFactory;
        _offlineStereoCameraAccessorFactory = offlineStereoCameraAccessorFactory;
    }

    /// <summary>
    /// Non-3D methods return from Create2D with no camera accessor involved. A 3D method must carry
    /// a MethodConfig3D, or InvalidOperationException is thrown. Only RealtimeMethod and
    /// OfflineMethod are accepted; any other subtype throws ArgumentOutOfRangeException.
    /// </summary>
    public GalriNor.Types.Calibration.IDisplayCoordinatesMapper Create(Method method)
    {
        if (!method.Is3D)
        {
            return Create2D(method);
        }
        if (method.MethodConfig is not MethodConfig3D config3D)
        {
            throw new InvalidOperationException("MethodConfig3D is required.");
        }

        // Built from the method itself and reused by Create3D for every correspondence mode.
        var joinedMapper = method.CreateJoinedMapper3D();

        IStereoCameraAccessor stereoCameraAccessor = method switch
        {
            RealtimeMethod realtimeMethod => _stereoCameraAccessorFactory.Create(realtimeMethod.MethodConfig.CalibrationName),
            OfflineMethod offlineMethod => _offlineStereoCameraAccessorFactory.Create(offlineMethod),
            _ => throw new ArgumentOutOfRangeException(nameof(method), method, null)
        };

        return Create3D(config3D, joinedMapper, stereoCameraAccessor);
    }

    /// <summary>
    /// Requires a MethodConfig2D whose calibration is loaded; otherwise it throws
    /// InvalidOperationException. The result wraps the method's joined 2D mapper.
    /// </summary>
    internal static IDisplayCoordinateMapper2D Create2D(Method method2D)
    {
        if (method2D.MethodConfig is not MethodConfig2D config2D)
        {
            throw new InvalidOperationException("MethodConfig2D is required.");
        }
        // This is a plain null test. The null-forgiving operator only silences the nullable
        // warning on a non-nullable property.
        if (config2D.Calibration == null!)
        {
            throw new InvalidOperationException("Calibration must be loaded.");
        }

        return new DisplayCoordinatesMapper2D(method2D.CreateJoinedMapper2D());
    }

    /// <summary>
    /// Only Regular mode uses the stereo camera accessor and the finder options. Planar,
    /// Cylindrical and Manual wrap the joined mapper's primary-camera mapper with a fixed
    /// pair-point finder built from the same joined mapper.
    /// </summary>
    internal static IDisplayCoordinatesMapper3D Create3D(
        MethodConfig3D config3D,
        JoinedStereoMapper joinedMapper,
        IStereoCameraAccessor stereoCameraAccessor)
    {
        if (config3D.Calibration == null!)
        {
            throw new InvalidOperationException("Calibration must be loaded.");
        }

        switch (config3D.CorrespondenceFindingMode)
        {
            case CorrespondenceFindingMode.Planar:
                return joinedMapper.CreatePrimaryCameraMapper(ShapeStereoPairPointFinder.CreateAllForPlanar(joinedMapper));
            case CorrespondenceFindingMode.Cylindrical:
                // The cylindrical finders also need the configured distance to the measuring
                // plane.
                return joinedMapper.CreatePrimaryCameraMapper(ShapeStereoPairPointFinder.CreateAllForCylindricalX(joinedMapper, config3D.DistanceToMeasuringPlane));
            case CorrespondenceFindingMode.Regular:
                // Regular mode does not fall back to default options: missing options throw
                // InvalidOperationException.
                if (config3D.CorrespondenceFinderOptions == null)
                {
                    throw new InvalidOperationException("CorrespondenceFinderOptions must be specified.");
                }
                var mapper = new DisplayCoordinatesMapperWithOptions3D(joinedMapper, stereoCameraAccessor, config3D.CorrespondenceFinderOptions);
                // Estimates are optional; without them the mapper is returned as constructed.
                if (config3D.StereoEstimateData != null)
                {
                    mapper.SetStereoEstimates(config3D.StereoEstimateData.Estimates);
                }
                return mapper;
            case CorrespondenceFindingMode.Manual:
                return joinedMapper.CreatePrimaryCameraMapper(ClosestStereoPairPointFinder.CreateAll(joinedMapper));
            default:
                throw new ArgumentOutOfRangeException("CorrespondenceFindingMode", "Unsupported correspondence finding mode.");
        }
    }

    /// <summary>
    /// The calibration and camera-pair lists must have the same count, and so must the stereo
    /// estimates when they are given; a mismatch throws ArgumentException. useRawMapper selects
    /// CreateRaw; otherwise Create is used with a zero coordinate-system offset.
    /// </summary>
    public IDisplayCoordinatesMapperWithOptions3D CreateMapper3DFromComputedCalibrations(
        IReadOnlyList<IComputedCalibration3D> calibrations,
        IReadOnlyList<StereoCameraPair> cameraPairs,
        CorrespondenceFinderOptions options,
        IReadOnlyList<IReadOnlyList<IStereoEstimate>>? stereoEstimates,
        bool useRawMapper)
    {
        if (calibrations.Count != cameraPairs.Count)
        {
            throw new ArgumentException("calibrations.Count != cameraPairs.Count");
        }
        if (stereoEstimates != null && calibrations.Count != stereoEstimates.Count)
        {
            throw new ArgumentException("calibrations.Count != stereoEstimates.Count");
        }

        // The cast throws if any calibration is not a StandardCalibration3D.
        var calibs = calibrations.Cast<StandardCalibration3D>().Select(c => c.Calibration);
        // calibs is a deferred Select, and only one branch runs, so ToList enumerates it once per
        // call.
        var joinedMapper = useRawMapper
          ? JoinedStereoMapper.CreateRaw(calibs.ToList())
          : JoinedStereoMapper.Create(CoordinateSystemOffset.Zero, calibs.ToList());
        var stAccessor = _stereoCameraAccessorFactory.Create(cameraPairs);
        var mapper = new DisplayCoordinatesMapperWithOptions3D(joinedMapper, stAccessor, options);
        if (stereoEstimates != null)
        {
            mapper.SetStereoEstimates(stereoEstimates);
        }
        return mapper;
    }

    /// <summary>
    /// Validates exactly like the first overload. The offline accessor provides the image AoI pairs
    /// for both joined-mapper variants. offsetTowardsCamera only affects the non-raw path; when
    /// useRawMapper is true it is ignored.
    /// </summary>
    public IDisplayCoordinatesMapperWithOptions3D CreateMapper3DFromComputedCalibrations(
        IReadOnlyList<IComputedCalibration3D> calibrations,
        IReadOnlyList<StereoCameraPair> cameraPairs,
        CorrespondenceFinderOptions options,
        IReadOnlyList<Rectangle2I> aoIs,
        string methodName,
        string recordName,
        int frameIndex,
        IReadOnlyList<IReadOnlyList<IStereoEstimate>>? stereoEstimates,
        bool useRawMapper,
        double offsetTowardsCamera)
    {
        if (calibrations.Count != cameraPairs.Count)
        {
            throw new ArgumentException("calibrations.Count != cameraPairs.Count");
        }
        if (stereoEstimates != null && calibrations.Count != stereoEstimates.Count)
        {
            throw new ArgumentException("calibrations.Count != stereoEstimates.Count");
        }
        // Created first because its image AoI pairs are an input to the joined mapper below.
        var offlineAccessor = _offlineStereoCameraAccessorFactory.Create(cameraPairs, aoIs, methodName, recordName, frameIndex);
        var calibs = calibrations.Cast<StandardCalibration3D>().Select(c => c.Calibration);
        var imageAoIs = offlineAccessor.GetImageAoIPairs();
        var joinedMapper = useRawMapper
          ? JoinedStereoMapper.CreateRaw(calibs.ToList(), imageAoIs.ToList())
            : JoinedStereoMapper.Create(CoordinateSystemOffset.TowardsCamera(offsetTowardsCamera), calibs.ToList(), imageAoIs.ToList());
        var mapper = new DisplayCoordinatesMapperWithOptions3D(joinedMapper, offlineAccessor, options);

        if (stereoEstimates != null)
        {
            mapper.SetStereoEstimates(stereoEstimates);
        }
        return mapper;
    }
}
