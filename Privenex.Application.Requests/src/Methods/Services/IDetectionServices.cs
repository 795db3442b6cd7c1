using System.Collections.Generic;
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;

namespace Privenex.Application.Requests.Methods.Services;

/// <summary>
/// A service that detects probes or edges on the current images of the open method; its
/// create requests hand one out for the realtime or the offline method.
/// </summary>
public interface IDetectionService
{
}

/// <summary>
/// Finds circle markers and marker pairs near given world positions.
/// </summary>
public interface IShapeDetectionService : IDetectionService
{
    Point3D? FindClosestWorldPoint(CircleDetectionOptionsDto options, IDisplayCoordinatesMapper mapper, Point3D worldPoint);

    Line3D? FindClosestWorldLinePoints(ProbeDetectionOptionsDto options, IDisplayCoordinatesMapper mapper, Line3D worldLine);

    /// <summary>
    /// Moves the line onto the specimen surface at the given world distance.
    /// </summary>
    Line3D PlaceLineOnSurface(IDisplayCoordinatesMapper mapper, double worldDistance, Line3D line);
}

/// <summary>
/// Finds the center line of a specimen from its edges.
/// </summary>
public interface ISampleEdgeDetectionService : IDetectionService
{
    Line3D? DetectSampleCenter(EdgeDetectionOptionsDto options, Line3D axisLineWorld, double samplePhysicalDimension, IDisplayCoordinatesMapper mapper);
}

/// <summary>
/// Finds the specimen edges along the width lines of a trans line probe.
/// </summary>
public interface ITransLineDetectionService : ISampleEdgeDetectionService
{
    /// <summary>
    /// Updates <paramref name="widthLines"/> in place with the detected edges.
    /// </summary>
    void DetectClosestEdgesPx(EdgeDetectionOptionsDto options, IList<(CameraPointPx? start, CameraPointPx? end)> widthLines, bool alignEdges);

    (CameraPointPx? start, CameraPointPx? end) GetDetectionRangeLine((CameraPointPx? start, CameraPointPx? end) widthLine);
}
