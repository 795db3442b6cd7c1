/*
 * Request to clear one 2D or 3D method; IsClearResultsOnly tells whether only the results are to
 * be cleared.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class ClearMethod : IMethodSpecificRequest
{
	public ClearMethod(string methodId, bool is3D, bool isClearResultsOnly)
	{
		MethodId = methodId;
		Is3D = is3D;
		IsClearResultsOnly = isClearResultsOnly;
	}

	public string MethodId { get; }
	public bool Is3D { get; }
	public bool IsClearResultsOnly { get; }
}
