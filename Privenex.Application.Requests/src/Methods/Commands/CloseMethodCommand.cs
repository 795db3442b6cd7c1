using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

/// <summary>
/// Requests closing a method; a null id is not rejected here.
/// </summary>
public class CloseMethodCommand : IMethodSpecificRequest
{
	public CloseMethodCommand(string methodId)
	{
		MethodId = methodId;
	}

	/// <summary>
	/// Gets the ID of the method to close.
	/// </summary>
	public string MethodId { get; }
}
