/*
 * Collects input values frame by frame through AddData, keyed by frame id and time in seconds;
 * SaveAll is a separate call, and the path comes from the factory.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Outputs.Exporters;

public interface IInputDataExporter
{
    string InputDataFilePath { get; }

    void AddData(long frameId, double timeStampSec, IReadOnlyDictionary<ProbeValueId, ComputedValue> inputValues);

    void SaveAll();
}
