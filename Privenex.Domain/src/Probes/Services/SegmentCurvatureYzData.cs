/*
 * Computes per-segment curvature in the YZ plane by passing the Y and Z components of velocity and
 * acceleration to the base formula, tagging values as CurvatureYz. The sign is positive where the
 * curve turns from +Y toward +Z.
 */
using Privenex.Domain.Methods.Values;
using GalriNor.Types;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Probes.Services;

internal class SegmentCurvatureYzData : SegmentCurvatureDataBase
{
    public SegmentCurvatureYzData(UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, int segmentCount)
        : base(unifiedMinMaxValueProvider, ColoredSegmentValueType.CurvatureYz, segmentCount)
    {
    }

    protected override double GetVelocity1(Vector3D velocity)
    {
        return velocity.Y;
    }

    protected override double GetVelocity2(Vector3D velocity)
    {
        return velocity.Z;
    }

    protected override double GetAcceleration1(Vector3D acceleration)
    {
        return acceleration.Y;
    }

    protected override double GetAcceleration2(Vector3D acceleration)
    {
        return acceleration.Z;
    }
}
