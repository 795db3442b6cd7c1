/*
 * Method-specific request carrying the notes text for one method. Both arguments must be non-null,
 * so clearing the notes means passing an empty string rather than null.
 */
using Privenex.Application.Requests.Common.Requests;

using MediatR;

using System;

namespace Privenex.Application.Requests.Measurement.Commands;

public class UpdateMethodNotes : IMethodSpecificRequest
{
	public UpdateMethodNotes(string associatedMethodId, string methodNotes)
	{
		MethodId = associatedMethodId ?? throw new ArgumentNullException(nameof(associatedMethodId));
		MethodNotes = methodNotes ?? throw new ArgumentNullException(nameof(methodNotes));
	}

	public string MethodId { get; }
	public string MethodNotes { get; }
}
