/*
 * Method-specific request that turns results saving on or off for one method. The constructor
 * takes the ID as associatedMethodId and exposes it as MethodId; a null ID throws
 * ArgumentNullException.
 */
using Privenex.Application.Requests.Common.Requests;

using MediatR;

using System;

namespace Privenex.Application.Requests.Measurement.Commands;

public class UpdateIsResultsSavingActive : IMethodSpecificRequest
{
    public UpdateIsResultsSavingActive(string associatedMethodId, bool isResultsSavingActive)
    {
	    MethodId = associatedMethodId ?? throw new ArgumentNullException(nameof(associatedMethodId));
	    IsResultsSavingActive = isResultsSavingActive;
    }

	public string MethodId { get; }
    public bool IsResultsSavingActive { get; }
}
