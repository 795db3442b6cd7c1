/*
 * Method-specific request that sets the tare configuration for one computed value type, optionally
 * for a single probe. It carries the tare value and whether to tare at start. Only the method ID
 * is null-checked, so a null probe ID is accepted and stored.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.Measurement.Commands;

public class UpdateTareConfig : IMethodSpecificRequest
{
	public UpdateTareConfig(string methodId, string? probeId, ComputedValueTypeDto valueType, double tareValue, bool tareAtStart)
	{
		MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
		ProbeId = probeId;
		ValueType = valueType;
		TareValue = tareValue;
		TareAtStart = tareAtStart;
	}

	public string MethodId { get; }
	public string? ProbeId { get; }
	public ComputedValueTypeDto ValueType { get; }
	/// <summary>
	/// Any double is stored here, including NaN or infinity, because no range check is made.
	/// </summary>
	public double TareValue { get; }
	public bool TareAtStart { get; }
}
