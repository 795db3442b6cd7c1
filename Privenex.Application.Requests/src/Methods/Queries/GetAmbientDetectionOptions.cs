/*
 * Parameterless query answered with the current AmbientDetectionOptionsDto.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
	public class GetAmbientDetectionOptions : IRequest<AmbientDetectionOptionsDto>
	{ }
}
