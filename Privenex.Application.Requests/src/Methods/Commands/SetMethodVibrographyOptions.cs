/*
 * MediatR request with no result that carries vibrography options; unlike the vector-options
 * request, it accepts and stores a null value.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class SetMethodVibrographyOptions : IRequest
{
	public SetMethodVibrographyOptions(MethodVibrographyOptionsDto methodVibrographyOptions)
	{
		MethodVibrographyOptions = methodVibrographyOptions;
	}

	public MethodVibrographyOptionsDto MethodVibrographyOptions { get; }
}
