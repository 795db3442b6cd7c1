/*
 * Parameterless query answered with a CameraModelFileExtensionsDto.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries
{
	public class GetSupportedCameraModelFileExtensions : IRequest<CameraModelFileExtensionsDto>
	{ }
}
