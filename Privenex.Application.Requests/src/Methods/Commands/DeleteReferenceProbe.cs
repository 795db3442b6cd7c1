/*
 * Request that names one reference probe, by ProbeId, to delete from the method named by MethodId;
 * a null value for either id throws ArgumentNullException.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;
using System;

namespace Privenex.Application.Requests.Methods.Commands;

public class DeleteReferenceProbe : IMethodSpecificRequest
{
	public DeleteReferenceProbe(string methodId, string probeId)
	{
		MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
		ProbeId = probeId ?? throw new ArgumentNullException(nameof(probeId));
	}

	public string MethodId { get; }
	public string ProbeId { get; }
}
