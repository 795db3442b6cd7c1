/*
 * Bundles the settings for a data export: the export mode, the DicAreaExportType, whether only the
 * selection is exported, the target path, and whether to add a timestamp to the selection
 * filename.
 */
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;

namespace Privenex.Application.Requests.Measurement.Dtos
{
    public class DataExportOptionsDto
    {
        public DataExportModeDto Mode { get; set; }
        public DicAreaExportTypeDto DicAreaExportType { get; set; }
        public bool ExportSelectionNotAll { get; set; }

        public string ExportPath { get; set; }
        public bool AppendTimestampToSelectionFilename { get; set; }
    }
}
