/*
 * MediatR request with no data or result that asks for the method to be reopened.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class ReopenMethodCommand : IRequest
{
	public ReopenMethodCommand()
	{
	}
}
