using MediatR;

namespace Utility.Messaging.Processors
{
    /// <summary>
    /// A notification of which only the latest one matters: it goes over the datagram channel when
    /// there is one, and is dropped rather than queued when the link is busy.
    /// </summary>
    public interface IBackgroundNotification : INotification
    {
    }
}
