using MediatR;

namespace Privenex.Application.Requests.Devices.Commands
{
    /// <summary>
    /// Registers to receive device notifications from every device handler.
    /// </summary>
    public class RegisterDeviceNotifications : IRequest
    {

    }
}
