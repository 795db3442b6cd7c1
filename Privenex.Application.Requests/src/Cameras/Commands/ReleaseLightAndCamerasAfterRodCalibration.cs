/*
 * Parameterless command with no response; unlike the prepare command, it carries no calibration
 * id.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Commands
{
	public class ReleaseLightAndCamerasAfterRodCalibration : IRequest
	{ }
}
