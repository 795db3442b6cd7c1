/*
 * MediatR request with no result that carries new vector options and no method id; a null options
 * object throws ArgumentNullException.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;
using System;

namespace Privenex.Application.Requests.Methods.Commands;

public class SetMethodVectorOptions : IRequest
{
	public SetMethodVectorOptions(MethodVectorOptionsDto methodVectorOptions)
	{
		MethodVectorOptions = methodVectorOptions ?? throw new ArgumentNullException(nameof(methodVectorOptions));
	}

	public MethodVectorOptionsDto MethodVectorOptions { get; }
}
