/*
 * Request to export chosen records and custom values of one method to a file, with a 2D/3D flag
 * and a progress dialog for reporting. The two id arrays and the dialog must not be null, but
 * empty arrays are accepted; the method id and the file path are not checked.
 */
using Privenex.Application.Requests.Common.Requests;
using Utils.Wpf.Interfaces.Dialogs;
using MediatR;
using System;

namespace Privenex.Application.Requests.Methods.Commands;

public class ExportMethod : IMethodSpecificRequest
{
	public ExportMethod(string methodId, string[] recordIds, string[] customValueIds, string exportFilePath, bool is3D, IProgressDialog progress)
	{
		MethodId = methodId;
		RecordIds = recordIds ?? throw new ArgumentNullException(nameof(recordIds));
		CustomValueIds = customValueIds ?? throw new ArgumentNullException(nameof(customValueIds));
		ExportFilePath = exportFilePath;
		Is3D = is3D;
		Progress = progress ?? throw new ArgumentNullException(nameof(progress));
	}

	public string MethodId { get; }
	public string[] RecordIds { get; }
	public string[] CustomValueIds { get; }
	public string ExportFilePath { get; }
	public bool Is3D { get; }
	public IProgressDialog Progress { get; }
}
