/*
 * Method-specific request carrying a new basic image setup for one method. Both the method ID and
 * the setup DTO are required: either one being null throws ArgumentNullException when the request
 * is constructed.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.Measurement.Commands;

public class UpdateMethodImageSetup : IMethodSpecificRequest
{
    public UpdateMethodImageSetup(string methodId, MethodBasicImageSetupDto basicImageSetupDto)
    {
	    MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));

	    ImageSetup = basicImageSetupDto ?? throw new ArgumentNullException(nameof(basicImageSetupDto));
    }

	public string MethodId { get; }
    public MethodBasicImageSetupDto ImageSetup { get; }
}
