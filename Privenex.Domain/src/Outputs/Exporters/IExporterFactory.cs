using System.Collections.Generic;

using Privenex.Domain.Computation;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Outputs.Exporters;

/// <summary>
/// Creates the exporters for one measurement run: input data, per-frame measurement data and final
/// results.
/// </summary>
public interface IExporterFactory
{
    IInputDataExporter CreateInputExporter(MeasurementMode mode, IReadOnlyCollection<ProbeValueId> inputValueTypes, string inputDataFilePath);

    IMeasurementDataExporter CreateMeasurementExporter(Method method, ExportOptions exportOptions);

    /// <summary>
    /// One overload takes a live Method and the other an OfflineMethod with a results name, so
    /// post-processed results go under their own name.
    /// </summary>
    IResultsExporter CreateResultsExporter(Method method);

    IResultsExporter CreateResultsExporter(OfflineMethod method, string resultsName);

    /// <summary>
    /// Exports the computed data of an offline method into a new computed data folder of its
    /// record; createDirectory creates that folder, else it must exist.
    /// </summary>
    IBinaryDataExporter CreateBinaryDataExporter(OfflineMethod method, bool createDirectory);
}
