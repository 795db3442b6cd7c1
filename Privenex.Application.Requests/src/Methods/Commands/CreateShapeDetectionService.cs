/*
 * Parameterless MediatR request answered with an IShapeDetectionService; it carries no data.
 */
using Privenex.Application.Requests.Methods.Services;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class CreateShapeDetectionService : IRequest<IShapeDetectionService>
{
	public CreateShapeDetectionService()
	{
	}
}
