/*
 * MediatR request with no result that carries everything needed to create a method that works from
 * images instead of a camera setup: the method configuration, the image setup and the computed
 * calibrations. Any of the three being null makes the constructor throw ArgumentNullException.
 */
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;
using System;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Commands;

public class CreateOfflineMethodCommand : IRequest
{
	public CreateOfflineMethodCommand(MethodConfigDtoBase methodConfig, ImageSetupDto imageSetup, IReadOnlyList<IComputedCalibration> computedCalibrations)
	{
		MethodConfig = methodConfig ?? throw new ArgumentNullException(nameof(methodConfig));
		ImageSetup = imageSetup ?? throw new ArgumentNullException(nameof(imageSetup));
		// Only null is rejected, so an empty list is accepted; the list reference itself is kept,
		// so if the caller later changes the underlying list, those changes show here.
		ComputedCalibrations = computedCalibrations ?? throw new ArgumentNullException(nameof(computedCalibrations));
	}

	public IReadOnlyList<IComputedCalibration> ComputedCalibrations { get; }
	public MethodConfigDtoBase MethodConfig { get; }
	public ImageSetupDto ImageSetup { get; }
}
