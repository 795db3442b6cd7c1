using MediatR;

namespace Privenex.Application.Requests.Devices.Commands
{
    /// <summary>
    /// Stops all input devices.
    /// </summary>
    public class StopInputDevices : IRequest
    {
    }
}
