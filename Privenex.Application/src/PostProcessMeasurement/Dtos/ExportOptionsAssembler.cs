namespace Privenex.Application.PostProcessMeasurement.Dtos
{
    using System;

    using Domain.Outputs.Exporters;

    using Requests.PostProcessMeasurement.Dtos;

    /// <summary>Helper class for mapping post processing options from DTO to Domain.</summary>
    internal static class ExportOptionsAssembler
    {
        // ---- Methods ----------------

        /// <summary>Converts a DIC area export type DTO to its domain counterpart.</summary>
        /// <param name="exportType">Export type DTO.</param>
        internal static DicAreaExportType DicAreaExportTypeDtoToDomain(DicAreaExportTypeDto exportType)
        {
            // Any value outside the two known ones throws, so a new DTO member needs a mapping
            // added here.
            return exportType switch
            {
                DicAreaExportTypeDto.Basic => DicAreaExportType.Tsv,
                DicAreaExportTypeDto.Advanced => DicAreaExportType.Vtk,
                _ => throw new ArgumentOutOfRangeException(nameof(exportType), exportType, null),
            };
        }
    }
}
