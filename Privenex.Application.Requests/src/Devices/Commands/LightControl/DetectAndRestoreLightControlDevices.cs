/*
 * Parameterless MediatR command whose handler answers with an int.
 */
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.LightControl;

public class DetectAndRestoreLightControlDevices : IRequest<int>
{
}
