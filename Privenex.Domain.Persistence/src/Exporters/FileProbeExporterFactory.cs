/*
 * Maps each reference probe to the exporter or exporters that write its data into an export
 * directory. CreateExporter switches on the probe type, casts the probe to its concrete class and
 * passes it a writer factory that opens a TSV file named after the probe. Line, bend line and DIC
 * area probes get a ProbeMultiExporter that combines a TSV exporter with a VTK exporter or, for
 * DIC areas in TSV mode, with a second TSV file for the mesh. Every VTK exporter made here gets
 * true for its binary flag, taken from the IsVtkBinary constant.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Persistence.Exporters.Probes;
using Privenex.Domain.Persistence.Exporters.Probes.Vtk;
using Privenex.Domain.Persistence.Exporters.Writers;
using Privenex.Domain.Probes.Reference;

namespace Privenex.Domain.Persistence.Exporters
{
    /// <remarks>
    /// Export all results to the directory with given results name in the measurement folder.
    /// </remarks>
    internal class FileProbeExporterFactory : IProbeExporterFactory
    {
        // ReSharper disable once InconsistentNaming
        private const bool IsVtkBinary = true;

        /// <summary>
        /// Probe, mapper and directory are checked for null up front, although only the DIC area
        /// path uses the mapper.
        /// </summary>
        public IProbeExporter CreateExporter(Probe referenceProbe, ITextureCoordinateMapper mapper, string exportDirectory, DicAreaExportType dicAreaExportType, bool flushEveryLine)
        {
            if (referenceProbe == null) throw new ArgumentNullException(nameof(referenceProbe));
            if (mapper == null) throw new ArgumentNullException(nameof(mapper));
            if (exportDirectory == null) throw new ArgumentNullException(nameof(exportDirectory));

            // One writer factory per probe, bound to the probe's TSV file path; the exporters
            // below open their writers through it.
            var factory = CreateFileWriterFactory(referenceProbe, exportDirectory, flushEveryLine);

            switch (referenceProbe.Type)
            {
                case ProbeType.PointProbe:
                    // The anchor point probe reuses the point exporter; the third argument is true
                    // only for it.
                    return new PointProbeExporter((PointProbe)referenceProbe, factory, false);
                case ProbeType.AnchorPointProbe:
                    return new PointProbeExporter((PointProbe)referenceProbe, factory, true);
                case ProbeType.LineProbe:
                    // Line probes are written twice: as TSV rows through the shared factory and as
                    // VTK files into the export directory.
                    return new ProbeMultiExporter(GetLineProbeExporters((LineProbe)referenceProbe, factory, exportDirectory));
                case ProbeType.ExtremeLineProbe:
                    return new ExtremeLineProbeExporter((ExtremeLineProbe)referenceProbe, factory);
                case ProbeType.RodLineProbe:
                    return new RodLineProbeExporter((RodLineProbe)referenceProbe, factory);
                case ProbeType.TransLineProbe:
                    return new TransLineProbeExporter((TransLineProbe)referenceProbe, factory);
                case ProbeType.CrackProbe:
                    return new CrackProbeExporter((CrackProbe)referenceProbe, factory);
                case ProbeType.BendLineProbe:
                    return new ProbeMultiExporter(GetBendLineProbeExporters((BendLineProbe)referenceProbe, factory, exportDirectory));
                case ProbeType.TorsionLineProbe:
                    return new TorsionLineProbeExporter((TorsionLineProbe)referenceProbe, factory);
                case ProbeType.DicAreaProbe:
                    // The DIC area export type chooses between the TSV pair and the VTK exporter;
                    // the type is checked only when the sequence is enumerated.
                    return new ProbeMultiExporter(GetDicAreaProbeExporters(dicAreaExportType, (DicAreaProbe)referenceProbe, factory, mapper, exportDirectory));
                case ProbeType.NetProbe:
                    return new NetProbeExporter((NetProbe)referenceProbe, factory);
                case ProbeType.RosetteProbe:
                    return new RosetteProbeExporter((RosetteProbe)referenceProbe, factory);
                case ProbeType.ValsaBexoolProbe:
                    return new ValsaBexoolProbeExporter((ValsaBexoolProbe)referenceProbe, factory);
                // A probe with no type cannot be mapped to any exporter, so it is reported by name
                // in the exception.
                case ProbeType.None:
                    throw new InvalidOperationException($"Cannot export probe {referenceProbe} which does not have any assigned type.");
                default:
                    // Probe types without a case here end up in this exception, which carries no
                    // parameter name.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Built with yield return, so nothing runs until the sequence is enumerated; an unknown
        /// export type throws at that point, not when this method is called.
        /// </summary>
        private static IEnumerable<IProbeExporter> GetDicAreaProbeExporters(DicAreaExportType dicAreaExportType, DicAreaProbe dicAreaProbe, Func<IFileWriter> factory,
            ITextureCoordinateMapper mapper, string exportDirectory)
        {
            switch (dicAreaExportType)
            {
                case DicAreaExportType.Tsv:
                    yield return new DicAreaProbeExporter(dicAreaProbe, factory);
                    // The mesh file sits next to the probe's data file with "_mesh" added before
                    // the extension, and it never flushes per line.
                    var meshFactory = CreateFileWriterFactory(dicAreaProbe, exportDirectory, false, "_mesh");
                    yield return new DicAreaProbeMeshExporter(dicAreaProbe, meshFactory);
                    break;
                case DicAreaExportType.Vtk:
                    // In VTK mode only one exporter is yielded; it takes the mapper and writes
                    // into the export directory itself rather than through the TSV writer factory.
                    yield return new VtkDicAreaProbeExporter(dicAreaProbe, mapper, exportDirectory, IsVtkBinary);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dicAreaExportType), dicAreaExportType, null);
            }
        }

        private static IEnumerable<IProbeExporter> GetLineProbeExporters(LineProbe lineProbe, Func<IFileWriter> factory, string exportDirectory)
        {
            yield return new LineProbeExporter(lineProbe, factory);
            yield return new VtkLineProbeExporter(lineProbe, exportDirectory, IsVtkBinary);
        }

        /// <summary>
        /// Bend line probes, like line probes, get a TSV exporter followed by a VTK exporter.
        /// </summary>
        private static IEnumerable<IProbeExporter> GetBendLineProbeExporters(BendLineProbe bendLineProbe, Func<IFileWriter> factory, string exportDirectory)
        {
            yield return new BendLineProbeExporter(bendLineProbe, factory);
            yield return new VtkBendLineProbeExporter(bendLineProbe, exportDirectory, IsVtkBinary);
        }

        /// <summary>
        /// Creates file writer factory.
        /// </summary>
        internal static Func<IFileWriter> CreateFileWriterFactory(Probe referenceProbe, string exportDirectory, bool flushEveryLine, string suffix = "")
        {
            // Example: a probe whose export name is "P1.tsv" with suffix "_mesh" gives
            // "P1_mesh.tsv"; with the default empty suffix the name is unchanged.
            var resultFileName = TsvStreamFileWriter.GetProbeExportFileName(referenceProbe);

            resultFileName = Path.GetFileNameWithoutExtension(resultFileName)
                             + suffix
                             + Path.GetExtension(resultFileName);

            var exportFilePath = Path.Combine(exportDirectory, resultFileName);

            // The path is computed once, but no file is opened until the factory is called, and
            // each call creates a new TsvStreamFileWriter on that same path.
            return () => new TsvStreamFileWriter(exportFilePath, flushEveryLine);
        }
    }
}
