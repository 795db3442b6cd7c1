namespace Privenex.Domain.Utilities;

/// <summary>
/// Names of the 2D methods that reference a calibration.
/// </summary>
public interface IMethodsReferencingCalibration2dCache : IMethodsReferencingCalibrationCache
{
}

/// <summary>
/// Names of the 3D methods that reference a calibration.
/// </summary>
public interface IMethodsReferencingCalibration3dCache : IMethodsReferencingCalibrationCache
{
}
