/*
 * Parameterless MediatR request whose handler answers with an ICrackProbeDetectionService; it
 * carries no data.
 */
using Privenex.Application.Requests.Methods.Services;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class CreateCrackProbeDetectionService : IRequest<ICrackProbeDetectionService>
{
	public CreateCrackProbeDetectionService()
	{
	}
}
