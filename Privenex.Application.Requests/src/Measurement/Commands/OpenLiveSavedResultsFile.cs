/*
 * Command with no result that names, by method name rather than method ID, the live saved results
 * file to open.
 */
using MediatR;

namespace Privenex.Application.Requests.Measurement.Commands;

public class OpenLiveSavedResultsFile : IRequest
{
	public OpenLiveSavedResultsFile(string methodName)
	{
		MethodName = methodName;
	}

	public string MethodName { get; }
}
