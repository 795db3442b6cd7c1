using System.Collections.Generic;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands
{
    /// <summary>
    /// Starts every active output device and light control; replies with the names of the devices that failed to start.
    /// </summary>
    public class StartActiveOutputDevicesAndLights : IRequest<IEnumerable<string>>
    {
    }
}
