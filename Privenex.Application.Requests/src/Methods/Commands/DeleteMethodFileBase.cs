/*
 * Base for the 2D and 3D delete-method-file requests; its protected constructor throws
 * ArgumentNullException when the method id is null.
 */
using MediatR;
using System;

namespace Privenex.Application.Requests.Methods.Commands;

public abstract class DeleteMethodFileBase : IRequest
{
	protected DeleteMethodFileBase(string methodId)
	{
		MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
	}

	public string MethodId { get; }
}
