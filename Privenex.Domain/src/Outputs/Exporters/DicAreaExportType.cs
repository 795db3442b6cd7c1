/*
 * DIC area export formats, serialized by explicit EnumMember text and handed to
 * IProbeExporterFactory.CreateExporter.
 */
using System.Runtime.Serialization;

using Utils.Common;

namespace Privenex.Domain.Outputs.Exporters;

[DataContract(Namespace = "")]
public enum DicAreaExportType
{
    [EnumMember(Value = "Tsv")]
    Tsv,

    [EnumMember(Value = "Vtk")]
    Vtk
}
