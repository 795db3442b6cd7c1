/*
 * Method-specific request that updates one reference probe of a method. A flag limits the update
 * to the probe's position. The method ID and the probe DTO must not be null; if either is, the
 * constructor throws ArgumentNullException naming that parameter.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.Measurement.Commands;

public class UpdateReferenceProbe : IMethodSpecificRequest
{
    public string MethodId { get; }
    public ReferenceProbeDto ReferenceProbeDto { get; }
    public bool OnlyPosition { get; }

    public UpdateReferenceProbe(string associatedMethodId, ReferenceProbeDto dto, bool onlyPosition)
    {
	    MethodId = associatedMethodId ?? throw new ArgumentNullException(nameof(associatedMethodId));
	    ReferenceProbeDto = dto ?? throw new ArgumentNullException(nameof(dto));
	    OnlyPosition = onlyPosition;
    }
}
