using MediatR;

namespace Privenex.Application.Requests.Cameras.Notifications
{
    /// <summary>
    /// Emitted, when the camera group has been opened. This request is emitted for all types of cameras.
    /// </summary>
    public class CameraGroupOpenedNotification : INotification
    {
    }
}
