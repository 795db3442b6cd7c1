/*
 * Estimates offsets from camera pixel points and segment size, returning a linear fit and spindle
 * speed; the offsets array may be null.
 */
using System.Collections.Generic;
using GalriNor.Types.Calibration;

namespace Privenex.Application.Requests.Methods.Services;

public interface IValsaBexoolEstimationService
{
    (double[]? optimizedOffsets, double linearFit, double spindleSpeed) ComputeOffsets(
        IReadOnlyList<CameraPointPx> cameraPointsPx,
        double segmentWidth,
        double segmentLength,
        bool tryOptimize);
}
