/*
 * Request that carries a probe description to add to the method named by MethodId; a null id or a
 * null probe makes the constructor throw ArgumentNullException.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;
using System;

namespace Privenex.Application.Requests.Methods.Commands;

public class AddReferenceProbe : IMethodSpecificRequest
{
	public AddReferenceProbe(string methodId, ReferenceProbeDto probeDto)
	{
		MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
		ProbeDto = probeDto ?? throw new ArgumentNullException(nameof(probeDto));
	}

	public string MethodId { get; }
	public ReferenceProbeDto ProbeDto { get; }
}
