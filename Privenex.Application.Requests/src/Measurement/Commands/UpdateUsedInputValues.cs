/*
 * Method-specific request carrying the full set of value configs assigned as a method's used input
 * values. A null method ID or a null sequence throws ArgumentNullException; an empty sequence is
 * accepted.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Measurement.Commands;

public class UpdateUsedInputValues : IMethodSpecificRequest
{
    public UpdateUsedInputValues(string methodId, IEnumerable<ValueConfigDto> assignedValues)
    {
	    MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
	    AssignedValues = assignedValues ?? throw new ArgumentNullException(nameof(assignedValues));
    }

	public string MethodId { get; }
    /// <summary>
    /// The caller's sequence is stored by reference and not copied. A lazy query is therefore
    /// evaluated by whoever enumerates it, and again on each enumeration.
    /// </summary>
    public IEnumerable<ValueConfigDto> AssignedValues { get; }
}
