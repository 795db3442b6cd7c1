/*
 * Method-specific request that saves the open method under a new name. Neither the method ID nor
 * the new name is null-checked.
 */
using Privenex.Application.Requests.Common.Requests;

using MediatR;

namespace Privenex.Application.Requests.Measurement.Commands;

public class SaveOpenMethodAs : IMethodSpecificRequest
{
	public string MethodId { get; }
	public string NewMethodName { get; }

	public SaveOpenMethodAs(string methodId, string newMethodName)
	{
		MethodId = methodId;
		NewMethodName = newMethodName;
	}
}
