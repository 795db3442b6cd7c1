/*
 * Method-specific request carrying a new basic camera setup for one method. Both the method ID and
 * the setup DTO are required: either one being null throws ArgumentNullException, so an invalid
 * request can never be built and sent.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.Measurement.Commands;

public class UpdateMethodCameraSetup : IMethodSpecificRequest
{
    public UpdateMethodCameraSetup(string associatedMethodId, MethodBasicCameraSetupDto basicCameraSetupDto)
    {
	    MethodId = associatedMethodId ?? throw new ArgumentNullException(nameof(associatedMethodId));
	    CameraSetup = basicCameraSetupDto ?? throw new ArgumentNullException(nameof(basicCameraSetupDto));
    }

	public string MethodId { get; }
    public MethodBasicCameraSetupDto CameraSetup { get; }
}
