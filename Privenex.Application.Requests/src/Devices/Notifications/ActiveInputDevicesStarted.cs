using MediatR;

namespace Privenex.Application.Requests.Devices.Notifications
{
    /// <summary>
    /// A notification that the active input devices have been started.
    /// </summary>
    public class ActiveInputDevicesStarted : INotification
    {
    }
}
