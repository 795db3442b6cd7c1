/*
 * Request that applies an adjustable graph configuration to one method; the constructor takes the
 * config before the method id, and neither is null-checked.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class SetAdjustableGraphConfig : IMethodSpecificRequest
{
	public SetAdjustableGraphConfig(AdjustableGraphConfigDto config, string methodId)
	{
		Config = config;
		MethodId = methodId;
	}

	public AdjustableGraphConfigDto Config { get; }
	public string MethodId { get; }
}
