/*
 * Disposable runner of custom value scripts, with an async CompileAndRunScriptsAsync step and an
 * Evaluate call that receives a timestamp, the probes, camera images, input values and a
 * dictionary of values to update.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes;

using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Grid;

namespace Privenex.Domain.Scripts;

public interface ICustomValuesProvider : IDisposable
{
    Task CompileAndRunScriptsAsync();

    void Evaluate(
        double timestamp,
        IReadOnlyList<IComputedProbe> probes,
        IReadOnlyList<CameraImageB> images,
        Dictionary<ProbeValueId, ComputedValue> inputValues,
        IDictionary<ProbeValueId, ComputedValue> valuesToUpdate
    );
}
