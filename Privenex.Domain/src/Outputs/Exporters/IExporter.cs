/*
 * Disposable exporter base; the header is written by its own call, separate from the data writes
 * of derived interfaces.
 */
using System;

namespace Privenex.Domain.Outputs.Exporters;

public interface IExporter : IDisposable
{
    void WriteHeader();
}
