/*
 * Cached lookup of method names that reference a calibration name, in try and plain forms, with a
 * call that invalidates the cache.
 */
using System.Collections.Generic;

using Privenex.Domain.Repositories;

namespace Privenex.Domain.Utilities;

public interface IMethodsReferencingCalibrationCache
{
    IReadOnlyList<string> TryGetMethodNamesReferencingCalibration(string calibrationName);

    IReadOnlyList<string> GetMethodNamesReferencingCalibration(string calibrationName);

    void InvalidateCache();
}
