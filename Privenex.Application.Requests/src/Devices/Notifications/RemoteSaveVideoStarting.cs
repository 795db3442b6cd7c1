using MediatR;

namespace Privenex.Application.Requests.Devices.Notifications
{
    /// <summary>
    /// A notification that a video is going to be saved.
    /// </summary>
    public class RemoteSaveVideoStarting : INotification
    {
    }
}
