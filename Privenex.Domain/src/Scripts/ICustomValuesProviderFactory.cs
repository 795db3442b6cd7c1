/*
 * Asynchronously creates an ICustomValuesProvider for custom value ids, given camera models,
 * working distances and the distance to the measuring plane.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Privenex.Domain.Methods.Values;

using GalriNor.Calibration.Intrinsics;

namespace Privenex.Domain.Scripts;

public interface ICustomValuesProviderFactory
{
    Task<ICustomValuesProvider> Create(
        IReadOnlyList<ProbeValueId> customValues,
        IReadOnlyList<CameraModel> cameraModels,
        IReadOnlyList<double> workingDistances,
        double distanceToMeasuringPlane);
}
