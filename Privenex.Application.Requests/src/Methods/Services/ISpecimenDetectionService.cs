/*
 * Declares two detection services that both extend IDetectionService. One detects mesh points for
 * a mapper with given spacing, quality and mode; the other places a crack probe along a guiding
 * line.
 */
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Types;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry.Lines;

namespace Privenex.Application.Requests.Methods.Services;

public interface IMeshDetectionService : IDetectionService
{
    MeshDetectionResultsDto DetectPoints(
        IDisplayCoordinatesMapper mapper,
        int spacingPx,
        double patternQuality,
        double clusteringFactor,
        int maximumBoundaryDistancePx,
        DicAreaMeshDetectionModeDto detectionMode);
}

public interface ICrackProbeDetectionService : IDetectionService
{
    /// <summary>
    /// Width lines and range lines are start-end pairs of pixel points, and either point may be
    /// null.
    /// </summary>
    DetectedCrackProbeDto DetectCrackProbePosition(
        EdgeDetectionOptionsDto options,
        Line3D guidingLine,
        double uniformWidth,
        int widthLineCount,
        double offset);

    (CameraPointPx? start, CameraPointPx? end) GetDetectionRangeLine(
        (CameraPointPx? start, CameraPointPx? end) widthLine);
}
