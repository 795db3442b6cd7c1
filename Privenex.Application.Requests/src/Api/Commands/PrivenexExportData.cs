/*
 * Command to export data into a directory, with an area export type and a flag for exporting a
 * selection instead of everything.
 */
using System.Runtime.Serialization;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexExportData")]
    public class PrivenexExportData : IRequest
    {
        private PrivenexExportData() { }

        public PrivenexExportData(string exportDirectory)
        {
            ExportDirectory = exportDirectory;
        }

        [DataMember(Name = "exportDirectory")]
        public string ExportDirectory { get; set; }

        [DataMember(Name = "dicAreaExportType")]
        public DicAreaExportTypeDto DicAreaExportType { get; set; }

        /// <summary>
        /// Unlike the other members, this wire name starts with a capital letter, and data-contract
        /// names are case sensitive.
        /// </summary>
        [DataMember(Name = "ExportSelectionNotAll")]
        public bool ExportSelectionNotAll { get; set; }

        /// <summary>
        /// Shows only the quoted directory, e.g. "ExportDirectory='out'"; the export type and
        /// selection flag are left out.
        /// </summary>
        public override string ToString() => $"{nameof(ExportDirectory)}='{ExportDirectory}'";
    }
}
