/*
 * Implements the input data, measurement data and results exporter interfaces with methods that do
 * nothing, so callers can use it where no output files should be produced. No method reads its
 * arguments or touches the file system.
 */
using System.Collections.Generic;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Probes;

namespace Privenex.Domain.Persistence.Exporters
{
    public class PassThroughExporter : IInputDataExporter, IMeasurementDataExporter, IResultsExporter
    {
        public string InputDataFilePath => string.Empty;

        public void WriteHeader() { }

        public void Write(long frameId, double timeStampSec, IReadOnlyDictionary<ProbeValueId, ComputedValue> computedValues, IReadOnlyList<IComputedProbe> trackedProbes)
        { }

        public void AddData(long frameId, double timeStampSec, IReadOnlyDictionary<ProbeValueId, ComputedValue> inputValues)
        { }

        public void SaveAll()
        { }

        public void SaveMethodInfo()
        { }

        public void CopyFileToExportDirectory(string filePath, string fileName = null)
        { }

        /// <summary>
        /// The two Write overloads differ only in parameter order, matching the measurement and
        /// results exporter interfaces respectively.
        /// </summary>
        public void Write(long frameId, double timeStampSec, IReadOnlyList<IComputedProbe> trackedProbes, IReadOnlyDictionary<ProbeValueId, ComputedValue> computedValues)
        { }

        public void Dispose()
        { }
    }
}
