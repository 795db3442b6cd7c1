/*
 * Parameterless MediatR request answered with an IMeshDetectionService; it carries no data.
 */
using Privenex.Application.Requests.Methods.Services;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class CreateMeshDetectionService : IRequest<IMeshDetectionService>
{
	public CreateMeshDetectionService()
	{
	}
}
