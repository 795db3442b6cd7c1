/*
 * Builds an IProbeExporter for one reference probe from a texture coordinate mapper, a target
 * directory, the DIC area format and a flag for flushing after every line.
 */
using Privenex.Domain.Calibrations;
using Privenex.Domain.Probes.Reference;

namespace Privenex.Domain.Outputs.Exporters;

public interface IProbeExporterFactory
{
    IProbeExporter CreateExporter(Probe referenceProbe,
        ITextureCoordinateMapper mapper,
        string exportDirectory,
        DicAreaExportType dicAreaExportType,
        bool flushEveryLine
    );
}
