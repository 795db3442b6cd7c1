using System;
using System.Threading;
using System.Threading.Tasks;
using Utils.Logger;
using JetBrains.Annotations;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Processors
{
    /// <summary>
    /// Shared sending contract. The async overload uses the stream only, while the sync one can use
    /// datagrams.
    /// </summary>
    internal interface IMessageSender
    {
        [NotNull]
        ILogger RawMessagesLog { get; set; }

        /// <exception cref="TimeoutException">If write timeout occurs.</exception>
        [NotNull]
        Task SendMessageAsync([NotNull] SerializationMessage message, CancellationToken ct);

        /// <exception cref="CommunicationException">No response received (timeout) connection closed (writing).</exception>
        void SendMessage([NotNull] SerializationMessage message, CancellationToken ct, bool trySendDatagram);
    
        /// <summary>
        /// If any communication error has occurred, this is the exception that happened (last).
        /// </summary>
        [CanBeNull]
        Exception ErrorException { get; }
        
        event EventHandler ErrorOccurred;
    }
}
