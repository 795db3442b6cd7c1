/*
 * Parameterless MediatR request answered with an ISampleEdgeDetectionService; it carries no data.
 */
using Privenex.Application.Requests.Methods.Services;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class CreateSampleEdgeDetectionService : IRequest<ISampleEdgeDetectionService>
{
	public CreateSampleEdgeDetectionService()
	{
	}
}
