/*
 * Turns the per-segment signed curvature from the base class into its reciprocal, the signed
 * radius, leaving nearly straight segments empty.
 */
using System;

using Privenex.Domain.Methods.Values;
using GalriNor.Common.CurveFitting;

namespace Privenex.Domain.Probes.Services;

internal abstract class SegmentRadiusDataBase : SegmentCurvatureDataBase
{
    private const double MinAbsCurvature = 0.00001;


    protected SegmentRadiusDataBase(UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, ColoredSegmentValueType valueType,
        int segmentCount)
        : base(unifiedMinMaxValueProvider, valueType, segmentCount)
    {
    }
    

    protected override double? ComputeSegmentValue(InterpolatingCurve3D curve, int index)
    {
        var curvature = base.ComputeSegmentValue(curve, index);

        // Curvatures under 1e-5 in magnitude, i.e. radii over 100000, become null; e.g. curvature
        // 0.02 gives radius 50.
        if (curvature == null || curvature == 0 || Math.Abs(curvature.Value) < MinAbsCurvature)
        {
            return null;
        }

        var radius = 1.0 / curvature;

        return radius;
    }
}
