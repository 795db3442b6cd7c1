using MediatR;

namespace Privenex.Application.Requests.Cameras.Notifications;

/// <summary>
/// Emitted, when the camera group has been closed. This request is emitted for all types of cameras.
/// </summary>
public class CameraGroupClosedNotification : INotification
{
}
