/*
 * Serializable data export settings. The explicit member names keep the stored form stable if
 * properties are renamed, and no member is marked required, so a missing member keeps its type's
 * default value.
 */
using System.Runtime.Serialization;

namespace Privenex.Domain.Outputs.Exporters
{
    [DataContract(Name = "ExportOptions", Namespace = "")]
    public class ExportOptions
    {
        [DataMember(Name = "Mode")]
        public DataExportMode Mode { get; set; }

        [DataMember(Name = "DicAreaExportType")]
        public DicAreaExportType DicAreaExportType { get; set; }
        
        [DataMember(Name = "ExportPath")]
        public string ExportPath { get; set; }

        [DataMember(Name = "ExportSelectionNotAll")]
        public bool ExportSelectionNotAll { get; set; }

        [DataMember(Name = "AppendTimestampToSelectionFilename")]
        public bool AppendTimestampToSelectionFilename { get; set; }
    }
}
