/*
 * Holds the detection logic shared by the shape detection services. Derived classes implement the
 * two abstract Find methods, which supply the camera images. This base then converts the option
 * lengths from physical units to pixels and delegates to the circle detection service or to the
 * specimen AI detector. PlaceLineOnSurface needs no images and works directly on the mapper.
 */
using System.Collections.Generic;
using Privenex.Domain.Computation;
using Privenex.Domain.Probes.Services;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;

namespace Privenex.Application.Methods.Services;

public abstract class ShapeDetectionServiceBase : IShapeDetectionService
{
    private readonly ISpecimenAiDetector _specimenAiDetector;
    private readonly IMethodValueConverterService _valueConverterService;

    /// <summary>
    /// Derived classes decide where the images come from and what to return when none are
    /// available.
    /// </summary>
    public abstract Point3D? FindClosestWorldPoint(CircleDetectionOptionsDto options, IDisplayCoordinatesMapper mapper,
        Point3D worldPoint);

    public abstract Line3D? FindClosestWorldLinePoints(ProbeDetectionOptionsDto options,
        IDisplayCoordinatesMapper mapper, Line3D worldLine);

    protected ShapeDetectionServiceBase(ISpecimenAiDetector specimenAiDetector,
        IMethodValueConverterService valueConverterService)
    {
        _specimenAiDetector = specimenAiDetector;
        _valueConverterService = valueConverterService;
    }

    /// <summary>
    /// Only geometry is involved here. The line is moved by the given world distance through the
    /// mapper, and no camera images are read.
    /// </summary>
    public Line3D PlaceLineOnSurface(IDisplayCoordinatesMapper mapper, double worldDistance, Line3D line)
    {
        return CircleDetectionService.PlaceLineOnSurface(mapper, worldDistance, line);
    }

    /// <summary>
    /// The specimen AI detector moves the world line to the specimen centre. It may return null.
    /// </summary>
    protected Line3D? DetectSpecimen(IDisplayCoordinatesMapper mapper,
        IReadOnlyList<CameraImageB> referenceCameraImages, Line3D worldLine)
    {
        return _specimenAiDetector.MoveLineToSpecimenCenter(mapper, referenceCameraImages, worldLine);
    }

    protected Line3D? DetectCirclePair(IDisplayCoordinatesMapper mapper,
        IReadOnlyList<CameraImageB> referenceCameraImages, Line3D worldLine, CirclePairDetectionOptions options)
    {
        // Circle-pair detection reuses the nested circle options. MaintainsL0 is passed to the
        // circle detection service unchanged.
        var context = CreateCircleDetectionContext(options.CircleDetectionOptions);
        return CircleDetectionService.FindClosestWorldLinePoints(mapper, referenceCameraImages, worldLine, context,
            options.MaintainsL0);
    }

    protected Point3D? DetectPoint(IDisplayCoordinatesMapper mapper,
        IReadOnlyList<CameraImageB> referenceCameraImages, Point3D worldPoint, CircleDetectionOptions options)
    {
        var context = CreateCircleDetectionContext(options);
        return CircleDetectionService.FindClosestWorldPoint(mapper, referenceCameraImages, worldPoint, context);
    }

    /// <summary>
    /// Min radius, max radius and max search distance are given in physical units and are converted
    /// to pixels. CircleTolerancePx and LowContrast are passed through unchanged, because the
    /// tolerance is already in pixels.
    /// </summary>
    private CircleDetectionContext CreateCircleDetectionContext(CircleDetectionOptions options)
    {
        var closestCircleMinRadius = _valueConverterService.ConvertLengthPhysicalToPx(options.MinCircleRadius);
        var closestCircleMaxRadius = _valueConverterService.ConvertLengthPhysicalToPx(options.MaxCircleRadius);
        var maxSearchDistance = _valueConverterService.ConvertLengthPhysicalToPx(options.MaxSearchDistance);
        return new CircleDetectionContext(closestCircleMinRadius, closestCircleMaxRadius, maxSearchDistance,
            options.CircleTolerancePx, options.LowContrast);
    }
}
