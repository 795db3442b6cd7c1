/*
 * Request, answered with a bool, that sets the correspondence finding mode of one method; neither
 * the method id nor the mode is checked for null.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class ChangeCorrespondenceFindingMode : IMethodSpecificRequest<bool>
{
	public ChangeCorrespondenceFindingMode(string methodId, CorrespondenceFindingModeDto findingMode)
	{
		MethodId = methodId;
		FindingMode = findingMode;
	}

	public string MethodId { get; }
	public CorrespondenceFindingModeDto FindingMode { get; }
}
