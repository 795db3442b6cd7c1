/*
 * Defines the data-contract messages a server exchanges: a status reply holding a code and text, a
 * request to list supported message names with its MessageList answer, and a request to subscribe
 * to or remove a server event. The DataContract and DataMember names fix the serialized names, so
 * renaming the C# properties does not change the serialized form. Each type keeps a private
 * parameterless constructor, which MessageLister.CreateEmptyMessageInstanceFromName can find
 * because DeclaredConstructors includes non-public constructors.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MediatR;
using JetBrains.Annotations;

namespace Utility.Messaging.Common
{
    #region Server Messages
    [PublicAPI]
    [DataContract(Name = "status")]
    public class StatusData : IServerMessage
    {
        [UsedImplicitly]
        [DataMember(Name = "code")] public CommunicationStatusCode StatusCode { get; }

        [UsedImplicitly]
        [DataMember(Name = "message")] public string Message { get; }

        /// <summary>
        /// A status built here has StatusCode Ok, the enum's zero value, and a null Message.
        /// </summary>
        [UsedImplicitly]
        private StatusData() { }

        internal StatusData(CommunicationException ex)
            : this(ex.Code, ex.Message)
        {
            if (ex == null)
                throw new System.ArgumentNullException(nameof(ex));
        }

        /// <summary>
        /// Nothing ties the code to the message, and a null message is accepted; SuccessData relies
        /// on that, pairing Ok with null.
        /// </summary>
        public StatusData(CommunicationStatusCode statusCode, [CanBeNull] string message)
        {
            StatusCode = statusCode;
            Message = message;
        }

        [NotNull]
        public override string ToString()
        {
            return $"[{nameof(StatusData)}] Code={StatusCode} Message={Message}";
        }

        /// <summary>
        /// Pre-created "success" message.
        /// </summary>
        public static readonly StatusData SuccessData =
            new StatusData(CommunicationStatusCode.Ok, null);
    }

    [PublicAPI]
    [DataContract(Name = "list")]
    public class ListMessages : IRequest<MessageList>, IServerMessage
    {
        [UsedImplicitly]
        [DataMember(Name = "full")]
        public bool Full { get; set; }

        [NotNull]
        public override string ToString()
        {
            return $"[{nameof(ListMessages)}] Full={Full}";
        }
    }

    [PublicAPI]
    [DataContract(Name = "messageList")]
    public class MessageList : IServerMessage
    {
        /// <summary>
        /// List of supported message names.
        /// </summary>
        [NotNull]
        [DataMember(Name = "messageNames")]
        public IList<string> MessageNames => _messageNames;
        /// <summary>
        /// MessageNames returns this same List instance, so callers can add to or clear it;
        /// readonly only fixes the reference.
        /// </summary>
        [NotNull]
        private readonly List<string> _messageNames = new List<string>();

        [UsedImplicitly]
        private MessageList() { }

        /// <summary>
        /// A null sequence gives an empty list instead of an exception.
        /// </summary>
        public MessageList([CanBeNull] IEnumerable<string> messageNames)
        {
            if (messageNames != null)
                _messageNames.AddRange(messageNames);
        }

        public override string ToString()
        {
            // Names are joined with single spaces, so an empty list prints "MessageList: " with
            // nothing after it.
            return $"{nameof(MessageList)}: " + string.Join(" ", MessageNames);
        }
    }

    [PublicAPI]
    [DataContract(Name = "subscribe")]
    public class SubscribeServerEvent : IRequest, IServerMessage
    {
        /// <summary>
        /// If registration is not specified then all existing event registration of this type
        /// are removed/unsubscribed.
        /// </summary>
        [UsedImplicitly]
        [DataMember(Name = "remove")]
        public bool RemoveRegistration { get; set; } = false;

        [UsedImplicitly]
        [DataMember(Name = "event")]
        public string EventName { get; set; } = "";

        [UsedImplicitly]
        private SubscribeServerEvent() { }

        /// <summary>
        /// A null name throws ArgumentNullException, while an empty string is accepted; the private
        /// constructor path keeps the default "" instead.
        /// </summary>
        public SubscribeServerEvent([NotNull] string eventName)
        {
            EventName = eventName ?? throw new System.ArgumentNullException(nameof(eventName));
        }
    }
    #endregion
}
