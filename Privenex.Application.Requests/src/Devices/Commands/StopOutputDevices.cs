using MediatR;

namespace Privenex.Application.Requests.Devices.Commands
{
    /// <summary>
    /// Stops all output devices.
    /// </summary>
    public class StopOutputDevices : IRequest
    {
    }
}
