/*
 * Computes per-segment curvature in the XZ plane by passing the X and Z components of velocity and
 * acceleration to the base formula, tagging values as CurvatureXz. The sign is positive where the
 * curve turns from +X toward +Z.
 */
using Privenex.Domain.Methods.Values;
using GalriNor.Types;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Probes.Services;

internal class SegmentCurvatureXzData : SegmentCurvatureDataBase
{
    public SegmentCurvatureXzData(UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, int segmentCount)
        : base(unifiedMinMaxValueProvider, ColoredSegmentValueType.CurvatureXz, segmentCount)
    {
    }

    protected override double GetVelocity1(Vector3D velocity)
    {
        return velocity.X;
    }

    protected override double GetVelocity2(Vector3D velocity)
    {
        return velocity.Z;
    }

    protected override double GetAcceleration1(Vector3D acceleration)
    {
        return acceleration.X;
    }

    protected override double GetAcceleration2(Vector3D acceleration)
    {
        return acceleration.Z;
    }
}
