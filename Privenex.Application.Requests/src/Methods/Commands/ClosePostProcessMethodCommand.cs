using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

/// <summary>
/// Requests closing a method opened for post-processing; a null id is not rejected here.
/// </summary>
public class ClosePostProcessMethodCommand : IMethodSpecificRequest
{
	public ClosePostProcessMethodCommand(string methodId)
	{
		MethodId = methodId;
	}

	/// <summary>
	/// Gets the ID of the method to close.
	/// </summary>
	public string MethodId { get; }
}
