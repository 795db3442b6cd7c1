/*
 * Method-specific request carrying the output value configs assigned to one method. Both arguments
 * are required: a null method ID or a null configs object throws ArgumentNullException, so the
 * properties are never null after construction.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.Measurement.Commands;

public class UpdateOutputValues : IMethodSpecificRequest
{
    public string MethodId { get; }
    public OutputValueConfigsDto AssignedValues { get; }

    public UpdateOutputValues(string methodId, OutputValueConfigsDto assignedValues)
    {
	    MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
	    AssignedValues = assignedValues ?? throw new ArgumentNullException(nameof(assignedValues));
    }
}
