/*
 * MediatR request with no data or result that asks for the method to be reopened for
 * post-processing.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class ReopenMethodForPostProcessCommand : IRequest
{
	public ReopenMethodForPostProcessCommand()
	{
	}
}
