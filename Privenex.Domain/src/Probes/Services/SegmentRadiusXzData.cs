/*
 * Computes per-segment signed radius in the XZ plane: the X and Z components of velocity and
 * acceleration feed the base curvature, which SegmentRadiusDataBase then inverts, so its sign
 * follows the turn from +X toward +Z.
 */
using Privenex.Domain.Methods.Values;
using GalriNor.Types;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Probes.Services;

internal class SegmentRadiusXzData : SegmentRadiusDataBase
{
    public SegmentRadiusXzData(UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, int segmentCount)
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
