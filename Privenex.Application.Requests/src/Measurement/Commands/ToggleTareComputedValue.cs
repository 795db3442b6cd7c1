/*
 * Method-specific request that toggles tare for one computed value type, optionally tied to a
 * single probe. Only the method ID is required; a null probe ID is allowed by its nullable type
 * and is stored as given.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.Measurement.Commands;

public class ToggleTareComputedValue : IMethodSpecificRequest
{
	public ToggleTareComputedValue(string methodId, string? probeId, ComputedValueTypeDto valueType)
	{
		MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
		ProbeId = probeId;
		ValueType = valueType;
	}

	public string MethodId { get; }
	public string? ProbeId { get; }
	public ComputedValueTypeDto ValueType { get; }
}
