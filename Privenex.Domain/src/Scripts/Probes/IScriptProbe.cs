using System.Collections.Generic;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Scripts.Probes
{
    /// <summary>
    /// What a custom value script reads from any probe.
    /// </summary>
    public interface IScriptProbe
    {
        string Id { get; }
    }

    public interface IScriptAnchorPointProbe : IScriptPointProbe
    {
    }

    /// <summary>
    /// Current values of a point probe for custom value scripts; null while not computed.
    /// </summary>
    public interface IScriptPointProbe : IScriptProbe
    {
        double? Velocity { get; }
        double? Acceleration { get; }
        double? FrequencyHz { get; }
        Vector3D? PositionDelta { get; }
        Point3D? VelocityXYZ { get; }
        Point3D? AccelerationXYZ { get; }
        double? PositionRho { get; }
        double? PositionDeltaRho { get; }
        double? PositionPhi { get; }
        double? PositionDeltaPhi { get; }
    }

    /// <summary>
    /// Current values of a line probe for custom value scripts; null while not computed.
    /// </summary>
    public interface IScriptLineProbe : IScriptProbe
    {
        double? DeltaLength { get; }
        double? StrainPercent { get; }
        double? TrueStrainPercent { get; }
        double? VelocityLength { get; }
        double? AccelerationLength { get; }
        double? CcwAngleDegreesXY { get; }
        double? CcwAngleDegreesXZ { get; }
        double? CcwAngleDegreesYZ { get; }
        double? DeltaCcwAngleDegreesXY { get; }
        double? DeltaCcwAngleDegreesXZ { get; }
        double? DeltaCcwAngleDegreesYZ { get; }
        Point3D? DeltaLengthXYZ { get; }
        Point3D? VelocityLengthXYZ { get; }
        Point3D? AccelerationXYZ { get; }
        double? DeltaLengthRho { get; }
        double? DeltaLengthPhi { get; }
    }

    /// <summary>
    /// Current values of a extreme-line probe for custom value scripts; null while not computed.
    /// </summary>
    public interface IScriptExtremeLineProbe : IScriptProbe
    {
        IReadOnlyList<double?> SegmentStrainsPercent { get; }
        double? StrainPercent { get; }
        double? StrainPercent2X { get; }
        double? TrueStrainPercent { get; }
        double? TrueStrainPercent2X { get; }
        double? Length { get; }
        double? Length2X { get; }
        double? DeltaLength { get; }
        double? DeltaLength2X { get; }
    }

    /// <summary>
    /// Current values of a rod-line probe for custom value scripts; null while not computed.
    /// </summary>
    public interface IScriptRodLineProbe : IScriptProbe
    {
        double? StrainPercent { get; }
        double? StrainPercent2X { get; }
        double? TrueStrainPercent { get; }
        double? TrueStrainPercent2X { get; }
        double? Length { get; }
        double? Length2X { get; }
        double? DeltaLength { get; }
        double? DeltaLength2X { get; }
        IReadOnlyList<double?> SegmentStrainsPercent { get; }
    }

    /// <summary>
    /// Current values of a transversal-line probe for custom value scripts; null while not computed.
    /// </summary>
    public interface IScriptTransLineProbe : IScriptProbe
    {
        double? MinTransStrainPercent { get; }
        double? MaxTransStrainPercent { get; }
        double? AverageTransStrainPercent { get; }
        double? MinWidth { get; }
        double? MaxWidth { get; }
        double? AverageWidth { get; }
        double? MinDeltaWidth { get; }
        double? MaxDeltaWidth { get; }
        double? AverageDeltaWidth { get; }
        double? PoissonsRatio { get; }
        double? RValue { get; }
        double? MinWidthPrecisionNormal { get; }
        double? MinWidthPrecisionEuclidean { get; }
    }

    /// <summary>
    /// Current values of a crack probe for custom value scripts; null while not computed.
    /// </summary>
    public interface IScriptCrackProbe : IScriptProbe
    {
        double? CrackLength { get; }
        double? MinTransStrainPercent { get; }
        double? MaxTransStrainPercent { get; }
        double? AverageTransStrainPercent { get; }
        double? MinDeltaWidth { get; }
        double? MaxDeltaWidth { get; }
        double? AverageDeltaWidth { get; }
    }

    /// <summary>
    /// Current values of a bend-line probe for custom value scripts; null while not computed.
    /// </summary>
    public interface IScriptBendLineProbe : IScriptProbe
    {
        double? MaxDeflection { get; }
        double? DeltaMaxDeflection { get; }
    }

    /// <summary>
    /// Current values of a torsion-line probe for custom value scripts; null while not computed.
    /// </summary>
    public interface IScriptTorsionLineProbe : IScriptProbe
    {
        double? TwistDegrees { get; }
        double? ShearStrainDegrees { get; }
    }

    /// <summary>
    /// Current values of a rosette probe for custom value scripts; null while not computed.
    /// </summary>
    public interface IScriptRosetteProbe : IScriptProbe
    {
        Vector3D? DeltaPositionAvg { get; }
        Vector3D? DeltaPositionMin { get; }
        Vector3D? DeltaPositionMax { get; }
    }

    /// <summary>
    /// Current values of a DIC area probe for custom value scripts; null while not computed.
    /// </summary>
    public interface IScriptDicAreaProbe : IScriptProbe
    {
        double? E1PercentAvg { get; }
        double? E1PercentMin { get; }
        double? E1PercentMax { get; }
        double? E2PercentAvg { get; }
        double? E2PercentMin { get; }
        double? E2PercentMax { get; }
        double? ExyPercentAvg { get; }
        double? ExyPercentMin { get; }
        double? ExyPercentMax { get; }
        double? ExPercentAvg { get; }
        double? ExPercentMin { get; }
        double? ExPercentMax { get; }
        double? EyPercentAvg { get; }
        double? EyPercentMin { get; }
        double? EyPercentMax { get; }
        double? MaxDeltaLength { get; }
        Vector3D? DeltaPositionAvg { get; }
        Vector3D? DeltaPositionMin { get; }
        Vector3D? DeltaPositionMax { get; }
    }

    /// <summary>
    /// Current values of a ValsaBexool probe for custom value scripts; null while not computed.
    /// </summary>
    public interface IScriptValsaBexoolProbe : IScriptProbe
    {
        double? AverageDeflection { get; }
    }
}
