namespace Utility.Messaging.Common
{
    /// <summary>
    /// Messages of the messaging layer itself (status, list, subscribe); the server's own mediator
    /// handles their requests.
    /// </summary>
    public interface IServerMessage
    {
    }
}
