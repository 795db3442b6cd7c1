/*
 * Computes per-segment curvature in the XY plane by passing the X and Y components of velocity and
 * acceleration to the base formula, tagging values as CurvatureXy. The sign is positive where the
 * curve turns from +X toward +Y.
 */
using Privenex.Domain.Methods.Values;
using GalriNor.Types;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Probes.Services;

internal class SegmentCurvatureXyData : SegmentCurvatureDataBase
{
    public SegmentCurvatureXyData(UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, int segmentCount)
        : base(unifiedMinMaxValueProvider, ColoredSegmentValueType.CurvatureXy, segmentCount)
    {
    }

    protected override double GetVelocity1(Vector3D velocity)
    {
        return velocity.X;
    }

    protected override double GetVelocity2(Vector3D velocity)
    {
        return velocity.Y;
    }

    protected override double GetAcceleration1(Vector3D acceleration)
    {
        return acceleration.X;
    }

    protected override double GetAcceleration2(Vector3D acceleration)
    {
        return acceleration.Y;
    }
}
