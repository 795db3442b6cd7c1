/*
 * Method-specific request carrying the data export options to apply to one method. A null method
 * ID or a null options object is stored without a check.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Measurement.Dtos;

namespace Privenex.Application.Requests.Measurement.Commands;

public class SetDataExportOptions : IMethodSpecificRequest
{
	public SetDataExportOptions(string methodId, DataExportOptionsDto exportOptions)
	{
		MethodId = methodId;
		ExportOptions = exportOptions;
    }

	public string MethodId { get; }
	public DataExportOptionsDto ExportOptions { get; }
}
