/*
 * Method-specific request that switches batch computing mode on or off for one method. Both
 * arguments are stored unchecked.
 */
using Privenex.Application.Requests.Common.Requests;

namespace Privenex.Application.Requests.Measurement.Commands;

public class SetBatchComputingModeEnabled : IMethodSpecificRequest
{
	public SetBatchComputingModeEnabled(string methodId, bool isEnabled)
	{
		MethodId = methodId;
		IsEnabled = isEnabled;
	}

	public string MethodId { get; }
	public bool IsEnabled { get; }
}
