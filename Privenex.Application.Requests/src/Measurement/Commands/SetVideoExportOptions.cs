/*
 * Method-specific request carrying the video export options to apply to one method. A null method
 * ID or a null options object is stored without a check.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Measurement.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Measurement.Commands;

public class SetVideoExportOptions : IMethodSpecificRequest
{
	public SetVideoExportOptions(string methodId, VideoExportOptionsDto exportOptions)
	{
		MethodId = methodId;
		ExportOptions = exportOptions;
    }

	public string MethodId { get; }
	public VideoExportOptionsDto ExportOptions { get; }
}
