/*
 * Parameterless MediatR command with no result and no data.
 */
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.LightControl
{
    public class ResetLightControlSettings : IRequest
    {
    }
}
