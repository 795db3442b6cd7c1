/*
 * MediatR request with no result that carries the configuration and camera setup for a new method;
 * a null value for either makes the constructor throw ArgumentNullException.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;
using System;

namespace Privenex.Application.Requests.Methods.Commands;

public class CreateMethodCommand : IRequest
{
	public MethodConfigDtoBase MethodConfig { get; }
	public MethodCameraSetupDto CameraSetup { get; }

	public CreateMethodCommand(MethodConfigDtoBase methodConfig, MethodCameraSetupDto cameraSetup)
	{
		MethodConfig = methodConfig ?? throw new ArgumentNullException(nameof(methodConfig));
		CameraSetup = cameraSetup ?? throw new ArgumentNullException(nameof(cameraSetup));
	}
}
