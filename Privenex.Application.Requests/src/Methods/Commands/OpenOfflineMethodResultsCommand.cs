/*
 * MediatR request that names a method, one of its records and a set of results to open, with a
 * 2D/3D flag; none of the strings is checked.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class OpenOfflineMethodResultsCommand : IRequest
{
	public OpenOfflineMethodResultsCommand(string methodName, string recordName, string resultsName, bool is3D)
	{
		MethodName = methodName;
		RecordName = recordName;
		ResultsName = resultsName;
		Is3D = is3D;
	}

	public string MethodName { get; }
	public string RecordName { get; }
	public string ResultsName { get; }
	public bool Is3D { get; }
}
