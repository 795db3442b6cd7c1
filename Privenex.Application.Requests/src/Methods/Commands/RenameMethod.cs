/*
 * Request that renames the method MethodId to NewMethodId, for a 2D or 3D method; neither id is
 * checked for null.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class RenameMethod : IMethodSpecificRequest
{
	public RenameMethod(string methodId, string newMethodId, bool is3D)
	{
		MethodId = methodId;
		NewMethodId = newMethodId;
		Is3D = is3D;
	}

	public string MethodId { get; }
	public string NewMethodId { get; }
	public bool Is3D { get; }
}
