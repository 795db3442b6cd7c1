/*
 * MediatR request with no result that gives the file to import a method from and a progress
 * dialog; neither is checked for null.
 */
using Utils.Wpf.Interfaces.Dialogs;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class ImportMethod : IRequest
{
	public ImportMethod(string filePath, IProgressDialog progress)
	{
		FilePath = filePath;
		Progress = progress;
	}

	public string FilePath { get; }
	public IProgressDialog Progress { get; }
}
