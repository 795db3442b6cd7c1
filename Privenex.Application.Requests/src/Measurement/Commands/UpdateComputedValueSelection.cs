/*
 * Method-specific request that marks one value config as selected or not selected for a method.
 * Only the method ID is null-checked, so a null value config is stored as given.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.Measurement.Commands;

public class UpdateComputedValueSelection : IMethodSpecificRequest
{
	public UpdateComputedValueSelection(string methodId, ValueConfigDto value, bool isSelected)
	{
		MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
		Value = value;
		IsSelected = isSelected;
	}

	public string MethodId { get; }
	public bool IsSelected { get; }
	public ValueConfigDto Value { get; }
}
