/*
 * Method-specific request that removes one value config from a method's used input values. Both
 * arguments are required: a null method ID or a null value config throws ArgumentNullException at
 * construction, so the request never carries null.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.Measurement.Commands;

public class RemoveUsedInputValue : IMethodSpecificRequest
{
	public RemoveUsedInputValue(string methodId, ValueConfigDto valueConfig)
	{
		MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
		ValueConfig = valueConfig ?? throw new ArgumentNullException(nameof(valueConfig));
	}

	public string MethodId { get; }
	public ValueConfigDto ValueConfig { get; }
}
