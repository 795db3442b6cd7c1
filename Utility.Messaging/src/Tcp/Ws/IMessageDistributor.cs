using System;
using System.Threading;
using System.Threading.Tasks;

namespace Utility.Messaging.Tcp.Ws
{
    /// <summary>
    /// The clients of one stream (e.g. the WebSockets of camera N), which all get every message.
    /// </summary>
    public interface IMessageDistributor : IDisposable
    {
        int Index { get; }

        int Count { get; }

        Task SendToAllAsync(ArraySegment<byte> message, CancellationToken ct);
    }

    public interface IMessageDistributorCollection : IDisposable
    {
        int MaxLength { get; }

        IMessageDistributor Get(int index);
    }
}
