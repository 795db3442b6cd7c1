/*
 * Parameterless MediatR request answered with an ITransLineDetectionService; it carries no data.
 */
using Privenex.Application.Requests.Methods.Services;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class CreateTransLineDetectionService : IRequest<ITransLineDetectionService>
{
	public CreateTransLineDetectionService()
	{
	}
}
